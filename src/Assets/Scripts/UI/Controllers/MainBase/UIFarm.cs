/*
 * Shows a producer's recipes in a panel, sorted by level and cut off after the first recipe the
 * player's level does not reach. InitReciept filters the list through CheckLevelReciept. A list
 * that fits on one screen is laid out at once and the page button is hidden. A longer list is
 * split into pages by SetList, and each page is filled item by item by the InitRecieptPage
 * coroutine. NextPage cycles through the pages, and SetIndicatorsActive keeps the indicators and
 * arrow in step.
 */
using System;
using System.Collections;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine.UI;

public class UIFarm : UIProduceInterface
{


    [SerializeField]
    private Button nextPageButton;
    [SerializeField]
    private Transform nextArrowImage;
    [SerializeField]
    private GroupLayoutPool pagesIndicators;

    private int            currentPageNumber = 0;
    private int          itemOnPagesCount    = 4;
    private List<List<ItemCraftData>> recieptList  = new List<List<ItemCraftData>>();
    
    public static event Action OnAllItemsLoad;

    /// <summary>
    /// Starts at page 0 and cuts the list into pages of up to itemOnPagesCount, so 9 recipes at 4
    /// per page give pages of 4, 4 and 1.
    /// </summary>
    private void SetList(List<ItemCraftData> _reciept)
    {
        recieptList.Clear();
        currentPageNumber = 0;
        nextPageButton.transform.parent.gameObject.SetActive(true);
        int currentIndex = 0;
        List<ItemCraftData> part = new List<ItemCraftData>();

        foreach (ItemCraftData reciepe in _reciept)
        {
            if (currentIndex < itemOnPagesCount)
            {
                currentIndex++;
                part.Add(reciepe);
            }
            else
            {
                // A copy is stored because part is cleared and reused for the next page.
                recieptList.Add(new List<ItemCraftData>(part));
                part.Clear();
                part.Add(reciepe);
                currentIndex = 1;
            }
        }

        if (part.Count > 0)
        {
            recieptList.Add(new List<ItemCraftData>(part));
            part.Clear();
        }
        SetIndicatorsActive();
        ShowCurrentPageReciept();
    }

    private void SetIndicatorsActive()
    {
        pagesIndicators.Clear();
        // The arrow is mirrored horizontally on every page except the first.
        nextArrowImage.localScale = currentPageNumber==0? Vector3.one:new Vector3(-1,1,1);
        for (int i = 0; i < recieptList.Count; i++)
        {
            ImageToggle t = pagesIndicators.getElement(i).GetComponent<ImageToggle>();
            t.Active = i == currentPageNumber;
        }
    }

    private void ShowCurrentPageReciept()
    {
        getRecieptItems.Clear();
        SetAxis(recieptList[currentPageNumber].Count > 2);
        // Stops any earlier page animation so that quick page turns do not leave two coroutines
        // filling the same slots; the stop works by name, so it must match the string passed to
        // StartCoroutine.
        StopCoroutine("InitRecieptPage");
        StartCoroutine("InitRecieptPage", recieptList[currentPageNumber]);
    }

    /// <summary>
    /// Sorts _reciept in place by ascending Level, so the caller's list is reordered, then keeps
    /// each recipe up to and including the first one above the player's level; levels 1, 3, 5, 7
    /// with player level 4 give 1, 3, 5.
    /// </summary>
    private List<ItemCraftData> CheckLevelReciept(List<ItemCraftData> _reciept) {

        List<ItemCraftData> filtered = new List<ItemCraftData>(_reciept.Count);

        for (int i = 0; i < _reciept.Count; i++)
        {
            for (int j = _reciept.Count-1; j >i; j--)
            {
                if (_reciept[j].Level < _reciept[j-1].Level)
                {
                    ItemCraftData temp = _reciept[j];
                    _reciept[j] = _reciept[j-1];
                    _reciept[j-1] = temp;
                }
            }
        }
        
        
        
        foreach (ItemCraftData recipe in _reciept)
        {
            filtered.Add(recipe);
            if (recipe.Level>Player.Current.level)
            {
                return filtered;
                
            }
        }

        return filtered;
    }

