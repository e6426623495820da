/*
 * Delivery window that lists an EntityDelivery's car quests. Open refuses anything that is not a
 * delivery building, and refuses a locked one, showing the required level or a wait message
 * instead. OnOpen fills one list item per quest, preselects the first ready, non-deleted quest
 * (otherwise the first item) and subscribes Refresh to the delivery's OnReturn event. Refresh puts
 * the send button into one of three states: send while the vehicle is available, paid speed-up
 * while a return time is set, or idle waiting. Sending pays for the quest's needed items; on
 * success the quest becomes active and its slot gets a newly generated quest. OnClose undoes every
 * listener and the OnReturn subscription that OnOpen adds each time, so the two must stay paired.
 */
using Mimenia.SDK;

using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.GUI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICarQuests : WindowWithMob
{
    #region Fields


    [SerializeField]
    GUIList carQuestItems;

    [SerializeField]
    private Button closeButton;
    [SerializeField]
    public Button SendButton;
    [SerializeField]
    private Button deleteButton;

    [SerializeField]
    private Image helicopterIcon;
    [SerializeField]
    private Image clockIcon;

    [SerializeField]
    private GameObject speedPrice;
    [SerializeField]
    private Text speedUpPriceText;
    [SerializeField]
    private Text timeText;

    public Text CoinsText;
    public Text ExpText;
    public Text QuestText;

    [SerializeField]
    private GUIList QuestItems;

    public GameObject QuestInfo;

    public DeliveryTimer deliveryTimer;

    [SerializeField]
    private Text dialogText;

    /// <summary>
    /// Localization keys for the dialog line: disabledTag for a deleted quest, comingSoon while the
    /// vehicle is away with no return time, and speedUpTag while a return time is set.
    /// </summary>
    private const string disabledTag = "quest_disabled";
    private const string comingSoon = "helicopter_come_back";
    private const string speedUpTag = "helicopter_speedup";

    public Action<CarQuestInfo> OnQuestFinished;

    /// <summary>
    /// One key is picked at random on each use, and its localized text takes the selected quest's
    /// localized name as the {0} argument.
    /// </summary>
    private string[] dialogTags = new string[] { "delivery_dialog1", "delivery_dialog2" };

    private Coroutine updateTimeRoutine;

    #endregion fields

    #region Properties

    public CarQuestItem SelectedQuest
    {
        get;
        private set;
    }

    /// <summary>
    /// Assigned in Awake, so it refers to whichever instance woke last.
    /// </summary>
    public static UICarQuests Instance { get; set; }
    #endregion

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public EntityDelivery Delivery { get; set; }

    public override bool Open(EntityBase _entity = null)
    {
        var del = _entity as EntityDelivery;
        // Returning false keeps the window closed.
        if (del == null)
            return false;
        Delivery = del;
        if (!Delivery.IsUnlocked)
        {
            // Below the required level the floating text shows that level; at or above it the
            // building is still locked, so a generic wait message is shown.
            if (Delivery.Player.level < Delivery.Level)
            {
                SoaringText.instance.Init(Delivery.Level);
            }
            else
            {
                SoaringText.instance.Init("wait".Localize());
            }
            return false;
        }
        return base.Open(_entity);
    }

    public override void OnOpen()
    {
        CarQuestItem firstReady = null;
        for (int i = 0; i < Delivery.CarQuests.Count; i++)
        {
            // Each item is refreshed with its quest and a 1-based position, e.g. the quest at
            // index 2 is shown as number 3.
            var _item = carQuestItems.getElement(i, true) as CarQuestItem;
            _item.Refresh(Delivery.CarQuests[i], i + 1);
            if (firstReady == null && !_item.IsDeleted() && _item.QuestInfo != null && _item.QuestInfo.IsReady())
                firstReady = _item;
            // These click listeners are removed in OnClose; without that, each reopen would add
            // another one.
            _item.GetComponent<Button>().onClick.AddListener(_item.OnClick);
        }
        ShowMob();

        // Selection happens before Refresh because Refresh's available branch reads
        // SelectedQuest.QuestInfo.Name.
        if (firstReady != null)
            Select(firstReady);
        else
            Select(carQuestItems.getElement(0, true) as CarQuestItem);

        closeButton.onClick.AddListener(() =>
        {
            Close();
        });
        deleteButton.onClick.AddListener(() => { DeleteQuest(SelectedQuest); });
        Delivery.OnReturn += Refresh;
        Refresh();
    }

    void Refresh()
    {
        // Clearing first leaves exactly one handler that matches the current state after each
        // call.
        SendButton.onClick.RemoveAllListeners();
        if (Delivery.Vehicle.available)
        {
            SendButton.onClick.AddListener(OkButtonClick);
            helicopterIcon.enabled = true;
            clockIcon.enabled = false;
            speedPrice.SetActive(false);
            dialogText.text = string.Format(dialogTags.GetRandom().Localize(), SelectedQuest.QuestInfo.Name.Localize());
        }
        else if (Delivery.NextArriveTime > 0)
        {
            // The vehicle is away with a return time set, so the button becomes a paid speed-up
            // and a countdown starts; the routine is kept in updateTimeRoutine so OnClose can stop
            // it.
            SendButton.onClick.AddListener(SpeedUp);
            helicopterIcon.enabled = false;
            clockIcon.enabled = false;
            speedPrice.SetActive(true);
            dialogText.text = string.Format(speedUpTag.Localize());
            this.StartCoroutine(UpdateTime(), ref updateTimeRoutine);
        }
        else
        {
            // Third state: the vehicle is away with no return time, so the button does nothing.
            SendButton.onClick.RemoveAllListeners();
            helicopterIcon.enabled = false;
            speedPrice.SetActive(false);
            clockIcon.enabled = true;
            dialogText.text = string.Format(comingSoon.Localize());
        }
    }

    void SpeedUp()
    {
        // Charges only while arrival is still in the future. The gem price is derived from the
        // arrival time, and the callback passed to Payment.Pay speeds the delivery up and then
        // returns it. The window closes right after the payment call.
        if (Delivery.NextArriveTime > Clocks.time)
        {
            var price = GamePricing.SpeedUpPrice(Delivery.NextArriveTime);
            Payment.Pay(new Mimenia.SDK.Items.Item(Player.Current.Items.Gems.id, price), StatisticTag.GUISpeedUp, () =>
            {
                Delivery.SpeedUp(() => Delivery.Return());
            }, null, Delivery.ViewGameObject);
            Close();
        }
    }

    IEnumerator UpdateTime()
    {
        do
        {
            // If the stored arrival time has passed while the vehicle is still away, a new one is
            // set one trip duration from now, e.g. arrival 1000 at time 1030 becomes 1030 +
            // TimeInWay(), so the countdown is never negative.
            if (Delivery.NextArriveTime <= Clocks.time)
                Delivery.NextArriveTime = Clocks.time + Delivery.Vehicle.TimeInWay();

            // Shows the remaining seconds, e.g. arrival 1090 at time 1030 shows "60 c.". The
            // speed-up price is recomputed from the same arrival time every second.
            timeText.text = (Delivery.NextArriveTime - Clocks.time).ToString() + " c.";
            speedUpPriceText.text = "x" + GamePricing.SpeedUpPrice(Delivery.NextArriveTime);
            yield return new WaitForSeconds(1f);
        } while (!Delivery.Vehicle.available);
        // Reached once the vehicle is available, and Refresh then switches the button to sending.
        Refresh();
        yield return null;
    }

    public override void OnClose()
    {
        base.OnClose();
        this.StopCoroutine(ref updateTimeRoutine);
        closeButton.onClick.RemoveAllListeners();
        deleteButton.onClick.RemoveAllListeners();
        SendButton.onClick.RemoveAllListeners();
        Delivery.OnReturn -= Refresh;
        for (int i = 0; i < Delivery.CarQuests.Count; i++)
        {
            var _item = carQuestItems.getElement(i, true) as CarQuestItem;
            _item.GetComponent<Button>().onClick.RemoveAllListeners();
        }
        Delivery.CheckQuestReady();

        // Clearing the selection stops the next OnOpen's Select from returning early on the same
        // item.
        if (SelectedQuest != null)
        {
            ChangeView(SelectedQuest, false);
            SelectedQuest = null;
        }
    }

    public void Select(CarQuestItem selectedItem)
    {
        // Reselecting the current item does nothing. Otherwise the previous item is unhighlighted
        // before the new one is highlighted.
        if (SelectedQuest == selectedItem)
            return;
        if (SelectedQuest != null)
            ChangeView(SelectedQuest, false);

        SelectedQuest = selectedItem;
        if (SelectedQuest == null)
            return;
        ChangeView(selectedItem, true);
        if (Delivery.ActiveCarQuest != null)
        {
            if (Delivery.NextArriveTime > 0)
            {
                dialogText.text = string.Format(speedUpTag.Localize());
            }
            else
            {
                dialogText.text = string.Format(comingSoon.Localize());
            }
        }
        else if (SelectedQuest != null)
        {
            dialogText.text = string.Format(dialogTags.GetRandom().Localize(), SelectedQuest.QuestInfo.Name.Localize());
        }
        // A quest listed in DeletedCarQuestsManager shows the delivery timer panel for itself; any
        // other quest hides the timer.
        if (SelectedQuest != null && Delivery.DeletedCarQuestsManager.ContainsKey(SelectedQuest.QuestInfo))
        {
            deliveryTimer.ShowPanel(SelectedQuest.QuestInfo);
        }
        else
        {
            deliveryTimer.gameObject.SetActive(false);
        }

        QuestText.text = selectedItem.QuestName.text;
        // A deleted quest shows the disabled message and no task list, and Refresh is skipped;
        // OkButtonClick refuses deleted quests on its own.
        if (SelectedQuest == null || SelectedQuest.IsDeleted())
        {
            dialogText.text = disabledTag.Localize();
            QuestItems.Clear();
            QuestInfo.SetActive(false);
            return;
        }
        Refresh();

        QuestInfo.SetActive(true);
        // The quest currently out for delivery cannot be deleted, which matches the guard in
        // DeleteQuest.
        if (SelectedQuest.QuestInfo == Delivery.ActiveCarQuest)
        {
            deleteButton.enabled = false;
        }
        else
        {
            deleteButton.enabled = true;
        }
        CoinsText.text = SelectedQuest.QuestInfo.GetCoinReward().ToString();
        ExpText.text = SelectedQuest.QuestInfo.GetExpReward().ToString();
        SetItems();
    }

    void ChangeView(CarQuestItem carQuestItem, bool selected)
    {
        carQuestItem.OnSelect(selected);
    }

    #region Infistructure
    /// <summary>
    /// Rebuilds the task list with one element per task of the selected quest, in task order, each
    /// initialised with that task's item.
    /// </summary>
    protected virtual void SetItems()
    {
        var i = 0;
        QuestItems.Clear();
        var tasks = SelectedQuest.QuestInfo.tasks;
        foreach (var t in tasks)
        {
            (QuestItems.getElement(i++, true) as DeliveryItemPrefab).Init(t.Item);
        }
    }

    /// <summary>
    /// Refuses the active quest and quests already deleted. Because the delete button always passes
    /// SelectedQuest, the closing Select returns at once, so the clearing lines before it are what
    /// hide the task panel.
    /// </summary>
    void DeleteQuest(CarQuestItem deletedQuest)
    {
        if (Delivery.ActiveCarQuest == deletedQuest.QuestInfo)
        {
            return;
        }
        if (deletedQuest.IsDeleted())
        {
            return;
        }
        deletedQuest.Delete();
        deliveryTimer.ShowPanel(deletedQuest.QuestInfo);

        QuestItems.Clear();
        QuestInfo.SetActive(false);

        Select(deletedQuest);
    }

    void OkButtonClick()
    {
        if (QuestInfo == null || SelectedQuest.IsDeleted())
        {
            return;
        }
        // A pending car reward is collected before paying for the next quest.
        if (Delivery.CanTakeReward)
        {
            Delivery.TakeCarReward();
        }
        // The quest is held in a local, so the payment callback starts the quest that was selected
        // at click time.
        var quest = SelectedQuest.QuestInfo;
        Payment.Pay(SelectedQuest.QuestInfo.NeededItemQuest(), StatisticTag.GUIDelivery,
        delegate
        {
            StartQuest(quest);
        }, null, Delivery.ViewGameObject);
    }

    void StartQuest(CarQuestInfo _qust)
    {
        // The active quest's slot in CarQuests is replaced with a newly generated quest, found by
        // comparing against the ActiveCarQuest set just above.
        Delivery.ActiveCarQuest = _qust;
        for (int i = 0; i < Delivery.CarQuests.Count; i++)
        {
            if (Delivery.CarQuests[i] == Delivery.ActiveCarQuest)
            {
                Delivery.CarQuests[i] = Delivery.GenerateCarQuestInfo(true);
            }
        }
        Delivery.StartQuest();
        // The payment callback may run after the window has closed; Refresh and Close are applied
        // only while it is open.
        if (IsOpened)
        {
            Refresh();
            Close();
        }
    }

    #endregion
}
