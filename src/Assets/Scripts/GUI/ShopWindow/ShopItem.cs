/*
 * Drives one cell of a pooled shop scroll list plus the small serializable types that configure
 * shop categories. The pool assigns Data and calls OnShow, which picks one of three Init paths:
 * shop mode, storage mode or an Info entry converted to shop mode. Each path calls ClearAll before
 * decorating the cell, so a reused cell drops the indicators of its previous entity. A buyable
 * entity shows a price or a storage count, and an unbuyable one goes through CanNotBuy, which
 * shows the reason. Dragging a cell far enough to the right starts placing the entity and closes
 * the shop. A static handler on EntityBuilder's global confirm event can then reopen the shop for
 * the entity that was last dragged out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System.Collections;

/// <summary>
/// Every instance is reused by the scroll pool, so all per-entity state lives in fields that the
/// Init overloads overwrite on each show.
/// </summary>
public class ShopItem : GUIItem, IPointerClickHandler, IPointerUpHandler, IDragHandler, IEndDragHandler, IBeginDragHandler, IPooledScrollPanelItem
{
    [SerializeField]
    Image image;
    [SerializeField]
    GameObject newBuildingImage;
    [SerializeField]
    Text priceText;
    [SerializeField]
    Image coinImage;
    [SerializeField]
    GameObject attentionImage;
    [SerializeField]
    Image peopleImage;
    [SerializeField]
    Image coinBGImage;
    [SerializeField]
    Image coinBGLightImage;
    [SerializeField]
    Text nameText;
    [SerializeField]
    Text descriptionText;
    [SerializeField]
    Button infoButton;
    [SerializeField]
    Text saledText;
    [SerializeField]
    Image saledImage;
    [SerializeField]
    Image bgImage;
    [SerializeField]
    Sprite defaultFrame;
    [SerializeField]
    Sprite infoFrame;
    [SerializeField]
    ShopHint shopHint;
    [SerializeField]
    Image storageImage;

    /// <summary>
    /// Pack of the shown entity, copied from ShopItemInfo.Pack in Init. It may be null, in which
    /// case CanNotBuy shows the basic currency icon with a count of 0.
    /// </summary>
    EntityBuildData entityBuildData;

    /// <summary>
    /// The static constructor subscribes once for the whole type, not once per cell. For that
    /// reason the handler is static and only touches the static fields lastBought and openShop.
    /// </summary>
    static ShopItem()
    {
        EntityBuilder.OnGlobalConfirm += EntityBuilder_OnGlobalBuilt;
    }

    bool _active = false;
    /// <summary>
    /// False greys out the UI image, but only when it has a sprite, and also greys the
    /// SpriteRenderers of any 3D preview under it. CanNotBuy writes _active directly to mark a cell
    /// unbuyable without swapping materials.
    /// </summary>
    bool Active
    {
        get { return _active; }

        set
        {
            _active = value;
            if (image.sprite != null)
                image.material = value ? null : Materials.Get(MaterialType.Grayscale); 
            foreach (var item in image.GetComponentsInChildren<SpriteRenderer>())
            {
                item.material = value ? Materials.Get(MaterialType.Sprite) : Materials.Get(MaterialType.Grayscale);
            }
        }

    }
    TweenScaleMulti tweener;
    void SetDiscriptionInfoList()
    {
        shopHint.Init(entity);
    }

    /// <summary>
    /// Acts as a toggle for the info button: if the hint is already visible, _onHide re-runs Init,
    /// whose ClearAll hides the hint; otherwise the hint is filled for the current entity.
    /// </summary>
    void ShowInfo(System.Action _onHide)
    {
        if (shopHint.gameObject.activeSelf)
            _onHide();
        else
            SetDiscriptionInfoList();
    }

    /// <summary>
    /// The storage count takes priority over the price. If the player holds 2 in storage, the label
    /// reads "2" next to the storage icon and no coin is shown. Otherwise the coin icon comes from
    /// the price item, and the old sprite is kept when that item has no data.
    /// </summary>
    void SetItemDescription(EntityData ent)
    {
        Active = true;
        priceText.enabled = true;
        coinBGImage.enabled = true;
        coinBGLightImage.enabled = true;

        int countInStorage = GetInStorageCount(ent);

        if (countInStorage > 0)
        {

            storageImage.enabled = true;
            priceText.text = countInStorage.ToString();
        }
        else
        {
            // The price is computed from the entity property set in Init, not from the ent
            // argument.
            var price = EntityHelper.Price(entity);
            coinImage.enabled = true;
            priceText.text = price.Count.ToString();
            coinImage.sprite = (price.Data != null) ? price.Data.icon : coinImage.sprite;
        }
        newBuildingImage.SetActive(Player.Current.IsNewBuilding(ent.id));
    }

    /// <summary>
    /// Checks the failure flags in a fixed order: population limit, then custom failure, then limit
    /// reached at the last pack's level, and finally a level or message reason. The first match
    /// decides what the cell shows.
    /// </summary>
    void CanNotBuy(EntityData ent, EntityData.CanBuyInfo canbuy)
    {
        // The branches below that set Active = true make the cell draggable again, so that OnDrag
        // reaches _openTabs instead of only scrolling.
        _active = false;
        if (canbuy.Type.CheckFlag(EntityData.CanBuyResult.FailPoplulationLimit) && !canbuy.Type.CheckFlag(EntityData.CanBuyResult.FailLimitReached))
        {
            image.material = null;
            Active = true;
            peopleImage.enabled = true;
            peopleImage.sprite = ShopWindow.GetPriceSprite(SpritesEnum.People);
            attentionImage.SetActive(true);

            descriptionText.enabled = true;
            if (entityBuildData != null)
            {
                int pepleCount = entityBuildData.PopulationRequired;
                descriptionText.text = string.Format(EntityData.CanBuyResult.FailPoplulationLimit.ToString().Localize(), pepleCount);
            }


            // This price is used only for the coin icon; the count text stays hidden.
            var price = entityBuildData != null ? entityBuildData.Item : new Item(ItemDatabase.instance.basicCurrency, 0);

            coinImage.enabled = true;
            priceText.enabled = false;
            coinImage.sprite = (price.Data != null) ? price.Data.icon : coinImage.sprite;
            coinBGImage.enabled = true;
            coinBGLightImage.enabled = true;

            // Replaces the build action: dragging this cell past the threshold shows the people
            // message instead of creating a draggable.
            _openTabs = () =>
            {
                NeedPeopleMessages.Instance.Show(false);
            };

            return;
        }
        if (canbuy.Type.CheckFlag(EntityData.CanBuyResult.FailCustom) && !canbuy.Type.CheckFlag(EntityData.CanBuyResult.FailLimitReached) && !canbuy.Type.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel))
        {

            // Example: limit 10, current 8 and 3 still incomplete gives 10 < 11, so the max-people
            // notice is shown. With 2 incomplete the check fails and the cell is shown as buyable.
            if (Player.Current.Population.Limit < Player.Current.Population.Value + Player.Current.Population.IncompletePopulationInfo.Value)
            {
                Active = true;
                image.material = null;
                peopleImage.enabled = true;
                peopleImage.sprite = ShopWindow.GetPriceSprite(SpritesEnum.MaxPeople);
                attentionImage.SetActive(true);

                var price = entityBuildData != null ? entityBuildData.Item : new Item(ItemDatabase.instance.basicCurrency, 0);
                coinImage.enabled = true;
                priceText.enabled = false;
                coinImage.sprite = (price.Data != null) ? price.Data.icon : coinImage.sprite;
                coinBGImage.enabled = true;
                coinBGLightImage.enabled = true;

                _openTabs = () =>
                {
                    NeedPeopleMessages.Instance.Show(true);
                };
            }
            else
            {
                 
                SetItemDescription(ent);
            }
            return;
        }
        bgImage.sprite = infoFrame;
        // Reads the level of the final entry in shopPacks, so shopPacks must not be empty. If the
        // limit flag is set and the player has reached that level, the cell shows the sold badge
        // and nothing else.
        int lvl = (ent.shopPacks[ent.shopPacks.Length - 1]).level;
        if (canbuy.Type.CheckFlag(EntityData.CanBuyResult.FailLimitReached) && lvl <= Player.Current.level)
        {
            saledText.enabled = true;
            saledText.text = string.Format(EntityData.CanBuyResult.FailLimitReached.ToString().Localize());
            saledImage.enabled = true;
            return;
        }
        string lvlString = string.Empty;
        string reason = string.Empty;

        if ((canbuy.Type.CheckFlag(EntityData.CanBuyResult.FailLimitReached) ||
             canbuy.Type.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel)))
        {
            // The first pack in array order whose maxSelfCount is above the number the player owns
            // supplies the level shown. A maxSelfCount of -1 counts as unlimited. The empty check
            // keeps the first match.
            foreach (EntityBuildData pack in ent.shopPacks)
            {
                if (Player.Current.Entities.GetEntities(ent).Count < pack.maxSelfCount || pack.maxSelfCount == -1)
                {
                    if (lvlString == string.Empty)
                    {
                        lvlString = pack.level.ToString();
                    }
                }
            }

            reason = EntityData.CanBuyResult.FailInsufficientLevel.ToString().Localize();
        }
        // Fallback used when no pack matched or neither flag was set. It takes the first pack's
        // level and splits canbuy.Message at commas, localizes each part and joins the parts with
        // spaces, which leaves a trailing space.
        if (lvlString == string.Empty)
        {
            lvlString = (ent.shopPacks[0]).level.ToString();
            reason = canbuy.Message;

            string[] reasonArray = reason.Split(',');
            reason = string.Empty;

            foreach (var r in reasonArray)
            {
                reason += r.Localize() + " ";
            }
        }
        priceText.enabled = false;
        coinBGImage.enabled = true;
        coinBGLightImage.enabled = true;
        descriptionText.enabled = true;
        // The reason is used as a format string, so a {0} placeholder in it receives the level
        // string.
        descriptionText.text = string.Format(reason, lvlString);
    }

    /// <summary>
    /// Returns every overlay to its hidden state and the frame to its default. Clearing _openTabs
    /// makes a drag build the entity normally unless CanNotBuy sets it again.
    /// </summary>
    void ClearAll()
    {
        shopHint.Hide();
        descriptionText.enabled = false;
        attentionImage.SetActive(false);
        peopleImage.enabled = false;
        _openTabs = null;
        priceText.enabled = false;
        coinBGImage.enabled = false;
        coinBGLightImage.enabled = false;
        coinImage.enabled = false;
        newBuildingImage.SetActive(false);
        attentionImage.SetActive(false);
        peopleImage.enabled = false;
        image.material = null;
        bgImage.sprite = defaultFrame;
        saledImage.enabled = false;
        saledText.enabled = false;


        storageImage.enabled = false;
    }

    /// <summary>
    /// Hides every child of the image, which includes all cached 3D previews. Init then
    /// re-activates the one whose name matches instead of instantiating it again.
    /// </summary>
    void HideBuildingsPrefabs()
    {
        for (int i = 0; i < image.transform.childCount; i++)
        {
            image.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    List<GameObject> buildingsPrefabs = new List<GameObject>();
    /// <summary>
    /// Builds a static model preview for an entity without an icon. It turns off the Billboard and
    /// the Animator, sets sorting order 1 and moves the whole hierarchy, inactive children
    /// included, onto layer 5, Unity's built-in UI layer. The preview is named after the entity so
    /// that Init can find it in buildingsPrefabs and reuse it.
    /// </summary>
    void SetPrefab(EntityData entity, GameObject parentObj)
    {
        GameObject Prefab = null;
        Prefab = Instantiate(entity.prefab);

        buildingsPrefabs.Add(Prefab);

        var b = Prefab.GetComponentInChildren<Billboard>();
        if (b != null)
        {
            b.enabled = false;
            b.transform.rotation = new Quaternion(0.0f, 0f, 0f, 0f);
        }
        var SG = Prefab.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>();
        if (SG != null)
        {
            SG.sortingOrder = 1;
        }
        var animr = Prefab.GetComponentInChildren<Animator>();
        if (animr != null)
        {
            animr.enabled = false;
        }
        Prefab.gameObject.layer = 5;
        Prefab.transform.SetParent(parentObj.transform);

        var objectsOnLayer = Prefab.GetComponentsInChildren<Transform>(true);

        Prefab.layer = 5;

        foreach (var item in objectsOnLayer)
        {
            item.gameObject.layer = 5;
        }
        Prefab.SetActive(false);
        Prefab.name = entity.name;
        Prefab.transform.SetParent(parentObj.transform);
        // The -15 offset and scale of 30 are applied in the image's local space to fit the model
        // inside the cell.
        Prefab.transform.localPosition = new Vector3(0, -15, -0.1f);
        Prefab.transform.localScale = new Vector3(30, 30, 30);
        Prefab.transform.rotation = new Quaternion(0.0f, 0f, 0f, 0f);
        Prefab.SetActive(true);
    }

    /// <summary>
    /// Passed as the money flag to EntityBuilder.CreateDraggable. It is false whenever the player
    /// has this entity in storage.
    /// </summary>
    private bool takeMoney = true;

    /// <summary>
    /// The order matters here. ClearAll resets image.material, so it must run after the preview is
    /// chosen and before SetItemDescription or CanNotBuy set the Active materials. ItemId -1 marks
    /// shop mode so that OnPointerUp ignores this cell.
    /// </summary>
    void Init(ShopItemInfo _info)
    {
        entity = _info.Data;
        ItemId = -1;
        takeMoney = true;
        if (GetInStorageCount(entity) > 0)
        {
            takeMoney = false;
        }
        HideBuildingsPrefabs();
        if (entity.icon == null)
        {
            image.enabled = false;
            bool was = false;
            foreach (var item in buildingsPrefabs)
            {
                if (item.name == _info.Data.name)
                {
                    item.SetActive(true);
                    was = true;
                    break;
                }
            }
            if (!was)
            {
                SetPrefab(_info.Data, image.gameObject);
            }
        }
        else
        {
            image.sprite = entity.icon;
            image.enabled = true;
        }
        nameText.enabled = true;
        nameText.text = _info.Name;
        entityBuildData = _info.Pack;
        ClearAll();
        if (!_info.InfoButtonActive)
        {
            infoButton.gameObject.SetActive(false);
        }
        else
        {
            infoButton.gameObject.SetActive(true);
            // Cells are re-initialised many times, so old listeners are removed first. The closure
            // captures _info, so hiding the hint rebuilds the cell from the same snapshot,
            // including the Buyable value computed when that snapshot was built.
            infoButton.onClick.RemoveAllListeners();
            infoButton.onClick.AddListener(() => ShowInfo(() => Init(_info)));
        }

        var buyableInfo = _info.Buyable;

        if (buyableInfo == EntityData.CanBuyResult.Success)
        {
            // описание на товаре
            SetItemDescription(_info.Data);
        }
        else
        {
            //окно инфо
            CanNotBuy(_info.Data, buyableInfo);
        }
    }

    /// <summary>
    /// A null storage list counts as 0.
    /// </summary>
    static int GetInStorageCount(EntityData entityData)
    {
        var entList = Player.Current.Entities.GetEntitiesInStorage(entityData.id);
        return entList != null ? entList.Count : 0;
    }

    public void Init(EntityData ent)
    {
        Init(new ShopItemInfo(ent));
    }

    /// <summary>
    /// Storage mode shows only the item icon. Active follows UIStorage.IsLoadItems, so outside
    /// loading a drag only scrolls the list. ItemId is set so that OnPointerUp can hand the item to
    /// UILoadGoods.
    /// </summary>
    public void Init(int id, int count)
    {
        ClearAll();
        infoButton.gameObject.SetActive(false);
        nameText.enabled = false;
        _active = UIStorage.IsLoadItems;
        HideBuildingsPrefabs();
        image.sprite = ItemDatabase.instance[id].icon;
        image.enabled = true;
        ItemId = id;
    }

    public EntityData entity { get; protected set; }

    public int ItemId { get; protected set; }

    #region Drag and Drop

    [SerializeField]
    protected Transform dragger;

    ScrollRect scroller;

    /// <summary>
    /// The parent ScrollRect is found lazily and cached. Every drag event is forwarded to it so the
    /// list keeps scrolling while a cell is being pulled.
    /// </summary>
    protected ScrollRect Scroller
    {
        get
        {
            if (scroller == null)
            {
                scroller = GetComponentInParent<ScrollRect>();
            }

            return scroller;
        }
    }

    bool IsDragging = false;


    public void OnBeginDrag(PointerEventData eventData)
    {
        IsDragging = true;
        Scroller.OnBeginDrag(eventData);
    }

    /// <summary>
    /// Runs for every confirmed entity. If the camera restrictions include the building-state flag,
    /// it forgets lastBought. Otherwise it reopens the shop only when the built entity's data is
    /// the one last dragged out of the shop.
    /// </summary>
    private static void EntityBuilder_OnGlobalBuilt(EntityBase entityBase, bool built)
    {
        if (lastBought == null)
            return;
        if ((GameCamera.GetRestrictions() & CanvasEditRestrictions.CanEditBuildingState) > 0)
        {
            lastBought = null;
            return;
        }

        if (built && lastBought == entityBase.EntityData)
        {
            OpenShop(entityBase.EntityData);
        }
    }

    /// <summary>
    /// The x multiplier is applied after the power curve in OnDrag; y is scaled straight down by
    /// 0.1.
    /// </summary>
    static Vector2 dragDelta = new Vector2(2f, 0.1f); // to drag close to top or bottom 

    System.Action _openTabs = null;

    public static EntityData lastBought = null;

    /// <summary>
    /// A fraction of the screen width: on a 1920-pixel screen, a pointer beyond x = 480 starts the
    /// build.
    /// </summary>
    const float popTreshold = 0.25f;

    /// <summary>
    /// Set by OpenShop and cleared when a drag starts a build, so the shop reopens at most once
    /// after each build drag.
    /// </summary>
    static bool openShop = false;

    public void OnDrag(PointerEventData eventData)
    {
        if (!IsDragging)
            return;
        ShopWindow.instance.HideAllHint();

        // Inactive cells, and cells that fail the camera restriction check, only scroll.
        if (!Active || ((GameCamera.GetRestrictions() & CanvasEditRestrictions.CanEditBuildingState) > 0 && GameCamera.CheckUINoChild(gameObject)))
        {
            Scroller.OnDrag(eventData);
            return;
        }


        // A new drag interrupts the ease-back so the cell follows the pointer immediately.
        if (DragReturnCoroutine != null)
        {
            StopCoroutine(DragReturnCoroutine);
            DragReturnCoroutine = null;
        }
        Scroller.OnDrag(eventData);

        // The offset is measured from the press point, not from the previous frame.
        dragger.localPosition = new Vector2(eventData.position.x - eventData.pressPosition.x, eventData.position.y - eventData.pressPosition.y);

        if ((eventData.position.x / Screen.width) > popTreshold)
        {
            openShop = false;
            // OnEndDrag clears IsDragging, so the remaining drag events of this gesture return
            // early.
            OnEndDrag(eventData);
            dragger.localPosition = Vector3.zero;
            // A callback set by CanNotBuy takes precedence, so blocked cells show their message
            // and never create a draggable.
            if (_openTabs != null)
            {
                _openTabs();
                return;
            }
            ShopItem.lastBought = entity;

            if (entity.Category == EntityCategory.Road)
            {
                EntityRoadBuilder.CreateDraggable(entity);
            }
            else
            {
                EntityBuilder.CreateDraggable(entity, takeMoney);
            }

            GUIManager.Instance.GetWindow<ShopWindow>().Close(false);            
        }
        else
        {
            // Damps the raw offset. For example, x = 100 becomes 100^0.65 ≈ 19.95, times 2 ≈ 39.9,
            // and y = 50 becomes 5.
            dragger.localPosition = new Vector3((Mathf.Pow (Mathf.Abs (dragger.localPosition.x), 0.65f) * Mathf.Sign (dragger.localPosition.x)) * dragDelta.x, dragger.localPosition.y * dragDelta.y);
        }
    }

    /// <summary>
    /// Reopens only if the entity is still buyable. The openShop flag stops repeated confirms from
    /// opening the shop again.
    /// </summary>
    public static void OpenShop(EntityData _entity)
    {
        if (openShop)
            return;
        var canbuy = EntityHelper.Buyable(_entity);
        if (canbuy == EntityData.CanBuyResult.Success)
        {
            openShop = true;
            ShopWindow.Show(_entity);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!IsDragging)
            return;
        Scroller.OnEndDrag(eventData);

        IsDragging = false;

        // The null check prevents two ease-back coroutines from running at once. Inactive cells
        // never moved the dragger, so they have nothing to ease back.
        if (!Active || DragReturnCoroutine != null)
            return;
        DragReturnCoroutine = StartCoroutine(DragReturn());
    }

    Coroutine DragReturnCoroutine = null;

    /// <summary>
    /// Each frame multiplies the offset by 0.1: 40 becomes 4, then 0.4, then 0.04, which ends the
    /// loop and is snapped to zero.
    /// </summary>
    IEnumerator DragReturn()
    {
        while (dragger.localPosition.magnitude > 0.1f)
        {
            dragger.localPosition = dragger.localPosition * 0.1f;
            yield return null;
        }
        dragger.localPosition = Vector3.zero;
    }

    #endregion

    /// <summary>
    /// Re-Init recomputes buyability and rebuilds every indicator for the current entity.
    /// </summary>
    public void HideHint()
    {
        shopHint.gameObject.SetActive(false);
        Init(entity);
    }

    /// <summary>
    /// The tween is added in Awake because OnEnable, which runs after it, replays the pop-in each
    /// time. The pop-in scales 0.1, then 1.1, then 1 over 0.2 s.
    /// </summary>
    void Awake()
    {
        tweener = dragger.gameObject.AddComponent<TweenScaleMulti>();
        tweener.Stages = new[] { Vector3.one * 0.1f, Vector3.one * 1.1f, Vector3.one };
        tweener.duration = 0.2f;
    }

    void OnEnable()
    {
        tweener.ResetToBeginning();
        tweener.PlayForward();
        transform.localScale = Vector3.one;
    }

    #region GUIItem

    public void OnPointerClick(PointerEventData eventData)
    {
        if (newBuildingImage != null)
            newBuildingImage.SetActive(false);
    }

    /// <summary>
    /// A release that was not a drag, in load mode and on a storage cell, hands the item with count
    /// 0 to the load-goods window.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (!IsDragging && UIStorage.IsLoadItems && ItemId != -1)
            GUIManager.Instance.GetWindow<UILoadGoods>().SetItem(new Item(ItemId, 0), false);
    }

    #endregion

    /// <summary>
    /// The setter casts to InfoBase, so a value of any other type throws. The pool sets this before
    /// OnShow.
    /// </summary>
    public object Data
    {
        set
        {
            data = (InfoBase)value;
        }
        get
        {
            return data;
        }
    }

    public class InfoBase
    {
        public DatabaseEntry Data;
        public bool Pump;

        public InfoBase()
        {
        }

        public InfoBase(DatabaseEntry _data, bool Pump = false)
        {
            Data = _data;
            this.Pump = Pump;
        }
    }

    InfoBase data;

    /// <summary>
    /// Dispatches on the runtime type of data. A storage Info with the default Count of -1 leaves
    /// the cell untouched. Any other Info is converted to a ShopItemInfo and stored back in data,
    /// so the next show takes the direct path. Its entry must be an EntityData.
    /// </summary>
    public void OnShow()
    {
        dragger.localPosition = Vector3.zero;

        if (data is ShopItemInfo)
        {
            Init((ShopItemInfo)data);
        }
        else if (data is Info)
        {
            var temp = (Info)data;
            if (temp.FromStorage)
            {
                if (temp.Count >= 0)
                    Init(data.Data.id, temp.Count);
                return;
            }
            data = new ShopItemInfo(temp.Data as EntityData);
            Init(data as ShopItemInfo);

            if (temp.Pump)
                ShowAnimation();
        }
    }

    /// <summary>
    /// The fields are set by the creator after construction; the constructor only passes the entry
    /// and the Pump flag.
    /// </summary>
    public class Info : InfoBase
    {
        public bool FromStorage;
        public int Count = -1;
        public Info(DatabaseEntry _data, bool Pump = false) : base(_data, Pump)
        {
        }

    }

    /// <summary>
    /// A snapshot taken once at construction: localized name, pack and buyability. Decorations,
    /// fences and roads get no info button. The new Data property gives a typed view of the base
    /// field.
    /// </summary>
    class ShopItemInfo : InfoBase
    {
        public string Name;
        public new EntityData Data {
            get { return base.Data as EntityData; }
            set { base.Data = value; }
        }
        public EntityBuildData Pack;
        public bool InfoButtonActive;
        public EntityData.CanBuyInfo Buyable;

        public ShopItemInfo(EntityData _data) : base(_data, false)
        {
            Name = _data.name.CapitalLocalize();
            Pack = _data.GetPack();
            InfoButtonActive = !(_data.Category == EntityCategory.Decoration || _data.Category == EntityCategory.Fence || _data.Category == EntityCategory.Road);
            Buyable = EntityHelper.Buyable(_data);
        }
    }

    /// <summary>
    /// Cancels a drag in progress when the pool hides the cell, so the reused cell does not start
    /// in the dragging state.
    /// </summary>
    public void OnHide()
    {
        if (IsDragging)
        {
            IsDragging = false;
            dragger.localPosition = Vector3.zero;
        }
    }

    public void ShowAnimation()
    {
        StartCoroutine(Wait());
    }

    /// <summary>
    /// Waits 0.5 s, then pulses the scale through 1, 0.95, 1.1 and back to 1 over 0.5 s.
    /// </summary>
    IEnumerator Wait()
    {
        yield return new WaitForSeconds(0.5f);
        TweenScaleMulti.Begin(gameObject, 0.5f, Vector3.one, new Vector3(0.95f, 0.95f, 1f), new Vector3(1.1f, 1.1f, 1f), Vector3.one);
    }

    GameObject IPooledScrollPanelItem.gameObject { get { return gameObject; } }

    Transform IPooledScrollPanelItem.transform { get { return transform; } }
}
/// <summary>
/// Arrow control for subcategories. Listeners are added on enable and all are removed on disable,
/// so toggling the object does not stack handlers. The callbacks come from Init and may be null.
/// </summary>
public class ShopSubCategoryItem : MonoBehaviour
{
    [SerializeField]
    Button next;
    [SerializeField]
    Button prev;
    [SerializeField]
    Image image;

    System.Action onClickNext, onClickPrev;

    public Button Next { get { return next; } }
    public Button Prev { get { return prev; } }
    void OnEnable()
    {
        next.onClick.AddListener(OnClickNext);
        prev.onClick.AddListener(OnClickPrev);
    }
    void OnDisable()
    {
        next.onClick.RemoveAllListeners();
        prev.onClick.RemoveAllListeners();
    }
    public void Init(Sprite Icon, System.Action nextClick, System.Action prevClick)
    {
        image.sprite = Icon;
        onClickNext = nextClick;
        onClickPrev = prevClick;
    }
    /// <summary>
    /// Despite its parameter name, true shows the object and false hides it.
    /// </summary>
    public void ElementsActive(bool hide)
    {
        gameObject.SetActive(hide);
    }
    void OnClickPrev()
    {
        if (onClickPrev != null)
            onClickPrev();
    }
    void OnClickNext()
    {
        if (onClickNext != null)
            onClickNext();
    }
}
/// <summary>
/// Inspector-edited data for one subcategory. The Id attribute ties the entries of entetys to ids
/// from EntityDatabase.
/// </summary>
[System.Serializable]
public class ShopSubCategory
{
    public string name;
    public Sprite icon;
    [Id(typeof(EntityDatabase))]
    public int[] entetys;
    public int GroupIndex;
    public int GroupLevel;
}
/// <summary>
/// Inspector-edited data for one shop tab, listing the entity categories it covers and its
/// subcategories.
/// </summary>
[System.Serializable]
public class ShopCategory
{
    [HideInInspector]
    public string name;
    public Sprite icon;
    public EntityCategory[] Category;
    [Tooltip("Номер расположения в магазине")]
    public int CategoryNumber; //for bottom button    
    public ShopSubCategory[] SubCategories;

}
