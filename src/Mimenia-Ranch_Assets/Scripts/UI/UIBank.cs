/*
 * Shop window showing purchasable bundles grouped into pages. showPage opens the window, stores
 * the statistic tag and sets up one tab button per page; the page whose item id matches becomes
 * current, sets the title and loads its bundles. Loading creates one list item per bundle, waits a
 * frame, then initialises the items one by one with staggered delays. Buy passes a bundle's tag to
 * the IAP wrapper.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.IAP;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIBank : WindowBase
{
    [Serializable]
    public class Link
    {
        public string Tag;
        public GameObject Prefab;
    }

    [SerializeField]
    BankPage[] pages;
    [SerializeField]
    GUIList items;
    [SerializeField]
    Text titleText;
    [SerializeField]
    GameObject[] badges;

    /// <summary>
    /// Static and read by the loading coroutine for the page icon and prefabs, so it must be set
    /// before LoadItems runs, as showPage does.
    /// </summary>
    static BankPage curPage = null;
    public static UIBank instance = null;
    public static StatisticTag statisticTag;


    private void LoadItems(string page)
    {
        var _bundles = BankBundles.list.FindAll(vg => vg.page.Equals(page));
        // Stopping running coroutines first keeps an earlier page's load from writing into the
        // freshly cleared list.
        StopAllCoroutines();
        StartCoroutine(LoadItemCoroutine(_bundles));
    }

    IEnumerator LoadItemCoroutine(List<VirtualGood> _bundles)
    {
        int i = 0;
        items.Clear();
        while (i < _bundles.Count)
        {
            var bi = items.GetItem(i, true) as BankItem;
            bi.index = i++;
        }

        yield return null;

        i = 0;
        float prevDelay = 0f;
        while (i < _bundles.Count)
        {
            var bundle = _bundles[i];
            var bi = items.GetItem(i, true) as BankItem;
            // The bundle's showBanner value, cast to byte, indexes badges, so every value in use
            // needs an entry in that array.
            bi.Init(
                i,
                bundle,
                curPage.icon,
                curPage.GetPrefab(bundle._tag),
                badges[(byte)bundle.showBanner],
                bundle.price,
                bundle.amount);

            var delay = GUIItemAnimDelay.GetDelayForIndex(i);
            // Waits only the difference from the previous delay, so each item appears at its
            // absolute delay, e.g. delays 0.1 and 0.25 give waits of 0.1 and then 0.15.
            yield return new WaitForSeconds(delay - prevDelay);
            prevDelay = delay;
            i++;
        }
    }

    public static GameObject GetPrefab(VirtualGood _bundle)
    {
        var _win = GUIManager.Instance.GetWindow<UIBank>();
        // Returns the prefab from the first page whose item id equals the bundle id, or null if no
        // page matches.
        foreach (var p in _win.pages)
            if (p.itemId == _bundle.id)
                return p.GetPrefab(_bundle._tag);
        return null;
    }

    protected override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public static void ShowPage(int _itemId, StatisticTag _statisticTag)
    {
        var _win = GUIManager.Instance.GetWindow<UIBank>();
        _win.showPage(_itemId, _statisticTag);
    }

    public void showPage(int _itemId, StatisticTag _statisticTag)
    {
        Open();
        statisticTag = _statisticTag;

        for (int i = pages.Length - 1; i >= 0; --i)
        {
            var p = pages[i];
            // Each tab calls the one-argument showPage, so switching tabs records GUIBank rather
            // than the tag first passed in.
            p.button.Init(
                p.icon,
                p.pageName,
                p.itemId == _itemId,
                p.itemId,
                showPage);

            if (p.itemId == _itemId)
            {
                curPage = p;
                LoadItems(p.pageName);
                titleText.text = Language.Get(p.titleLocaleKey);
            }
        }
    }

    public void showPage(int pItemID)
    {
        showPage(pItemID, StatisticTag.GUIBank);
    }

    public static void Buy(VirtualGood bundle)
    {
        if (bundle == null)
        {
            Debug.LogError("Bundle do not exists");
            return;
        }
        IAPWrapper.Purchase(bundle.tag);
    }
}
