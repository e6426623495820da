/*
 * Shows a window for enlarging the player's storage: it lists the items an upgrade costs, tells
 * whether the player holds enough of each, and spends them when asked. Opening the window calls
 * OnOpen, which rebuilds the list through LoadItems. The extend button closes the window first and
 * then runs ExtendStorage. When the upgrade fails, ExtendStorage hands off to
 * Payment.PurchaseShortage, with itself and ShowBank as the callbacks.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIExtendStorageInterface : WindowBase
{

    #region Locale Keys
    const string locale_key = "increase_space";
    #endregion

    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button extendButton;
    [SerializeField]
    private UIValueSlider progressBar;
    [SerializeField]
    private Text text;
    [SerializeField]
    private GUIList items;

    protected override void Awake()
    {
        closeButton.onClick.AddListener(CloseWindow);
        extendButton.onClick.AddListener(ExtendStorageButton);
        base.Awake();
    }

    private void CloseWindow()
    {
        Close();
    }

    /// <summary>
    /// Closes with false before ExtendStorage runs, so any purchase or bank window raised by the
    /// shortage path opens after this one has closed.
    /// </summary>
    private void ExtendStorageButton()
    {
        this.Close(false);
        ExtendStorage();
    }

    /// <summary>
    /// Расширяет хранилище за монетки или открывает магазин, если средств не хватает.
    /// </summary>
    void ExtendStorage()
    {
        // TryUpgrade reports success as a bool. Only a false result leads to the shortage handling
        // below.
        bool success = Player.Current.Items.TryUpgrade();
        if (!success)
        {
            // Passes the upgrade price list and the SLOTBUY tag. ExtendStorage itself goes in as
            // one callback, so the upgrade can be tried again, and ShowBank as the other.
            Payment.PurchaseShortage(Player.Current.Items.UpgradePrice(),
                                     StatisticTag.SLOTBUY,
                                     ExtendStorage,
                                     ShowBank,
                                     this.gameObject);
        }
    }

    void ShowBank()
    {
        // Opens the bank on the gems item's page, under the same SLOTBUY tag used for the
        // purchase.
        UIBank.ShowPage(Player.Current.Items.Gems.id,
                        StatisticTag.SLOTBUY);
    }

    public static void Show()
    {
        GUIManager.Instance.GetWindow<UIExtendStorageInterface>().Open();
    }

    /// <summary>
    /// needEnouth starts true and is ANDed with one check per required item: required count &lt;=
    /// owned count. With an empty list it stays true. For example, a need of 5 gems against 3 owned
    /// turns it false for good.
    /// </summary>
    void CheckTick(System.Collections.IList needs)
    {
        bool needEnouth = true;
        foreach (Item item in needs)
        {
            var upPrice = (int)item.Count;
            var count = Player.Current.Items.ItemCount(item.id);
            needEnouth &= (upPrice <= count);
        }
        // Every ImageToggle on the extend button gets the same state, so the button's look tells
        // whether all costs are covered.
        ImageToggle[] toggles = extendButton.GetComponents<ImageToggle>();
        foreach (var item in toggles)
        {
            item.Active = needEnouth;
        }
    }

    void LoadItems()
    {
        try
        {
            // Opens the window if it is not already open, so the list can be filled even when this
            // method is reached some other way than through OnOpen.
            if (!IsOpened)
            {
                this.Open();
            }

            items.Clear();

            var playerItems = Player.Current.Items;
            if (playerItems == null)
            {
                Debug.LogError("Player.Current.Items is null?!");
                return;
            }

            // Shows the current item count against Size at once, with no animation. The label
            // pairs the localized text with NextSize, the capacity after the upgrade.
            progressBar.SetWithoutAnimation(playerItems.StorageItemsCount(), playerItems.Size);
            text.text = Language.Get(locale_key) + " " + playerItems.NextSize;


            var needs = playerItems.UpgradePrice();
            // A null price list becomes an empty list. CheckTick then reports "enough", and no
            // cost rows are drawn.
            if (needs == null)
            {
                needs = new System.Collections.Generic.List<Item>();
                Debug.LogError("Upgrade Price is null! Storage level: " + playerItems.StorageLevel);
            }

            CheckTick(needs);

            foreach (var item in needs)
            {
                if (item == null)
                {
                    Debug.LogError("Upgrade Item is null! Storage level: " + playerItems.StorageLevel);
                    continue;
                }
                // Each cost row gets LoadItems as its callback, so an action inside a row can
                // rebuild this whole list.
                items.GetItem<BuyItemPrefab>().Init(item, LoadItems, StatisticTag.SLOTBUY, this.gameObject);
            }

        }
        catch (Exception e)
        {
            // Any exception while building the window is logged instead of passed on, which leaves
            // the window partly filled.
            Debug.LogError("ExtendStorageError: " + e);
        }
    }

    public override void OnOpen()
    {
        LoadItems();
    }
}