    private void LoadAllItems()
    {
        OnAllItemsLoad.Execute();
        isLoading = false;
    }

    private void NextPage()
    {
        currentPageNumber++;
        // Going past the last page wraps back to page 0.
        if (recieptList.Count > currentPageNumber)
        {
            ShowCurrentPageReciept();
        }
        else
        {
            currentPageNumber = 0;
            ShowCurrentPageReciept();
        }
        SetIndicatorsActive();
    }
    
    protected override void HidePanelAndItems() {    
        
        nextPageButton.transform.parent.gameObject.SetActive(false);
        base.HidePanelAndItems();
    }

    IEnumerator InitRecieptPage(IList<ItemCraftData> reciept) {
 
        SetAxis(reciept.Count > 2);
        // Spreads AnimationTime over the page, so 1 second across 4 recipes waits 0.25 seconds
        // between items.
        WaitForSeconds time = new WaitForSeconds(AnimationTime / reciept.Count);
        var i = -1;
        
        foreach (ItemCraftData reciepe in reciept) {
            // The pre-increment makes the first slot index 0.
            SowItemPrefab item = RecieptItems.getElement(++i, true,true).GetComponent<SowItemPrefab>();
            item.ActiveBG(true);
            
           
            bool active = reciepe.Level <= Player.Current.level;
            

            if (reciepe.Components.Count > 0 && reciept.Count == 1) {
                item.transform.localRotation = new Quaternion(0, 0, 0, 0);
                item.Init(reciepe, target.EntityData.Category, active);
            }
            else {
                item.transform.localRotation = new Quaternion(0, 0, 0, 0);
                item.Init(reciepe, target.EntityData.Category, active);
            }

            // Once a locked recipe is shown, no more items are added; after CheckLevelReciept it
            // can only be the last one.
            if (!active)
                yield break;
            yield return time;
        }

        yield return null;
    }

    protected override void InitReciept(List<ItemCraftData> _reciept)
    {
            getRecieptItems.Clear();
            _reciept = CheckLevelReciept(_reciept);
            

            // Skips paging when the list fits one page, or when it is one over and the extra is
            // the locked last recipe; at 4 per page, five recipes with a locked fifth all appear
            // on one screen.
            if (_reciept.Count <= itemOnPagesCount || (_reciept.Count==itemOnPagesCount+1 && _reciept.Last().Level>Player.Current.level)) {

                SetAxis(_reciept.Count > 2);
                int i = 0;
                foreach (ItemCraftData reciepe in _reciept) {

                    bool active = reciepe.Level <= Player.Current.level;
                    SowItemPrefab item = getRecieptItems.getElement(i,true,true).GetComponent<SowItemPrefab>();
                    
                    item.transform.localRotation = new Quaternion(0, 0, 0, 0);
                    item.Init(reciepe, target.EntityData.Category, active);
                    ++i;
                }

                // Only one page exists here, so the page button is hidden.
                nextPageButton.transform.parent.gameObject.SetActive(false);
                LoadAllItems();
            }
            else
            {
                SetList(_reciept);
            }
            
            EntityCategory category = target.EntityData.Category;

            // Factories also raise OnProducerDragStart with the current target.
            if (category == EntityCategory.Factory) UIEventManager.OnProducerDragStart.Execute(target);
    }

    public override void OnOpen() {
        

        // OnClose removes all listeners, so reopening the panel does not stack NextPage handlers.
        nextPageButton.onClick.AddListener(NextPage);
        
        
        base.OnOpen();
    }

    public override void OnClose() {
        nextPageButton.onClick.RemoveAllListeners();
        HidePanelAndItems();
        base.OnClose();

    }


}
