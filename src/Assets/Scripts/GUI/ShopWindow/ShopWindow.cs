/*
 * The shop window, made of category tabs, a subcategory selector with previous and next arrows,
 * and a pooled scroll list of entities. SetCategory is the one place where the selection changes:
 * it clamps the category, wraps the subcategory, redraws the tabs and items, then raises the
 * change events. The static Show overloads open the shared instance from GUIManager and can jump
 * to a category or to the page that lists an entity. The ShopItemPath lookups let other code find
 * the tab, the subcategory arrow or the item card for an entity.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used as an index into priceSprites, so its order must match the serialized array.
/// </summary>
public enum SpritesEnum
{
    People,
    MaxPeople,
    Population,
    MaxPopulation
}

public class ShopWindow : WindowBase
{
    [SerializeField]
    private ShopCategory[] Categories = new ShopCategory[0];
    [SerializeField]
    private GroupLayoutPool tabs;
    [SerializeField]
    private ShopSubCategoryItem subcategory;
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Sprite[] priceSprites = new Sprite[0];

    public PooledScrollPanel items;

    public static event Action OnCategoryChanged;
    public static event Action OnSubcategoryChanged;

    private int currentCategory;
    private int currentSubcategory;

    public class ShopItemPath
    {
        /// <summary>
        /// -1 means not found. Category can be set while Subcategory stays -1 when only the
        /// entity's category type matched.
        /// </summary>
        public int Category = -1;
        public int Subcategory = -1;
        public EntityData Entity;
    }

    public static ShopWindow instance
    {
        // Null when there is no GUIManager; the Show methods and GetPriceSprite use this without a
        // null check, so they need one.
        get { return GUIManager.Instance != null ? GUIManager.Instance.GetWindow<ShopWindow>() : null; }
    }

    public static void Show()
    {
        instance.Open();
    }

    public static void Show(EntityCategory _category)
    {
        // Picks the first category whose Category list contains the type. On a match the window
        // opens at subcategory 0; otherwise it just opens.
        int index = Array.FindIndex(instance.Categories, t => Array.IndexOf(t.Category, _category) >= 0);
        if (instance.Open() && index >= 0)
            instance.SetCategory(index, 0);
    }

    public static void Show(EntityData _entity)
    {
        if (instance.Open())
            instance.changeCategory(_entity);
    }

    public static Sprite GetPriceSprite(SpritesEnum _sprite)
    {
        return instance.priceSprites[(int)_sprite];
    }

    public static List<int> FillItems(int[] _entities)
    {
        var result = new List<int>();
        foreach (int id in _entities)
        {
            if (EntityDatabase.instance[id] != null)
                result.Add(id);
        }
        // Unknown ids are dropped first, so the sort never reads a missing entry; the order is
        // ascending by minimum level.
        result.Sort((a, b) => EntityDatabase.instance[a].GetMinLevel().CompareTo(EntityDatabase.instance[b].GetMinLevel()));
        return result;
    }

    protected override void Awake()
    {
        base.Awake();
        closeButton.onClick.AddListener(() => Close(false));
    }

    public override void OnOpen()
    {
        for (int i = 0; i < Categories.Length; i++)
            tabs.getElement(i).GetComponent<TabItem>().Init(Categories[i].icon, i, false, i, t => SetCategory(t, 0));
        // Reopening restores the last category and subcategory.
        SetCategory(currentCategory, currentSubcategory);
    }

    void SetCategory(int _category, int _subcategory)
    {
        // Compared before clamping, so an out-of-range request that clamps to the current category
        // still counts as changed.
        bool categoryChanged = _category != currentCategory;
        currentCategory = Mathf.Clamp(_category, 0, Categories.Length - 1);
        ShopSubCategory[] subcategories = Categories[currentCategory].SubCategories;
        // Wraps in both directions: with 3 subcategories, -1 becomes (-1+3)%3 = 2 and 3 becomes 0,
        // which lets the arrows cycle. This holds for requests no lower than -Length.
        currentSubcategory = subcategories.Length == 0 ? 0 : (_subcategory + subcategories.Length) % subcategories.Length;

        for (int i = 0; i < Categories.Length; i++)
            tabs.getElement(i).GetComponent<TabItem>().Reset(i == currentCategory);

        var list = new List<object>();
        // The arrows are shown only when there are two or more subcategories.
        subcategory.ElementsActive(subcategories.Length > 1);
        if (subcategories.Length > 0)
        {
            ShopSubCategory sub = subcategories[currentSubcategory];
            // The arrow callbacks read the fields when clicked, so each step starts from the
            // subcategory that is current at that moment.
            subcategory.Init(sub.icon, () => SetCategory(currentCategory, currentSubcategory + 1), () => SetCategory(currentCategory, currentSubcategory - 1));
            foreach (int id in FillItems(sub.entetys))
                list.Add(new ShopItem.Info(EntityDatabase.instance[id]));
        }
        items.Set(list);

        // OnSubcategoryChanged fires on every call, and OnCategoryChanged only when the requested
        // index differed.
        if (categoryChanged && OnCategoryChanged != null)
            OnCategoryChanged();
        if (OnSubcategoryChanged != null)
            OnSubcategoryChanged();
    }

    public void changeCategory(EntityData _entity)
    {
        ShopItemPath path = GetItemPath(_entity);
        // An entity that no category lists or matches leaves the window on its current page.
        if (path.Category < 0)
            return;
        // Subcategory -1, a match by category type only, opens the first subcategory; the scroll
        // then runs on the refilled list.
        SetCategory(path.Category, Mathf.Max(path.Subcategory, 0));
        items.ScrollTo(t => ((ShopItem.InfoBase)t).Data == _entity);
    }

    public ShopItemPath GetItemPath(EntityData _entity)
    {
        var path = new ShopItemPath { Entity = _entity };
        for (int i = 0; i < Categories.Length; i++)
        {
            ShopSubCategory[] subcategories = Categories[i].SubCategories;
            for (int j = 0; j < subcategories.Length; j++)
            {
                // An explicit listing wins and ends the search at once. The type check below only
                // records the first matching category and keeps looking for a listing in later
                // ones.
                if (Array.IndexOf(subcategories[j].entetys, _entity.id) >= 0)
                {
                    path.Category = i;
                    path.Subcategory = j;
                    return path;
                }
            }
            if (path.Category < 0 && Array.IndexOf(Categories[i].Category, _entity.Category) >= 0)
                path.Category = i;
        }
        return path;
    }

    public bool IsCategorySelected(ShopItemPath _path)
    {
        return _path.Category == currentCategory;
    }

    public Transform GetCategoryObject(ShopItemPath _path)
    {
        return tabs.getElement(_path.Category, false);
    }

    public bool IsSubcatSelected(ShopItemPath _path)
    {
        // A path without a subcategory counts as selected as soon as its category is.
        return IsCategorySelected(_path) && (_path.Subcategory < 0 || _path.Subcategory == currentSubcategory);
    }

    public Component GetSubcategoryObject(ShopItemPath _path)
    {
        // Points to the arrow that moves toward the path's subcategory: previous when it is lower
        // than the current one, and next otherwise, including when they are equal.
        return _path.Subcategory < currentSubcategory ? subcategory.Prev : subcategory.Next;
    }

    public GUIItem GetItemObject(ShopItemPath _path)
    {
        IPooledScrollPanelItem item = items.Find(t => ((ShopItem.InfoBase)t).Data == _path.Entity);
        return item != null ? item.gameObject.GetComponent<GUIItem>() : null;
    }

    public void HideAllHint()
    {
        foreach (ShopHint hint in GetComponentsInChildren<ShopHint>())
            hint.Hide();
    }

    public int GetCountOfNew()
    {
        // Collects every listed id across all subcategories, duplicates included, for
        // Player.NewsInList to count.
        var ids = new List<int>();
        foreach (ShopCategory category in Categories)
        {
            foreach (ShopSubCategory sub in category.SubCategories)
                ids.AddRange(sub.entetys);
        }
        return Player.Current.NewsInList(ids);
    }

    public void ForceShowStorage()
    {
        UIStorage.IsLoadItems = true;
        GUIManager.Instance.GetWindow<UIStorage>().Open();
        UIStorage.Show();
    }
}
