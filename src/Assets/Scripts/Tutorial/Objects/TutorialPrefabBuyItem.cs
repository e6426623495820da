/*
 * Guides the player through buying one shop entity and placing it, and keeps repeating until the
 * map holds the required number of that entity. OnBegin works out the target count and subscribes
 * to shop, builder, map and inventory events. Those events move a small state machine from
 * WaitForAvailable or Shopping to Placing and then to End. After every change UpdateStage redraws
 * the hint: arrows, hand gestures, messages and camera permissions that lead the player step by
 * step, from the shop button to the category, the subcategory, the item and finally the drop spot.
 * An optional ghost preview of the prefab marks a preferred placement spot, and OnEnd tears down
 * everything that OnBegin and UpdateStage set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class TutorialPrefabBuyItem : TutorialPrefab
{
    public const string Name = "Entities/BuyEntity";
    public const string Description = "Последовательность действий для покупки предмета в магазине";

    [Header("Base")]
    public EntityData Entity;


    [Tooltip("Требуемое количество сущностей на карте. " +
             "Если ввести отрицательное число, то будет (Текущее количество - Число). Т.е. -1 - это купить ещё одно здание.")]
    public int DesiredCount = -1;

    public bool AutoTarget = true;
    /// <summary>
    /// When set, CanBuy reports nothing left to buy while the entity is not purchasable, so the
    /// action completes instead of waiting.
    /// </summary>
    public bool QuitIsUnbuyable;
    /// <summary>
    /// When set, OnEnd closes the shop window without waiting for the player.
    /// </summary>
    public bool AutoCloseShop = true;

    public bool UsePreferedPosition;
    
    [VectorPositioner]
    public Vector3 PreferedPosition;

    /// <summary>
    /// Holder for the ghost preview. OnBegin creates it only when UsePreferedPosition is set, and
    /// OnEnd destroys it. Every preview and hand-target method does nothing while it is null.
    /// </summary>
    private Transform preferedPositionTrans;

    [Header("Text")]
    public StringLocale TextClickShop;
    public StringLocale TextSelectCategory;
    public StringLocale TextSelectSubcategory;
    public StringLocale TextBuyObject;
    public StringLocale TextConfirmBought;
    public bool ShowTextInScene;

    [HideInInspector]
    public GameObject SpeakerObject;

    [Header("Misc")]
    public bool UnblockOpenPart;

    /// <summary>
    /// Controls what opens without player input: OpenShop shows the shop on begin, and
    /// CategorySelect jumps to the entity's category once the shop opens.
    /// </summary>
    public enum OpenType
    {
        Off,
        CategorySelect,
        OpenShop,
    }

    public OpenType AutoOpen;

    /// <summary>
    /// WaitForAvailable and Shopping draw the same shop guidance. WaitForAvailable only adds that
    /// CheckAvailable is listening for the entity to become purchasable.
    /// </summary>
    private enum State
    {
        WaitForAvailable,
        Shopping,
        Placing,
        End,
    }

    private State state;
    /// <summary>
    /// Category, subcategory and item location of the entity inside the shop, resolved once in
    /// OnBegin.
    /// </summary>
    private ShopWindow.ShopItemPath path;


    /// <summary>
    /// Builder of the entity currently being placed, set by OnPlaced. The Placing branch of
    /// UpdateStage reads it for camera permissions.
    /// </summary>
    private EntityBuilder builder;
    /// <summary>
    /// Absolute target count of the entity on the map, computed in OnBegin from DesiredCount.
    /// </summary>
    private int desiredCountTemp;

    /// <summary>
    /// True when at least one of the five texts is assigned. Only then does UpdateStage hide
    /// existing tutorial panels and bubbles before drawing its own.
    /// </summary>
    private bool gotOwnDialogs;

    protected override string Autoname()
    {
        if (Entity == null)
        {
            return base.Autoname();
        }
        return base.Autoname() + ": " + Entity.name;
    }

    /// <summary>
    /// Raised with instanceName when the player tries to cancel the drag of an unplaced builder of
    /// this entity.
    /// </summary>
    public static event Action<string> TutorialPurchaseActionFail; 

    protected override void OnBegin()
    {
        gotOwnDialogs = _StringLocale.IsAssigned(TextClickShop) ||
                        _StringLocale.IsAssigned(TextSelectCategory) ||
                        _StringLocale.IsAssigned(TextSelectSubcategory) ||
                        _StringLocale.IsAssigned(TextBuyObject) ||
                        _StringLocale.IsAssigned(TextConfirmBought);

        // Both target lists are emptied so that Finisher, with AutoTarget set, leaves only the
        // newly built entity as the target.
        Owner.Targets.Clear();
        Owner.UITargets.Clear();

        // A positive value is taken as the absolute count, anything else is relative to the
        // current count. With 3 on the map, -1 gives 3 - (-1) = 4, so one more purchase. A value
        // of 0 gives 3, which CanBuy sees as already reached.
        desiredCountTemp = DesiredCount > 0 ? DesiredCount : Player.Current.Entities.GetEntities(Entity).Count - DesiredCount;
        // Finishes at once, before any event subscription, when the count is already met or the
        // entity is unbuyable with QuitIsUnbuyable set.
        if (!CanBuy())
        {
            Complete();
            return;
        }

        if (UsePreferedPosition)
        {
            if (preferedPositionTrans == null)
            {
                // A bare transform with no components, which will parent the ghost preview.
                var objTrans = new GameObject("temp").transform;

                preferedPositionTrans = objTrans;

                UpdatePreferedPosition();
            }
        }
        
        builder = null;
        // Two handlers go on BeforeDragCancel: NotAllowed can veto the cancel, and OnMissplaced
        // reports the failed attempt.
        Map.BeforeDragCancel += NotAllowed;

        EntityBuilder.OnGlobalPlaced += OnPlaced;
        // Entities with a build time finish through the builder's confirm event. Instant ones
        // finish through the built event. Both routes end in OnBuilt.
        if (Entity.GetBuildTime(Player.Current) > 0)
        {
            EntityBuilder.OnGlobalConfirm += OnBought;
        }
        else
        {
            EntityBuilder.OnGlobalBuilt += OnBuilt;
        }

        ShopWindow.instance.OnThisOpened += OnShopOpen;

        ShopWindow.instance.OnThisClosed += UpdateStage;
        ShopWindow.OnCategoryChanged += OnCategoryChanged;
        ShopWindow.OnSubcategoryChanged += OnCategoryChanged;
        Player.Current.Items.ItemsUpdatedEvent += CheckAvailable;
        Map.BeforeDragCancel += OnMissplaced;

       
        state = Entity.CanBuy(Player.Current) == EntityData.CanBuyResult.Success
            ? State.Shopping
            : State.WaitForAvailable;
        path = ShopWindow.instance.GetItemPath(Entity);

        // The pause stage is added before the first UpdateStage draws any guidance.
        AddStage<TutorialActionPause>(-1);

        if (AutoOpen == OpenType.OpenShop)
        {
            ShopWindow.Show(Entity);
        }

        // Draws the first hint. Later calls come only from the subscribed events.
        UpdateStage();
    }

    /// <summary>
    /// Whether the entity's shop item is among the items the shop list currently shows.
    /// OnCategoryChanged, OnTargetShown and OnTargetHidden update it, and the last shop step uses
    /// it to point either at the item or at the scroll area.
    /// </summary>
    bool ElementVisible = true;

    private void OnCategoryChanged()
    {
        ElementVisible = (ShopWindow.instance.items.Find(_o => Match(_o), false) != null);
        UpdateStage();
    }

    private bool Match(object _o)
    {
        // The cast assumes every shop list entry is a ShopItem.InfoBase. Any other type throws
        // here.
        var _info = (ShopItem.InfoBase) _o;
        return _info.Data == Entity;
    }

    private void OnShopOpen()
    {
        if (AutoOpen == OpenType.CategorySelect)
        {
            ShopWindow.instance.changeCategory(Entity);
        }
    }

    protected override void OnEnd()
    {
        // Destroying the holder also destroys any ghost preview parented to it.
        if (preferedPositionTrans != null)
        {
            Object.Destroy(preferedPositionTrans.gameObject);
        }

        if (AutoCloseShop)
        {
            ShopWindow.instance.Close(false);
        }

        UITutorialInterface.Hide();
        FloatingGUI.Hide(Root);

        EntityBuilder.OnGlobalPlaced -= OnPlaced;
        EntityBuilder.OnGlobalConfirm -= OnBought;
        EntityBuilder.OnGlobalBuilt -= OnBuilt;
        Map.BeforeDragCancel -= NotAllowed;

        ShopWindow.instance.OnThisOpened -= OnShopOpen;
        ShopWindow.instance.OnThisClosed -= UpdateStage;

        ShopWindow.OnCategoryChanged -= OnCategoryChanged;
        ShopWindow.OnSubcategoryChanged -= OnCategoryChanged;

        Player.Current.Items.ItemsUpdatedEvent -= CheckAvailable;
        Map.BeforeDragCancel -= OnMissplaced;

        // These two may still be subscribed from the last shop step of UpdateStage, which adds
        // them without OnBegin doing so.
        ShopWindow.instance.items.OnItemHide -= OnTargetHidden;
        ShopWindow.instance.items.OnItemShow -= OnTargetShown;

        GameCamera.instance.Zoom(GameCamera.ZoomLevel.NORMAL);
    }

    private bool CanBuy()
    {
        // Uses the current map count, so each completed purchase moves the check closer to the
        // target.
        if (Player.Current.Entities.GetEntities(Entity).Count >= desiredCountTemp)
        {
            return false;
        }

        if (QuitIsUnbuyable && Entity.CanBuy(Player.Current) != EntityData.CanBuyResult.Success)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The three arguments are ignored. Any item update is only a cue to re-check whether the
    /// entity has become purchasable.
    /// </summary>
    void CheckAvailable(int _pId, int _pCount, StatisticTag pStatisticTag)
    {
        if (state != State.WaitForAvailable)
        {
            return;
        }

        if (Entity.CanBuy(Player.Current) == EntityData.CanBuyResult.Success)
        {
            state = State.Shopping;
            UpdateStage();
        }
    }


    protected override StateRes OnStageChangedLast()
    {
        // Hides the tutorial interface without the default argument, then lets the stage sequence
        // carry on.
        UITutorialInterface.Hide(false);

        return StateRes.Continue;
    }

    private void ShowMessage(StringLocale _str, 
        UITutorialInterface.TutorialPosition _position = UITutorialInterface.TutorialPosition.Top)
    {
        if(_StringLocale.IsAssigned(_str))
        {
            // An overhead bubble would compete with an open window, so the message falls back to
            // the top-left panel.
            if (_position == UITutorialInterface.TutorialPosition.OverHead
                && GUIManager.Instance.AnyWindowsOpened())
            {
                _position = UITutorialInterface.TutorialPosition.TopLeft;
            }

            if (!GUIManager.isLandscape)
            {
                // In portrait, TopLeft and TopRight are shifted two places along the position
                // enum. Other positions stay unchanged.
                switch (_position)
                {
                    case UITutorialInterface.TutorialPosition.TopLeft:
                    case UITutorialInterface.TutorialPosition.TopRight:
                        _position += 2;
                        break;
                }
            }

            var target = BubbleDialog.GetTarget(Targets.First(), SpeakerObject);

            // The panel anchors to the bubble target, or to SpeakerObject when no target is found.
            // Only OverHead with a found target uses a bubble attached to Root.
            if(_position != UITutorialInterface.TutorialPosition.OverHead 
                || target == null) 
            {

                UITutorialInterface.Show((string) _str, null, _position, TriLogic.Any, (Object) target ?? SpeakerObject);
            }
            else
            {
                BubbleDialog.Show(target, Root, (string) _str, false, false, null);
            }
        }
    }

    private void UpdateStage()
    {
        // Late events can arrive after completion. Redrawing then would bring back hints and
        // camera locks that OnEnd has already cleared.
        if(IsComplete)
        {
            return;
        }

        if(gotOwnDialogs)
        {
            UITutorialInterface.Hide();
            BubbleDialog.Hide(Root);
        } 
        FloatingGUI.Hide(Root);

        // Camera permission is cleared first so that each branch below grants only the objects its
        // step needs.
        GameCamera.Disallow(this);

        // Removed on every pass and re-added only in the item step, so repeated calls never stack
        // duplicate handlers.
        ShopWindow.instance.items.OnItemHide -= OnTargetHidden;
        ShopWindow.instance.items.OnItemShow -= OnTargetShown;

        switch (state)
        {
            case State.WaitForAvailable:
            case State.Shopping:
                // First step: the shop is closed or still loading, so the arrow points at the shop
                // button. UnblockOpenPart decides which restrictions are passed for that step.
                if (!ShopWindow.instance.IsOpened 
                    || ShopWindow.instance.isLoading)
                {
                    ShowPosition(false);
                    ShowMessage(TextClickShop, 
                        ShowTextInScene ? UITutorialInterface.TutorialPosition.OverHead : UITutorialInterface.TutorialPosition.TopLeft);
                    FloatingGUI.ArrowShow(Root, UIMainInterface.MainInterface.shopButton.transform, Vector3.right, -90);

                    GameCamera.Allow(this,
                        UnblockOpenPart ? GameCamera.Restrictions.All : 0,
                        null,
                        UIMainInterface.MainInterface.shopButton.gameObject);
                }
                else if (!ShopWindow.instance.IsCategorySelected(path))
                {
                    ShowPosition(false);
                    ShowMessage(TextSelectCategory, UITutorialInterface.TutorialPosition.TopRight);
                    GameObject trans = ShopWindow.instance.GetCategoryObject(path).gameObject;
                    FloatingGUI.ArrowShow(Root, trans.transform, Vector3.right, -90);

                    GameCamera.Allow(this,
                        0,
                        null,
                        trans);
                }
                else if (!ShopWindow.instance.IsSubcatSelected(path))
                {
                    ShowPosition(false);
                    var trans = ShopWindow.instance.GetSubcategoryObject(path);
                    ShowMessage(TextSelectSubcategory, UITutorialInterface.TutorialPosition.TopRight);
                    FloatingGUI.ArrowShow(Root, trans.transform, Vector3.right, -90);

                    GameCamera.Allow(this,
                        0,
                        null,
                        trans.gameObject);
                }
                else
                {
                    ShopWindow.instance.items.OnItemHide += OnTargetHidden;
                    ShopWindow.instance.items.OnItemShow += OnTargetShown;

                    // When the item is scrolled out of the pooled list, only the scroll content is
                    // allowed, so the player can scroll it back into view.
                    if(ElementVisible)
                    {
                        GUIItem itemObject = ShopWindow.instance.GetItemObject(path);
                        // The item object can be missing even while visible is assumed. The method
                        // then returns with the camera still disallowed and no hand shown.
                        if (itemObject == null)
                        {
                            return;
                        }
                        Transform obj = itemObject.transform;
                        FloatingGUI.HandBegin(Root, obj, Easing.easeInOutBack);

                        // The hand runs from the shop item to a drop spot: the ghost preview if no
                        // entity of the parent type exists yet, otherwise the first such entity.
                        // With neither, it ends at a fixed offset from the item.
                        List<EntityBase> constructed = Player.Current.Entities.GetEntities(Entity.GetParent(Player.Current));
                        if (constructed.Count == 0)
                        {
                            if (preferedPositionTrans == null)
                            {
                                FloatingGUI.HandAppend(Root, obj, null, new Vector3(3, -1, 0));
                            }
                            else
                            {
                                ShowPosition(true);

                                GameCamera.instance.Show(PreferedPosition, null, 0);
                                GameCamera.instance.Zoom(GameCamera.ZoomLevel.NORMAL);
                                FloatingGUI.HandAppend(Root, preferedPositionTrans, null);
                            }
                        }
                        else
                        {
                            GameCamera.instance.Show(constructed[0].ViewObjectWorldPosition, null, 0);

                            FloatingGUI.HandAppend(Root, constructed[0].ViewObjectTransform);
                        }

                        GameCamera.Allow(this, 0, null, obj.gameObject,  obj.parent.gameObject);
                        ShowMessage(TextBuyObject, UITutorialInterface.TutorialPosition.TopRight);
                    }
                    else
                    {
                        GameCamera.Allow(this, 0, null, ShopWindow.instance.items.Scroller.content.gameObject);
                    }
                }

                break;
            // Placing is reached only through OnPlaced, which sets builder first, so builder is
            // not null here.
            case State.Placing:

                ShowMessage(TextConfirmBought);
                ShowPosition(true);
                // The hand is drawn only while an object is being dragged, running from it to the
                // preview or to the first parent-type entity.
                if (Map.instance.CurrenltyDragged != null)
                {
                    Transform trans = Map.instance.CurrenltyDragged.transform;
                    FloatingGUI.HandBegin(Root, trans, Easing.easeInOutBack);
                    List<EntityBase> constructed = Player.Current.Entities.GetEntities(Entity.GetParent(Player.Current));
                    if (constructed.Count == 0)
                    {
                        if (preferedPositionTrans != null)
                        {
                            FloatingGUI.HandAppend(Root, preferedPositionTrans, null);
                        }
                    }
                    else
                    {
                        FloatingGUI.HandAppend(Root, constructed[0].ViewObjectTransform);
                    }
                }

                GameCamera.Allow(this, GameCamera.Restrictions.Zoom | GameCamera.Restrictions.Move,
                    new[] { builder }, builder.ViewObject.BubbleNode.gameObject);
                break;
        }
    }

    void OnTargetShown(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        // The pooled list reuses item views, so visibility is tracked through show and hide events
        // rather than once.
        var _info = (ShopItem.InfoBase) _pooledScrollPanelItem.Data;
        if(_info.Data == Entity)
        {
            ElementVisible = true;
            UpdateStage();
        }
    }

    void OnTargetHidden(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        var _info = (ShopItem.InfoBase)_pooledScrollPanelItem.Data;
        if (_info.Data == Entity)
        {
            ElementVisible = false;
            UpdateStage();
        }
    }

    private void OnPlaced(EntityBuilder _entityBuilder)
    {
        if (_entityBuilder.Entity != Entity)
        {
            return;
        }
        // The builder is kept for the camera permissions of the Placing step.
        builder = _entityBuilder;

        GameCamera.Disallow(this);

        state = State.Placing;

        // Moves the ghost preview to a free spot near PreferedPosition that fits this builder's
        // footprint.
        UpdatePreferedPosition(_entityBuilder);
        UpdateStage();
    }

    /// <summary>
    /// A confirmed builder is passed on as an EntityBase, so both completion events share one
    /// matching path.
    /// </summary>
    private void OnBought(EntityBuilder _entityBuilder, bool _b)
    {
        OnBuilt(_entityBuilder, _b);
    }

    private void OnBuilt(EntityBase _entityBase, bool _b)
    {
        // A builder is matched by the entity it is building, and a finished entity by its own
        // data.
        if (_entityBase is EntityBuilder)
        {
            if (((EntityBuilder) _entityBase).Entity != Entity)
            {
                return;
            }
        }
        else if (_entityBase.EntityData != Entity)
        {
            return;
        }

        Finisher(_entityBase, _b);
    }

    private void OnMissplaced(ref bool agr1, bool arg2)
    {
        // Only a drag that the second argument marks, with an object actually being dragged, is
        // considered.
        if (!arg2 || Map.instance.CurrenltyDragged == null)
        {
            return;
        }
        var _builder = Map.instance.CurrenltyDragged.data.Entity as EntityBuilder;
        // Only an unplaced builder of this tutorial's entity counts as a failed purchase.
        if (_builder == null || _builder.IsSet || !_builder.Entity.Equals(Entity))
        {
            return;
        }
    
        TutorialPurchaseActionFail?.Execute(instanceName);
    }

    private void Finisher(EntityBase _target, bool _success)
    {
        ShowPosition(false);

        // A cancelled build sends the flow back to shopping so the player can try again.
        if (!_success)
        {
            Debug.Log("It was cancelled! Damn it!");
            state = State.Shopping;
            UpdateStage();
            return;
        }
        if(AutoTarget)
        {
            Owner.Targets.Clear();
            Owner.Targets.Add(_target);
        }
        // When more purchases are still needed, the flow loops back to Shopping for the next one.
        if (CanBuy())
        {
            state = State.Shopping;
            UpdateStage();
        }
        else
        {
            // Корректирование позиции постройки

            if(UsePreferedPosition)
            {
                // If the entity landed near the preferred spot, it is snapped to a free space
                // there. With a horizontal MapSize of (2, 2), the radius is about 2.83, so
                // positions up to about 2.12 away qualify.
                var _data = (ComponentMapObjectData)_target.GetData<ComponentMapObjectData>();
                var _offset = (PreferedPosition - _target.ViewObjectWorldPosition).magnitude;
                var _halfTargetInRadius = _data.MapSize.SetY(0).magnitude;
                Vector3 _target2;
                if (_offset <= _halfTargetInRadius * 0.75f && 
                    Map.FindFreeSpace(_data.mapObject, PreferedPosition, out _target2))
                {
                    _target.ViewObjectWorldPosition = _target2;
                }
            }

            // End is set before TryContinue, so handlers that fire later see a finished state.
            state = State.End;
            TryContinue();
        }
    }

    private void ShowPosition(bool _isVisible)
    {
        if (preferedPositionTrans == null)
        {
            return;
        }

        if (_isVisible)
        {
            // Holds at most one preview. A second show request while a child exists is ignored.
            if (preferedPositionTrans.childCount > 0)
            {
                return;
            }
            
            // The preview is a static ghost: its views are initialised without an owner, animation
            // and particle emission are off, and its sprites are set to 20% opacity.
            var obj = Object.Instantiate(Entity.prefab);

            foreach (var _view in obj.GetComponentsInChildren<IEntityView>())
            {
                _view.Init(null, Entity);
            }

            var trans = obj.transform;
            trans.SetParent(preferedPositionTrans, false);
            trans.localPosition = Vector3.zero;
            var _animator = obj.GetComponentInChildren<Animator>();
            if(_animator != null)
            {
                _animator.enabled = false;
            }
            
            var particles = obj.GetComponentsInChildren<ParticleSystem>(true);
            foreach (var _particle in particles)
            {
                _particle.enableEmission = false;
            }
            var renderers = obj.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var _spriteRenderer in renderers)
            {
                var _color = _spriteRenderer.color;
                _color.a = 0.2f;
                _spriteRenderer.color = _color;
            }
        }
        else
        {
            if (preferedPositionTrans.childCount <= 0)
            {
                return;
            }
            
            // Only the first child is removed, matching the single preview that the show branch
            // creates.
            Object.Destroy(preferedPositionTrans.GetChild(0).gameObject);
        }
    }

    // EntityBuilder для оптимизации
    private void UpdatePreferedPosition(EntityBase _entityBuilder = null)
    {
        if (preferedPositionTrans == null)
        {
            return;
        }

        var pos = PreferedPosition;

        if (_entityBuilder != null)
        {
            // The found position is written straight back into pos through the out argument, with
            // 8 passed as the extra search argument.
            Map.FindFreeSpace(_entityBuilder.GetData<ComponentMapObjectData>().mapObject, pos, out pos, 8);
        }
        else
        {
            // Without a builder, the point is snapped to the navigation grid using the footprint
            // size from the entity settings.
            pos = Map.SnapToNavGrid(pos, Entity.GetSettings<ComponentMapObjectSettings>().Size);
        }
        preferedPositionTrans.position = pos;
    }

    private void NotAllowed(ref bool _isAllowed, bool _isFailed)
    {
        // While the current camera restrictions include the Move flag, the drag cancel is vetoed
        // by clearing the ref flag.
        if ((GameCamera.GetRestrictions() & GameCamera.Restrictions.Move) > 0)
        {
            _isAllowed = false;
        }
    } 
}
