/*
 * Provides a base window that lists needed items, plus two variants built on it. UINeedItem draws
 * each item as a ClickableItemPrefab row and wires the close and OK buttons each time it opens. On
 * close it removes all listeners, so handlers added for one display do not pile up.
 * UINeedQuestItem builds its list from a quest's tasks. UINeedResourcesInterface shows the items
 * with a gem price and reports a decline whenever it closes without being accepted. It can also
 * ask a friend for help by spending one letter item, or by buying one first.
 */
using System;
#pragma warning disable CS1591

using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UINeedItem : WindowBase
{
    [SerializeField]
    protected Button closeButton;

    [SerializeField]
    protected Button okButton;

    [SerializeField]
    protected GUIList itemsList;

    /// <summary>
    /// These three fields are context passed along with payments and item removals for statistics.
    /// Subclasses set them before drawing rows.
    /// </summary>
    protected StatisticTag myTag;
    protected GameObject myObj;
    protected QuestInfo myQuest;

    protected IFriendHelpTarget _helpTarget;
    public GrayedButton helpButton;
    public bool hideHelpButton = true;

    /// <summary>
    /// Clears the list, then fills slots in order with each item's id and its count as text. The
    /// help target is stored after drawing.
    /// </summary>
    public virtual void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj, IFriendHelpTarget helpTarget = null)
    {
        int k = 0;
        itemsList.Clear();

        foreach (Item item in items)
        {
            (itemsList.getElement(k++) as ClickableItemPrefab).Init(item.id, item.Count.ToString());
        }
        _helpTarget = helpTarget;
    }

    public virtual void OkButtonClick()
    {
    }

    public virtual void HelpButtonClick()
    {
    }

    /// <summary>
    /// Listeners are added on every open and removed in OnClose. Each open therefore gets one close
    /// handler and one OK handler from this method.
    /// </summary>
    public override void OnOpen()
    {
        closeButton.onClick.AddListener(() =>
        {
            Close();
        });
        okButton.onClick.AddListener(OkButtonClick);
    }

    /// <summary>
    /// Removes every listener, including those added by Show or by a subclass Set, so the next open
    /// starts with only what OnOpen adds.
    /// </summary>
    public override void OnClose()
    {
        closeButton.onClick.RemoveAllListeners();
        okButton.onClick.RemoveAllListeners();

        if (helpButton != null)
            helpButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Opens before SetItems so the OnOpen listeners are in place. The extra OK listener added here
    /// is cleared again when the window closes.
    /// </summary>
    public static void Show(IList<Item> items, string titleText, StatisticTag pTag, GameObject pObj, IFriendHelpTarget helpTarget = null)
    {
        UINeedItem wnd = GUIManager.Instance.GetWindow<UINeedItem>();
        wnd.Open();
        wnd.SetItems(items, pTag, pObj, helpTarget);

        wnd.okButton.onClick.AddListener(() =>
        {
            wnd.Close();
        });
    }
}

/// <summary>
/// Builds its needed list from quest tasks rather than from an item list passed in.
/// </summary>
public class UINeedQuestItem : UINeedBuyItem
{
    protected List<Item> items;

    protected virtual void SetItems(OtherQuestInfo questInfo)
    {
        if (!IsOpened)
            Open();

        int k = 0;
        itemsList.Clear();

        OtherQuestTask[] tasks = questInfo.tasks;

        items = new List<Item>();

        foreach (OtherQuestTask task in tasks)
        {
            (itemsList.getElement(k++) as LoadItemPrefab).Init(task, () => { SetItems(questInfo); });
            // A task that is not in the active state becomes a zero-count item with the same id.
            // That item always passes CheckButtonActive, so only active tasks can make the OK look
            // inactive.
            items.Add(task.State != OtherQuestState.active ? new Item(task.Item.id, 0) : task.Item);
        }

        CheckButtonActive(items);
    }
}

public class UINeedResourcesInterface : UINeedItem
{
    [SerializeField] private Text priceText;

    [SerializeField] private GameObject requestSentPanel;

    /// <summary>
    /// _isAccepted tells a close after OK apart from any other close. Only a close without
    /// acceptance fires the stored decline callback.
    /// </summary>
    private bool _isAccepted;
    private Payment.EventHandler _onPayDeclined;

