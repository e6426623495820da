/*
 * Drives the main HUD. It wires buttons to the shop, bank, settings and offer windows, keeps the
 * gem, coin, population and new-shop-item displays in step with player events, and shows the
 * storage button while a map object is dragged. Awake registers the handlers and the "vote" save
 * data. Each time a player finishes loading, OnLoad refreshes the per-player visuals, and for the
 * current player Init fills the counters and starts the return-award, daily-bonus and vote window
 * chain. WaitCloseWindows holds actions back until no window, tutorial or dialog is open, and
 * other classes reach it through the static MainInterface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIMainInterface : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the last awakened instance; NeedPeopleMessages and ShowVote read it from
    /// here.
    /// </summary>
    public static UIMainInterface MainInterface = null;
    
    /// <summary>
    /// Looked up on every access rather than cached.
    /// </summary>
    public Canvas myCanvas { get { return GetComponentInParent<Canvas>();} }
    
    
    public UIItemCountSlider expSlider;
    [SerializeField]
    private PeopleIndicator tweenColor;
    [SerializeField]
    private UIValueSlider populationSlider;
    [SerializeField]
    private Image peopleAttentionImage;
    [SerializeField]
    private Image peopleImage;
    [SerializeField]
    private Button peopleButton;
    [SerializeField]
    private Button settingsButton;
    public Button shopButton;
    [SerializeField]
    private Button freeCrystallButton;
    [SerializeField]
    private Button addCrystalButton;
    [SerializeField]
    private Button addCoinButton;
    [SerializeField]
    private Text crystalCountText;
    [SerializeField]
    private Text coinsCountText;
    [SerializeField]
    private Text newItemsInShopCountText;
    [SerializeField]
    private Button renameCityButton;

    [SerializeField] 
    private GameObject houseButtonPanel;
    
    [SerializeField]
    private Button specialOfferButton;
    [SerializeField]
    private Text specialOfferTime;

    [SerializeField]
    private Button fbButton;

    [SerializeField] 
    private Animation hideAnimation;

    [HideInInspector]
    public Transform draggedObject;

    [HideInInspector]
    public Vector3 startPosition;

    public Image ShopImage;
    public bool DoShowVote = true;
    public bool DoShowDaily = true;
    
    /// <summary>
    /// ShowDaily returns while the level is at most this value, so the daily bonus starts at level
    /// 10.
    /// </summary>
    private const int dailyLevel = 9;
    /// <summary>
    /// Unlike dailyLevel, this is an inclusive minimum: voting can start at level 9.
    /// </summary>
    private const int voteLevel = 9;
    /// <summary>
    /// The storage button appears during a drag only from this level on.
    /// </summary>
    private const int storeMovingLevel = 5;
    /// <summary>
    /// Index 0 is the shop icon for the player's own city; index 1 is used while another player is
    /// active.
    /// </summary>
    public Sprite[] sprites = new Sprite[2];

    [HideInInspector]
    public bool LvlUpWindowCompleted = true;
    
    /// <summary>
    /// Static and saved under the "vote" key as "v" and "l". Once _isVote is true, ShowVote never
    /// opens the vote window again.
    /// </summary>
    private static bool _isVote;
    private static bool _isLevelShow;

    /// <summary>
    /// Called from OnLoad only when the loaded player is the current one. Each call adds the camera
    /// drag handlers again.
    /// </summary>
    private void Init()
    {
        expSlider.Init();
        Population_OnValuesGlobalChanged();
        crystalCountText.text = Player.Current.Items.Gems.Count.ToString();
        coinsCountText.text = Player.Current.Items.Coins.Count.ToString();
        GameCamera.instance.OnDragStart += OnDragStart;
        GameCamera.instance.onDragEnd += OnDragEnd;
        SetCountOfNewInShop();
        // If the return award is still uncollected, that window is queued instead, and the
        // daily/vote chain does not start from here.
        if (UIAwardForTheReturn.Instance.IsCollected)
            ShowDaily();
        else
            GUIManager.Instance.OpenWindowQueued<UIAwardForTheReturn>(false);
    }
    
    private void ItemUpdate(int pId, int pCount, StatisticTag pStatisticTag)
    {
        // Only negative counts refresh the labels; zero and positive counts return without
        // touching them.
        if (pCount >= 0) return;
        crystalCountText.text = Player.Current.Items.Gems.Count.ToString();
        coinsCountText.text = Player.Current.Items.Coins.Count.ToString();
    }

    public void ShowHouseButton(bool show = true)
    {
        houseButtonPanel.SetActive(show);
    }
    
    private void OnDragEnd()
    {
        // While HousesButton reports work in progress, the panel stays visible after the drag
        // ends.
        if (HousesButton.imWork) {
            return;
        }
        ShowHouseButton(false);
    }

    /// <summary>
    /// Coroutine that waits one frame before acting. With setStartPos it puts the dragged object
    /// back, reapplies the navigation area of every map object whose name matches, rebuilds the
    /// fences and deselects the object. draggedObject is cleared in both cases, so it needs a drag
    /// in progress when setStartPos is true.
    /// </summary>
    public IEnumerator ResetObject(bool setStartPos = false)
    {
        yield return null;
        if (setStartPos)
        {
            draggedObject.position = startPosition;
            foreach (MapObject obj in MapObject.objectList)
            {
                if (obj.transform.name != draggedObject.name) continue;
                Map.ApplyNavArea(obj.BoundingBox, obj);
            }
            HouseFenceBuilder.Instance.ReBuild();
            Map.instance.DeselectCurrentMapObject(draggedObject);
        }
        draggedObject = null;
    }

    /// <summary>
    /// Only real entities are tracked: builders and uncategorised entities are ignored, so
    /// draggedObject and startPosition keep their old values for those.
    /// </summary>
    private void OnDragStart(Transform draggedObject)
    {
        if (draggedObject == null) { return; }
        
        EntityView entityView = draggedObject.GetComponent<EntityView>();
        if (entityView == null) { return; }
        if (entityView.Entity is EntityBuilder) { return; }
        if (entityView.Entity.EntityData.Category == EntityCategory.None) { return; }

        this.draggedObject = draggedObject;
        startPosition = this.draggedObject.position;

        bool showStorageButton = false;

        // For example, at level 4 the button stays hidden even for storeable objects; at level 5
        // it shows if the object's map data is Storeable.
        if (Player.Current.level >= storeMovingLevel)
        {
            ComponentMapObjectData data = entityView.Entity.GetData<ComponentMapObjectData>();

            if (data.Storeable)
            {
                showStorageButton = true;
            }
        }

        ShowHouseButton(showStorageButton);
    }

    /// <summary>
    /// Runs on every active-player change and after each load, so the shop badge and icon follow
    /// whose city is shown.
    /// </summary>
    private void PlayerOnOnActiveChanged(Player _player)
    {
        ShowFBButton(Player.FBAvailible && _player.IsCurrent());
        SetCountOfNewInShop();
        ShopImage.sprite = _player.IsCurrent() ? sprites[0] : sprites[1];
    }
    
    public void RefreshOfferButton(bool enabled)
    {
        specialOfferButton.gameObject.SetActive(enabled);
    }

    public void UpdateOfferTime(long time)
    {
        specialOfferTime.text = Clocks.SecToTimeWithoutLetters(time);
    }

    private void OpenSettings()
    {
        UISettingsInterface.Show();
    }

    /// <summary>
    /// When visiting another city, the shop button acts as a "go home" button. The welcome text is
    /// skipped while the tutorial is open.
    /// </summary>
    private void OpenShop()
    {
        if (Player.Active.IsCurrent())
        {
            ShopWindow.Show();
        }
        else
        {
            Players.ReturnHome();
            if (!UITutorialInterface.IsOpen())
            {
                SoaringText.instance.Init("welcome_home".Localize());
            }
        }
    }

    private void BuyDiamonds()
    {
        UIBank.ShowPage(Player.Current.Items.Gems.id, StatisticTag.DIRECT_FOLLOW);
    }

    private void BuyCoins()
    {
        UIBank.ShowPage(Player.Current.Items.Coins.id, StatisticTag.DIRECT_FOLLOW);
    }

    public void ShowFBButton(bool active)
    {
        fbButton.gameObject.SetActive(active);
        fbButton.gameObject.SetActive(false);
    }

    private void ShowFbQuest()
    {
        GUIManager.Instance.OpenWindow<UISuperFriendly>();
    }

    private void FreeCrystal()
    {
        TapjoyMimenia.ShowOffers();
    }

    /// <summary>
    /// Subscribes to static events from Player, PlayerExperience and Population without a matching
    /// unsubscribe in this class.
    /// </summary>
    private void Awake()
    {
        UIEventManager.needShowMainUI += NeedShowMainUi;
        MainInterface = this;
        settingsButton.onClick.AddListener(OpenSettings);
        if(shopButton != null)
            shopButton.onClick.AddListener(OpenShop);
        
        addCrystalButton.onClick.AddListener(BuyDiamonds);
        addCoinButton.onClick.AddListener(BuyCoins);
        fbButton.onClick.AddListener(ShowFbQuest);
        freeCrystallButton.onClick.AddListener(FreeCrystal);
        specialOfferButton.onClick.AddListener(() => { SpecialOffers.ShowOffer(); });
        specialOfferButton.gameObject.SetActive(false);
        
        
        Player.Current.Items.ItemsUpdatedEvent += ItemUpdate;
        PlayerExperience.LevelUpEvent += OpenLevelUpWindow;
        // On level-up the Facebook button is re-evaluated alongside the level-up window.
        PlayerExperience.LevelUpEvent += (() =>
        {
            ShowFBButton(Player.FBAvailible && Player.Active.IsCurrent());
        });
        Player.NewBuildingListUpdate += SetCountOfNewInShop;
        Player.OnActiveChanged += PlayerOnOnActiveChanged;
        Population.OnValuesDown += SetPopulation;
        ShowHouseButton(false);
        renameCityButton.onClick.AddListener(BillboardInterface.Show);
        // Registers Serialize/Deserialize so the vote flags are stored with player data under
        // "vote".
        PlayerData.SerializationSubscribe<JsonObject>("vote", Serialize, Deserialize);
    }

    private void SetPopulation(int i)
    {
        // Any nonzero drop flashes the people indicator in the bad colour; zero is ignored.
        if (i == 0) return;
        tweenColor.StartTween(ItemPrefab.BadColor);
    }
    
    public void Population_OnValuesGlobalChanged()
    {
        int population = Player.Current.Population.Value;
        int populationLimit = Player.Current.Population.Limit;
        // The slider is only updated while active, so the value can be stale until the next call.
        if (populationSlider.isActiveAndEnabled)
        {
            populationSlider.SetWithoutAnimation(populationSlider.Value, populationLimit);
            populationSlider.Value = population;
        }

        // Over the limit, the attention image shows and the icon switches to the max-people
        // sprite.
        if (population > populationLimit)
        {
            peopleAttentionImage.enabled = true;
            peopleImage.sprite = ShopWindow.GetPriceSprite(SpritesEnum.MaxPeople);
        }
        else
        {
            peopleAttentionImage.enabled = false;
            List<EntityBuilder> houseBuilder = Player.Current.Entities.GetEntities<EntityBuilder>();
            int houseOut = 0;
            foreach (EntityBuilder builder in houseBuilder)
            {
                if (builder.EntityData.Category == EntityCategory.House)
                {
                    // Each matching house builder overwrites houseOut rather than adding to it.
                    houseOut = Population.GetPopulationInfo(builder.Entity).Value;
                }
            }
            // For example, population 40, limit 50 and houseOut 12 give 52 > 50, so the max-people
            // sprite is shown even without the attention image.
            peopleImage.sprite = population + houseOut > populationLimit
                ? ShopWindow.GetPriceSprite(SpritesEnum.MaxPeople)
                : ShopWindow.GetPriceSprite(SpritesEnum.People);
        }
    }

    private void SetCountOfNewInShop()
    {
        if (!Player.Active.IsCurrent())
        {
            // The badge object is the text's parent; it is hidden while visiting another city and
            // whenever the count is zero.
            newItemsInShopCountText.transform.parent.gameObject.SetActive(false);
            return;
        }
        
        int count = ShopWindow.instance.GetCountOfNew();
        newItemsInShopCountText.transform.parent.gameObject.SetActive(count > 0);
        if (count > 0)
        {
            newItemsInShopCountText.text = count.ToString();
        }
    }

    /// <summary>
    /// LvlUpWindowCompleted stays false until a UILevelUpInterface closes. Removing before adding
    /// keeps exactly one close handler even after repeated level-ups.
    /// </summary>
    private void OpenLevelUpWindow()
    {
        LvlUpWindowCompleted = false;
        GUIElement<WindowBase>.OnClosed -= WindowBase_OnClosed;
        GUIElement<WindowBase>.OnClosed += WindowBase_OnClosed;

        WaitCloseWindows(delegate
        {
            GUIManager.Instance.OpenWindowQueued<UILevelUpInterface>(false, false, false);
        });
    }


    private void WindowBase_OnClosed(WindowBase window)
    {
        // Other windows closing are ignored; the handler unsubscribes itself only once the
        // level-up window closes.
        if (!(window is UILevelUpInterface)) return;
        GUIElement<WindowBase>.OnClosed -= WindowBase_OnClosed;
        LvlUpWindowCompleted = true;
    }

    public void WaitCloseWindows(System.Action action, float waitTime = 0f)
    {
        StartCoroutine(WaitCloseAllWindows(action, waitTime));
    }

    /// <summary>
    /// After the optional delay, it checks once per frame until no GUI window, tutorial or camera
    /// dialog restriction remains, then runs the action. It can wait indefinitely if one of them
    /// stays open.
    /// </summary>
    public IEnumerator WaitCloseAllWindows(System.Action action, float waitTime = 0f)
    {
        if (waitTime > 0f)
        {
            yield return new WaitForSeconds(waitTime);
        }

        while (GUIManager.Instance.AnyWindowsOpened() || UITutorialInterface.IsOpen() || (GameCamera.GetRestrictions() & GameCamera.Restrictions.DialogOpened) > 0)
        {
            yield return null;
        }

        action.Execute();
    }

    private void Deserialize(Player arg1, JsonObject _jsonObject)
    {
        // Missing keys default to false, so a fresh save allows both the level check and the vote.
        _isVote = _jsonObject.Get("v", false);
        _isLevelShow = _jsonObject.Get("l", false);
    }

    private JsonObject Serialize(Player arg1)
    {
        JsonObject root = new JsonObject();
        root["v"] = _isVote;
        root["l"] = _isLevelShow;
        return root;
    }
    
    /// <summary>
    /// Requires DoShowDaily and level 10 or higher. If the bonus is already collected, the vote is
    /// offered after 7 seconds; otherwise the daily-bonus window is queued after 7 seconds.
    /// </summary>
    public void ShowDaily()
    {
        if(!DoShowDaily) return;
        if (Player.Current.level <= dailyLevel) return;
        if (UIDailyBonus.Instance.IsCollected)
        {
            ShowVote(7f);
        }
        else
        {
            this.CallTimeout(() =>
            {
                GUIManager.Instance.OpenWindowQueued<UIDailyBonus>(false);
            }, 7f);
        }
    }

    public void ShowVote(float delay = 0.0f)
    {
        // Reads DoShowVote from the static MainInterface rather than this instance.
        if (_isVote || !MainInterface.DoShowVote) return;
        // The level gate is checked only until it first passes; after that _isLevelShow is saved
        // as true and later calls skip it.
        if (!_isLevelShow)
        {
            if (Player.Current.level < voteLevel)
            {
                return;
            }
            _isLevelShow = true;
        }
        
        // After the delay, the vote window goes through the GUI queue; _isVote is set only when
        // its callback runs.
        this.CallTimeout(() =>
        {
            GUIManager.Instance.CallInQueue(() =>
            {
                UIVoteInterface.Show(() =>
                {
                    _isVote = true;
                });
            });
        }, delay);
    }

    private bool isUIVisible = true;

    private void NeedShowMainUi(bool show)
    {
        // Repeated requests with the same state are ignored, so the show/hide animation is not
        // replayed.
        if (isUIVisible == show) return;
        isUIVisible = show;
        hideAnimation.Play(show ? "showMain" : "hideMain");
    }

    private void OnLoad(Player _player, bool _isFirstLoad)
    {
        PlayerOnOnActiveChanged(_player);
        if (_player.IsCurrent()) Init();
    }

    /// <summary>
    /// The load subscription follows the component's enabled state, unlike the subscriptions made
    /// in Awake.
    /// </summary>
    private void OnEnable()
    {
        Player.OnAfterLoaded += OnLoad;
    }

    private void OnDisable()
    {
        Player.OnAfterLoaded -= OnLoad;
    }
}
