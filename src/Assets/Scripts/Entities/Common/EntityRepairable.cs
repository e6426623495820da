/*
 * Models a map object that starts broken and is repaired by paying a recipe's components, either
 * instantly or through a timed job. Init takes the recipe from the job settings and hooks job
 * completion. It also installs a selection handler that checks area locks and levels, opens the
 * payment window, or claims the finished drop. While a tented job runs, the view is built from
 * EntityBuilder.DatabaseEntry, and finishing shows the tent ribbon. IsRepaired drives the mode
 * switcher, the animator flag and the repaired events; only that flag is saved.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;

[RequireComponent(typeof(ComponentJobQueueData))]
public class EntityRepairable : EntityBase, EntityDatabase.IUnlockable, TentGenerator.ITent {
    /// <summary>
    /// Applied only when the animator has this parameter, as checked in OnViewEnable.
    /// </summary>
    private static int HashIsRepaired = Animator.StringToHash("IsRepaired");
    protected bool isRepaired;
    protected Area Area;
    protected ComponentJobQueueData Job;
    protected ComponentMapObjectData Map;
    protected ComponentAnimatorData Anim;
    private bool gotRepairedParam;

    /// <summary>
    /// When false, the view is not rebuilt as a tent, and finished drops are claimed automatically.
    /// </summary>
    public bool UseTent = true;

    public event Action<bool> OnConfirm;
    public virtual event Action OnFinalClick;
    public event Action OnRepaired;
    public event Action OnBoxOpen;
    public static event Action<EntityBase> OnEntityRepaired;

    /// <summary>
    /// The view refreshes only on a change, but the events fire on every true assignment, including
    /// loading an already repaired object.
    /// </summary>
    public bool IsRepaired {
        get { return isRepaired; }

        protected set {
            bool last = isRepaired;
            isRepaired = value;
            if (last != value) { Refresh(); }
            if (value) {
                OnRepaired.Execute();
                OnEntityRepaired.Execute(this);
            }
				
        }
    }

    public ItemCraftData RepairInfo { get; protected set; }
    public bool IsRepairing { get { return Job != null && (Job.GotJob() || Job.GotDrop()); } }

    /// <summary>
    /// Fails if already repaired, repairing, or without a recipe. An unforced call first tries to
    /// remove the components. If that fails, it opens Payment, whose success calls back with forced
    /// set to skip removal, and returns false meanwhile.
    /// </summary>
    public virtual bool TryRepair(bool _forced = false) {
        if (isRepaired || IsRepairing || RepairInfo == null) { return false; }
        if (!_forced && !Player.Items.RemoveItems(RepairInfo.Components, ViewGameObject, StatisticTag.REPAIR)) {
            Payment.Pay(
                RepairInfo.Components,
                StatisticTag.REPAIR,
                () => {TryRepair(true);},
                null,
                ViewGameObject
            );

            return false;
        }

        // A timed recipe queues the job and rebuilds the view so ViewObjectInstantiate picks the
        // tent. A recipe with no time grants its item and repairs at once.
        if (RepairInfo.Time > 0) {
            Job.AddJob(RepairInfo);
            if (ViewObject != null) {
                if (UseTent) {
                    ViewObjectDestroy();
                    ViewObjectCreate();
                }
                OnConfirm.Execute(true);
            }
        } else {
            Player.Items.AddItem(RepairInfo.Item, ViewGameObject, StatisticTag.REPAIR, ProcessMethod.SERVER, DisplayType.Normal);
            IsRepaired = true;
        }
			
			

        return true;
    }

    protected override void Init() {
        base.Init();

        Anim = GetData<ComponentAnimatorData>();
        Job = GetData<ComponentJobQueueData>();

        if (Job != null) {
            // With a tent, the ribbon appears and the drop waits for a click; without one, the
            // drop is claimed here. Either way the object becomes repaired.
            Job.OnProduceFinish += (_data, _job) => {
                if (UseTent) {
                    if (ViewObject != null) {
                        TentGenerator tentGenerator = ViewObject.GetComponent<TentGenerator>();
                        if (tentGenerator != null) { tentGenerator.RibbonVisible = true; }
                    }
                }
                else{Job.ClaimDropAll();}

                IsRepaired = true;
            };

            // Uses the recipe for expId if present, otherwise the first one.
            RepairInfo = Job.Settings.GetRecipe(ItemDatabase.instance.expId) ?? Job.Settings.RecipeList.First();
        }

        Map = GetData<ComponentMapObjectData>();
        if (Map != null) {
            Map.IsDraggable = false;
            if (!IsRepaired) {
                Map.OnSelectFirst += _b => {
                    // Returns false when already repaired or when the recipe needs no components;
                    // every other handled case returns true.
                    if (!_b || RepairInfo == null) { return true; }
                    if (IsRepairing) {
                        if (Job.GotDrop()) {
                            if (UseTent) {
                                Map.IsClickableSet(this, false, 200);
                            }
                            Job.ClaimDropAll();
                            // IsRepaired was already set by the job finish handler, so this direct
                            // assignment raises nothing.
                            isRepaired = true;
                            OnFinalClick.Execute();
                        } else {
                            WindowBase.Open<UIProgressInterface>().Open(this);
                        }
                        return true;
                    }
                    if (isRepaired) { return false; }

                    Area = AreaManager.FindArea(ViewObjectPosition);
                    int needLvl = RepairInfo.Level;

                    // A level beyond the experience table shows a coming-soon message.
                    if (needLvl > PlayerExperience.instance.levels.Length) {
                        SoaringText.instance.Init("coming_soon".Localize());
                        return true;
                    }

                    // The area level can raise the requirement, e.g. area 12 and recipe 8 give 12.
                    // A locked area is only activated and selected, never repaired.
                    if (Area != null) {
                        needLvl = Mathf.Max(Area.Level, needLvl);
                        if (!Area.Unlocked) {
                            if (Area.IsClickable) {
                                AreaManager.instance.Activate(Area.Index);
                                GUIManager.Instance.OnAreaSelect(Area);
                                if (Player.level < needLvl) {SoaringText.instance.Init(needLvl);}
                            }
                            return true;
                        }
                    }

                    if (Player.level < needLvl) {
                        SoaringText.instance.Init(needLvl);
                    } else {
                        if (RepairInfo.Components == null || RepairInfo.Components.Count == 0) {return false;}
                        WindowBase.Open<UIDefaultNeedItem>().Set(RepairInfo.Components,
                            () => TryRepair(true), null,
                            "build_title",
                            "build_text",
                            StatisticTag.REPAIR,
                            ViewGameObject);
                    }
                    return true;
                };
            }
        }
    }

    private void Refresh() {
        if (ViewObject == null) {return;}

        EntityModeSwitcher modeSwitcher = ViewObject.GetComponent<EntityModeSwitcher>();
        if (modeSwitcher != null) {
            modeSwitcher.Mode = (isRepaired) ? 1 : 0;
        }

        if (gotRepairedParam) {
            Anim.SetBool(HashIsRepaired, IsRepaired);
        }
    }

    protected override GameObject ViewObjectInstantiate(EntityData _entity) {
        // While a tented job runs, the tent entry is built instead of the object.
        return base.ViewObjectInstantiate((IsRepairing && UseTent) ? EntityBuilder.DatabaseEntry : _entity);
    }

    protected override void OnViewEnable() {
        gotRepairedParam = Anim != null && Anim.HasParameter(HashIsRepaired);

        if (!IsRepairing) {
            Refresh();
        } else {
            // The tent matches the object's world size, and its ribbon shows once no job is
            // pending.
            TentGenerator tent = ViewObject.GetComponent<TentGenerator>();
            if (tent != null) {
                tent.Size = Map.Settings.WorldSize;
                tent.RibbonVisible = !Job.GotJob();
            }
        }
    }

    public override void Deserialize(JsonObject _data) {
        base.Deserialize(_data);

        IsRepaired = JSONHelper.Get(_data, "r", false);
    }

    public override JsonObject Serialize() {
        JsonObject data = base.Serialize();
        // Written only when true; a missing key loads as false.
        if (isRepaired) {data["r"] = true;}
        return data;
    }

    /// <summary>
    /// Replaces the view reference without destroying it, restores the clickability turned off when
    /// claiming, and raises OnBoxOpen.
    /// </summary>
    public void Build() {
        ViewObject = null;
        ViewObjectCreate();
        Map.IsClickableReset(this);
        if (OnBoxOpen != null)
            OnBoxOpen();
    }

    /// <summary>
    /// Area is set only inside the selection handler, so before any click only the recipe level
    /// counts. Otherwise the higher level is used, e.g. area 5 and recipe 7 give 7, and with
    /// neither it returns 1.
    /// </summary>
    public int GetUnlockLevel() {
        if (Area == null) {
            return RepairInfo != null ? RepairInfo.Level : 1;
        }

        if (RepairInfo == null) {
            return Area.Level;
        }

        return Mathf.Max(Area.Level, RepairInfo.Level);
    }
}
