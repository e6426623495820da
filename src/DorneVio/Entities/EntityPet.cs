/*
 * Sets up a pet entity that is tamed through its job queue. Init takes the repair recipe from the
 * job settings, preferring the one for the experience item and falling back to the first recipe.
 * When production finishes, the entity is marked repaired and the tent ribbon is shown. The map
 * object is made non-draggable, and its first-select handler decides what a tap does: claim the
 * drop, show progress, route to the locked area, show the required level, or open the taming
 * window that starts the repair.
 */
using System;
using Candlelight;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

[RequireComponent(typeof(ComponentJobQueueData))]
public class EntityPet : EntityRepairable {
    public override event Action OnFinalClick;
    
    protected override void Init() {
        Job = GetData<ComponentJobQueueData>();
        if (Job != null) {
            Job.OnProduceFinish += delegate(ComponentJobQueueData data, EntityJob job) {
                if (ViewObject != null) {
                    TentGenerator mod = ViewObject.GetComponent<TentGenerator>();
                    if (mod != null) {
                        mod.RibbonVisible = true;
                    }
                }
                
                IsRepaired = true;
            };
            RepairInfo = Job.Settings.GetRecipe(ItemDatabase.instance.expId) ?? Job.Settings.RecipeList.First();
        }

        Map = GetData<ComponentMapObjectData>();
        if (Map != null) {
            Map.IsDraggable = false;
            Map.IsClickableSet(this, true, 2);
            Map.OnSelectFirst += delegate(bool _b) {
                if (!_b || RepairInfo == null) {
                    return true;
                }
                
                if (IsRepairing) {
                    // While repairing, a ready drop is claimed, further clicks are disabled and
                    // OnFinalClick fires; without a drop the progress window opens instead.
                    if (Job.GotDrop()) {
                        Map.IsClickableSet(this, false, 200);
                        Job.ClaimDropAll();
                        isRepaired = true;
                        OnFinalClick.Execute();
                    } else {
                        ((WindowBase) WindowBase.Open<UIProgressInterface>()).Open(this);
                    }
                    return false;
                }

                if (isRepaired) {
                    return false;
                }
                
                Area = AreaManager.FindArea(ViewObjectPosition);
                if (Area == null) {
                    return false;
                }
                
                // The required level is the higher of the area level and the recipe level; for
                // example, area 4 and recipe 6 need level 6.
                int reqLevel = Mathf.Max(Area.Level, RepairInfo.Level);
                if (!Area.Unlocked) {
                    if (Area.IsClickable) {
                        AreaManager.instance.Activate(Area.Index);
                        GUIManager.Instance.OnAreaSelect(Area);
                        if (Player.level < reqLevel) {
                            SoaringText.instance.Init(reqLevel, 1f);
                        }
                    }
                    // In a locked area only the area is activated and selected; the taming window
                    // does not open.
                    return true;
                }
                
                IPet pet = ViewObject.GetComponent<IPet>();
                if (Player.level < reqLevel) {
                    SoaringText.instance.Init(reqLevel, 1f);
                } else {
                    WindowBase.Open<UITamePets>().Init(pet.Image, pet.Name, RepairInfo.Components, delegate {
                        TryRepair(true);
                    }, null, StatisticTag.RECIPE, ViewGameObject);
                }

                return true;
            };
        }
    }
}