    /// <summary>
    /// Subscribes to OnThisClosed, so the decline is reported whichever way the window closes,
    /// whether through the close button or through Close called from code.
    /// </summary>
    protected override void Awake()
    {
        closeButton.onClick.AddListener(() => Close());

        OnThisClosed += OnThisClosedMethod;
    }

    private void OnThisClosedMethod()
    {
        if (!_isAccepted && _onPayDeclined != null)
            _onPayDeclined();
    }

    public void Set(
        List<Item> items, int gems,
        Payment.EventHandler onPayAccepted, Payment.EventHandler onPayDeclined,
        StatisticTag pTag, GameObject pObj,
        IFriendHelpTarget helpTarget = null, QuestInfo pQuest = null, RequestState requestState = RequestState.None)
    {
        // Opens before the null check, and the decline callback is stored before that check. A
        // null list therefore opens the window, closes it at once and reports a decline.
        Open();

        myObj = pObj;
        myTag = pTag;
        myQuest = pQuest;
        _isAccepted = false;
        _onPayDeclined = onPayDeclined;

        if (items == null)
        {
            Close();
            return;
        }

        // Sets accepted before running the callback and closing, so the closed handler does not
        // also report a decline.
        okButton.onClick.AddListener(() =>
        {
            _isAccepted = true;
            if (onPayAccepted != null) onPayAccepted();
            Close();

        });

        SetItems(items, myTag, myObj);

        priceText.text = gems.ToString();

        _helpTarget = helpTarget;

        if (helpButton != null)
        {
            // Help is hidden in three cases: there is no target, letters are themselves among the
            // needed items, or a request has already been sent.
            if (helpTarget == null || items.Find(x => x.id == Player.Current.Items.Letters.id) != null || requestState == RequestState.Request)
            {
                helpButton.gameObject.SetActive(false);
            }
            else
            {
                helpButton.gameObject.SetActive(true);
                helpButton.interactable = true;
                helpButton.onClick.AddListener(HelpButtonClick);

                // Sends the quest's serialized tasks with the help request. Without a quest, null
                // is sent.
                _reqItems = pQuest != null ? pQuest.SerializedTasks : null;
            }
        }

        // The request-sent panel shows only when Player.Active.IsCurrent() holds and the state is
        // Request.
        requestSentPanel.SetActive(Player.Active.IsCurrent() && requestState == RequestState.Request);
    }

    private JsonArray _reqItems;

    public override void HelpButtonClick()
    {
        base.HelpButtonClick();

        AskHelp();
        Close();
    }

    /// <summary>
    /// Tries to remove one letter. If that fails, buying one is scheduled. If it succeeds, the
    /// request goes through UsersMediator when a player record exists; otherwise it is queued
    /// offline under the target's ID.
    /// </summary>
    private void AskHelp()
    {
        Item letter = new Item(Player.Current.Items.Letters.id, 1);

        if (!Player.Current.Items.RemoveItem(letter, myObj, StatisticTag.ReqHelpLetters))
        {
            // Started on GUIManager rather than this window, which HelpButtonClick closes right
            // after this call.
            GUIManager.Instance.StartCoroutine(BuyLetters());
        }
        else
        {
            if (UsersMediator.PlayerCreated)
            {
                UsersMediator.SetGiftRequest(_helpTarget.GetID(), _reqItems);
            }
            else
            {
                FireBaseSettings.Instance.AddOfflineRequest(_helpTarget.GetID());
            }
        }
    }

    /// <summary>
    /// Waits until the end of the frame before paying. A successful purchase sends the request and
    /// refreshes the target's state. A declined payment has no handler, so nothing follows it.
    /// </summary>
    IEnumerator BuyLetters()
    {
        yield return new WaitForEndOfFrame();

        Item letter = new Item(Player.Current.Items.Letters.id, 1);
        Payment.Pay(new List<Item> { letter }, StatisticTag.ReqHelpLetters, delegate
        {
            UsersMediator.SetGiftRequest(_helpTarget.GetID(), _reqItems);
            _helpTarget.UpdateState();
        }, null, myObj, _helpTarget, myQuest);
    }
}
#pragma warning restore CS1591
