/*
 * Storage window with category tabs. For the selected category it lists the stored entities first
 * and then the item types, filling slots of one GUIList over several frames. The entity slots take
 * indices 0..n-1, and the item slots start at itemOffset, which is the number of distinct
 * entities. It also animates the storage progress bar. The handle of that animation coroutine is
 * kept in animRoutine, so OnClose can stop it.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UINewStorage : WindowBase
{
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button extendButton;
    [SerializeField]
    private GUIList items;
    [SerializeField]
    private GroupLayoutPool tabs;
    [SerializeField]
    private UIValueSlider progressBar;
    [SerializeField]
    private StorageCategories[] Categories;

    private StorageCategories currentCategory;
    private Coroutine animRoutine;
    /// <summary>
    /// Index of the first item slot in the list, equal to the number of distinct entities shown
    /// before the items.
    /// </summary>
    private int itemOffset;

    /// <summary>
    /// Show sets this to the box number it is given, and OnClose resets it to -1.
    /// </summary>
    public static int _numberBox = -1;



    protected override void Awake()
    {
        closeButton.onClick.AddListener(CloseWindow);
        extendButton.onClick.AddListener(ExtendStorage);
        base.Awake();
    }

    private void CloseWindow()
    {
        Close();
    }

    void ExtendStorage()
    {
        // Closes this window before opening the extend-storage window.
        this.Close();
        UIExtendStorageInterface.Show();
    }

    void OnTabClick(int pCatNo)
    {
        currentCategory = Categories[pCatNo];
        FillTabs(pCatNo);
        FillItems();
    }

    public void ChangeCategory(StorageCategories cat = null)
    {
        // A null category falls back to the first one. FillTabs runs with its default, so tab 0 is
        // marked as selected.
        currentCategory = cat ?? Categories[0];
        FillTabs();
        FillItems();
    }

    private void FillTabs(int pTabNo = 0)
    {
        int remainCats = Categories.Length;
        int step = 0;
        foreach (var cat in Categories)
        {
            // Tab elements come from the pool by position. Each tab gets its category index as its
            // click argument, and the tab whose index matches pTabNo is shown as selected.
            var tab = tabs.getElement(step).GetComponent<TabItem>();

            tab.Init(cat.icon, step, step == pTabNo, step, OnTabClick);

            step++;
            remainCats--;

        }
    }

    void FillItems()
    {
        items.Clear();
        // Stops any loading coroutines still filling the list for the previous category before new
        // ones start.
        StopAllCoroutines();

        #region Filling Entities;
        List<EntityData> allEntities = new List<EntityData>();

        foreach (var entity in currentCategory.EntityCategory)
        {
            allEntities.AddRange(Player.Current.Entities.GetEntitiesInStorage(entity));
        }

        if (allEntities.Count > 0)
        {
            StartCoroutine(LoadEntitiesCoroutine(allEntities));
        }
        #endregion

        #region Filling Item;
        List<Item> allItems = new List<Item>();

        foreach (var itemCat in currentCategory.ItemCategory)
        {
            List<Item> categoryItems = Player.Current.Items.GetItemTypesByCategory(itemCat);
            if (categoryItems != null)
            {
                allItems.AddRange(categoryItems);
            }
        }

        // Uses the distinct count because LoadEntitiesCoroutine removes duplicates before it
        // places entities. The first item slot then sits right after the last entity slot.
        itemOffset = allEntities.Distinct().Count();
        StartCoroutine(LoadItemCoroutine(allItems));
        #endregion
    }

    public void Refresh()
    {
        FillItems();
        progressBar.Value = Player.Current.Items.StorageItemsCount();
    }


    IEnumerator LoadItemCoroutine(IList<Item> itemsArray)
    {
        int i = 0;
        while (i < itemsArray.Count)
        {
            Item item = itemsArray[i];
            int count = (int)item.Count;
            // Item types with a count of zero get no slot filled. i still advances, so later items
            // keep the slot at itemOffset plus their index in the list.
            if (count > 0)
            {
                (items.getElement(itemOffset + i) as StorageItem).Init(item);
            }
            i++;
            // Each step waits AnimationTime/(Count*10), so the whole list loads in about a tenth
            // of AnimationTime, whatever its length.
            yield return new WaitForSeconds(AnimationTime / (itemsArray.Count * 10f));
        }
    }

    IEnumerator LoadEntitiesCoroutine(IList<EntityData> entitiesArray)
    {
        List<EntityData> singleEntities = new List<EntityData>();
        foreach (var el in entitiesArray)
        {
            // Contains on the list removes duplicate EntityData entries, keeping the order in
            // which each first appears.
            if (!singleEntities.Contains(el))
            {
                singleEntities.Add(el);
            }
        }


        int i = 0;
        while (i < singleEntities.Count)
        {
            EntityData entityData = singleEntities[i];
            (items.getElement(i) as StorageItem).Init(entityData);
            i++;
            // Fills one entity slot per frame.
            yield return null;
        }
    }

    private int lastFill = -1;

    public override void OnOpen()
    {
        // Sets the bar from the current count and then animates from lastFill to a new read. When
        // both reads match, ShowFillAnimation returns without starting anything.
        lastFill = Player.Current.Items.StorageItemsCount();
        progressBar.SetWithoutAnimation(lastFill, Player.Current.Items.Size);
        ChangeCategory();
        ShowFillAnimation(lastFill, Player.Current.Items.StorageItemsCount());
    }

    public override void OnClose()
    {
        // Resets the box number, clears the slots and stops a running bar animation. It stores the
        // current count as the starting point for the next animation.
        _numberBox = -1;
        items.Clear();

        if (animRoutine != null)
        {
            StopCoroutine(animRoutine);
            animRoutine = null;
        }

        lastFill = Player.Current.Items.StorageItemsCount();
    }

    public void ShowFillAnimation(int _from, int _to)
    {
        if (_from == _to) return;
        // The length grows by 0.2 s per changed slot and is capped at 2 s. A change from 3 to 8
        // runs for 1 s, and a change of 20 or more runs for 2 s.
        this.StartCoroutine(FillAnimationRoutine(_from, _to, Mathf.Min(Mathf.Abs(_to - _from) * 0.2f, 2f)), ref animRoutine);
    }

    IEnumerator FillAnimationRoutine(int _from, int _to, float _length = 2f)
    {
        float time = 0;
        while (time < _length)
        {
            // Eases the shown value from _from to _to with easeInOutCirc, rounded to whole slots.
            // The last frame before time reaches _length may stop just short of _to.
            progressBar.Value = Mathf.RoundToInt(Easing.easeInOutCirc(_from, _to, time / _length));
            time += Time.deltaTime;
            yield return null;
        }
        // Clears the handle so OnClose does not try to stop a coroutine that has already finished.
        animRoutine = null;
    }

    public void ShowUpdateAnimation(int _from, int _to)
    {
        this.StartCoroutine(UpdateAnimationRoutine(_from, _to, 3f), ref animRoutine);
    }

    IEnumerator UpdateAnimationRoutine(int _from, int _to, float _length = 3f)
    {
        float time = 0;
        int currentCount = Player.Current.Items.StorageItemsCount();
        while (time < _length)
        {
            // Keeps the first value at the count read when the routine starts, and eases the
            // second value (OnOpen passes Size there) from _from to _to over _length seconds.
            progressBar.SetWithoutAnimation(currentCount, Mathf.RoundToInt(Easing.easeInOutCirc(_from, _to, time / _length)));
            time += Time.deltaTime;
            yield return null;
        }
        animRoutine = null;
    }

    public static void Show(int Box = -1)
    {
        _numberBox = Box;
        GUIManager.Instance.GetWindow<UINewStorage>().Open();
    }
}
