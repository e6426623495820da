/*
 * Storage view built on the shop's scrolling list. StorageSettings resets the window and rebuilds
 * each category's subcategories from the player's stored entities and items. It then opens the
 * third category. changeCategory sets isLoading and starts ShowCurrent, which redraws the tabs,
 * waits one frame, lists the first subcategory and clears isLoading. The static Show relies on
 * current, which Awake sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK;

[System.Serializable]
public class StorageSubCategory
{

    public string name;
    public Sprite icon;
    [Id(typeof(EntityDatabase))]
    public int[] entetys;
    [Id(typeof(ItemDatabase))]
    public int[] items;
}

[System.Serializable]
public class StorageCategories
{
    public string name;
    public Sprite icon;
    public Mimenia.SDK.Entities.EntityCategory[] EntityCategory;
    public Mimenia.SDK.Items.ItemCategory[] ItemCategory;
    [HideInInspector]
    public StorageSubCategory[] SubCategories;
}

public class UIStorage : WindowBase
{

    [SerializeField]
    private StorageCategories[] Categories;
    [SerializeField]
    private GameObject closeStorageButton;
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button shopButton;
    [SerializeField]
    private GroupLayoutPool tabs;
    [SerializeField]
    private PooledScrollPanel items;
    [SerializeField]
    private Sprite[] priceImages;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private ScrollRect scroller;
    [SerializeField]
    private StorageProgressBar storageProgress;
    [SerializeField]
    private Button extendStorageButton;


    private StorageCategories currentCat;
    private StorageSubCategory currentSubCat;
    private int currentCatNo;

    private bool loadTabs = false;
    /// <summary>
    /// Cleared at the start of each ShowCurrent and in StorageSettings.
    /// </summary>
    private List<ShopItem> allItems = new List<ShopItem>();

    /// <summary>
    /// Reset to false in OnClose.
    /// </summary>
    public static bool IsLoadItems { get; set; }

    #region Load
    private void LoadEntAndItems()
    {
        foreach (var cat in Categories)
        {
            var catList = new List<StorageSubCategory>();

            #region Filling Entities;
            List<EntityData> allEntities = new List<EntityData>();
            foreach (var category in cat.EntityCategory)
            {
                allEntities.AddRange(Player.Current.Entities.GetEntitiesInStorage(category));
            }

            var allEntitiesSubCat = new StorageSubCategory();

            if (allEntities.Count > 0)
            {
                var firstElement = allEntities[0];
                // Uses the first stored entity's icon for the subcategory. items stays null, so
                // ShowCurrent takes the entity branch.
                allEntitiesSubCat.icon = firstElement.icon;
                allEntitiesSubCat.items = null;

                var newArray = new List<int>();
                // Walks the entities from last to first and collects their ids through AddOnce.
                for (int i = allEntities.Count - 1; i >= 0; i--)
                {
                    newArray.AddOnce(allEntities[i].id);
                }

                allEntitiesSubCat.entetys = newArray.ToArray();

                catList.Add(allEntitiesSubCat);
            }
            #endregion

            #region Filling Item;
            List<Item> allItems = new List<Item>();

            foreach (var itemCat in cat.ItemCategory)
            {
                List<Item> items = Player.Current.Items.GetItemTypesByCategory(itemCat);
                if (items != null)
                {
                    allItems.AddRange(items);
                }
            }

            var allItemsSubCat = new StorageSubCategory();
            if (allItems.Count > 0)
            {
                var firstElement = allItems[0].Data;
                allItemsSubCat.icon = firstElement.icon;

                allItemsSubCat.items = new int[allItems.Count];
                allItemsSubCat.entetys = null;

                // Although the loop runs backward, each id goes to the same index, so the array
                // keeps the order of allItems.
                for (int i = allItems.Count - 1; i >= 0; i--)
                {
                    allItemsSubCat.items[i] = allItems[i].id;
                }

                catList.Add(allItemsSubCat);
            }
            #endregion

            cat.SubCategories = catList.ToArray();
        }
    }
    #endregion

    private void changeCategory(StorageCategories cat = null, StorageSubCategory subCat = null)
    {
        isLoading = true;
        currentCat = cat != null ? cat : Categories[0];
        // Finds the index of the chosen category so the matching tab can be marked as selected.
        currentCatNo = System.Array.IndexOf(Categories, currentCat);

        titleText.text = currentCat.name.Localize();

        // Stops an earlier ShowCurrent so two category loads cannot fill the list at the same
        // time.
        StopAllCoroutines();
        StartCoroutine(ShowCurrent());
    }

    public IEnumerator ShowCurrent()
    {
        allItems.Clear();
        FillTabs(currentCatNo);
        
        // Waits one frame after the tabs are laid out before filling the list.
        yield return null;

        // Only the first subcategory is shown. That is the entity subcategory when the category
        // has stored entities, and the item subcategory otherwise.
        if (currentCat.SubCategories.Length > 0)
        {
            currentSubCat = currentCat.SubCategories[0];
        }
        else
        {
            currentSubCat = null;
        }
        
        
        if (currentSubCat != null)
        {
            if (currentSubCat.entetys != null)
            {
                // The entity ids go through ShopWindow.FillItems. An empty or null result clears
                // the list.
                var list = ShopWindow.FillItems(currentSubCat.entetys);
                if (list != null && list.Count > 0)
                {
                    var array = new List<object>(list.Count);
                    foreach (var id in list)
                    {
                        array.Add(new ShopItem.Info(EntityDatabase.instance[id]) { FromStorage = true });
                    }
                    items.Set(array);
                }
                else
                {
                    items.Clear();
                }

            }
            else if (currentSubCat.items != null)
            {

                var array = new List<object>(currentSubCat.items.Length);
                foreach (var id in currentSubCat.items)
                {
                    var count = Player.Current.Items.ItemCount(id);
                    // Item types with a zero count are left out of the list.
                    if (count > 0)
                    {
                        array.Add(new ShopItem.Info(ItemDatabase.instance[id]) { FromStorage = true, Count = count });
                    }
                }
                items.Set(array);
            }
        }
        else
        {
            items.Clear();
        }

        // Clears isLoading, which changeCategory set.
        LoadAllItems();
    }

    private void FillTabs(int pTabNo = 0)
    {
        int remainCats = Categories.Length;
        int step = 0;
        // After the first build the tabs are only reset to show the selection. The first build
        // calls Init, which wires each tab to OnTabClick with its index.
        if (loadTabs)
        {
            for (; step < Categories.Length; step++)
            {
                var tab = tabs.getElement(step).GetComponent<TabItem>();
                tab.Reset(step == pTabNo);
            }
        }
        else
        {
            foreach (var cat in Categories)
            {
                var tab = tabs.getElement(step).GetComponent<TabItem>();

                tab.Init(cat.icon, step, step == pTabNo, step, OnTabClick);

                step++;
                remainCats--;

                loadTabs = true;
            }
        }
    }

    private void LoadAllItems()
    {
        isLoading = false;
    }

    private void OpenShop()
    {
        // Calls OnClose directly, which removes the shop and extend listeners before the shop
        // window is shown.
        StopAllCoroutines();
        OnClose();
        ShopWindow.Show();
    }

    private void OnTabClick(int pCatNo)
    {
        changeCategory(Categories[pCatNo]);
    }

    public void CheckShopItemsPos(Vector2 v)
    {

    }

    public void StorageSettings()
    {
        isLoading = false;
        // Clearing loadTabs together with tabs.Clear makes FillTabs call Init on fresh tab
        // elements.
        loadTabs = false;
        allItems.Clear();
        items.Clear();
        tabs.Clear();


        closeStorageButton.SetActive(false);
        closeButton.gameObject.SetActive(true);
        // Replaces the close button's handler so that it closes the shop window and runs this
        // window's close cleanup.
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            Close<ShopWindow>();
            OnClose();
        });
        shopButton.onClick.RemoveAllListeners();
        shopButton.onClick.AddListener(OpenShop);
        shopButton.GetComponent<ImageToggle>().Active = false;
        // These two listeners are added on every call and removed in OnClose. Opening the extend
        // window also closes this one with false.
        extendStorageButton.onClick.AddListener(UIExtendStorageInterface.Show);
        extendStorageButton.onClick.AddListener(() => { this.Close(false); });
        storageProgress.gameObject.SetActive(true);
        storageProgress.calcProgress(Player.Current.Items.StorageItemsCount(), Player.Current.Items.Size);

        // Must run before changeCategory, because ShowCurrent reads the SubCategories built here.
        LoadEntAndItems();

        // Opens the third category by default, so Categories needs at least three entries.
        currentCat = Categories[2];
        changeCategory(currentCat);
    }

    public override void OnClose()
    {
        IsLoadItems = false;
        shopButton.onClick.RemoveAllListeners();
        extendStorageButton.onClick.RemoveAllListeners();
    }

    protected override void Awake()
    {
        base.Awake();
        // Static Show goes through this reference, so it works only after an instance has woken
        // up.
        current = this;
    }

    private void Init()
    {
        StorageSettings();
    }

    public static void Show()
    {
        current.Init();
    }

    public static UIStorage current;
}
