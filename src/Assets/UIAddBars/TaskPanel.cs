/*
 * Shows a building's job queue. The running job appears with its icon, count, countdown and
 * speed-up price, the waiting jobs fill slots, and a buy-slot entry is added when another slot has
 * a price. Init redraws everything from the queue data and keeps that data so Refresh, the
 * speed-up payment and slot purchase can redraw later. While a job runs, a coroutine updates the
 * timer and price each second, and pricing changes trigger an immediate update while the panel is
 * enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Entities = Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Plugins;

public class TaskPanel : MonoBehaviour
{
    public Button SpeedUpButton;
    public Text titleText;
    public Image CurrentJobImage;
    public Text CurrentJobCountText;
    public Text TimerText;
    public Text EmptyText;
    public Text boostPrice;
    public GUIList SlotItemsList;
    public Image SpeedupPriceIcon;

    Entities.ComponentJobQueueData _jobData;

    /// <summary>
    /// Last speed-up price shown; -1 makes the first SetTimer call write the price label, and Open
    /// resets it for the same reason.
    /// </summary>
    int lastPrice = -1;

    public void Refresh()
    {
        if(_jobData != null)
        {
            Init(_jobData);
        }
    }

    public void Init(Entities.ComponentJobQueueData jobData)
    {
        SlotItemsList.Clear();

        _jobData = jobData;

        // Excludes the running job, so the list holds only waiting slots; e.g. 4 queue slots give
        // list elements 0 to 2.
        int slotCount = jobData.GetQueueSlots() - 1;

        ///Init current job if have any
        Entities.EntityJob currentJob = jobData.GetCurrentJob();

        if(currentJob != null)
        {
            SpeedUpButton.gameObject.SetActive(true);
            CurrentJobImage.enabled = true;
            EmptyText.enabled = false;

            CurrentJobImage.sprite = ItemDatabase.instance[currentJob.ID].icon;

            int count = currentJob.Count;

            if (count > 1)
            {
                CurrentJobCountText.enabled = true;
                CurrentJobCountText.text = "x" + count;
            }
            else
                CurrentJobCountText.enabled = false;

            // Copies the jobs so the running job, first in the queue, can be dropped without
            // changing the data; the rest fill slots from 0.
            Queue<Entities.EntityJob> jobs = new Queue<Entities.EntityJob>(jobData.GetJobs());
            jobs.Dequeue();

            int slot = 0;

            foreach (Entities.EntityJob job in jobs)
            {
                TaskItem jobSlot = (TaskItem)SlotItemsList.getElement(slot);
                jobSlot.Init(job.AsItem.icon);
                slot++;
            }
            // Remaining slots up to slotCount are cleared so icons from an earlier Init do not
            // linger.
            if (slot < slotCount)
                for (; slot < slotCount; slot++)
                {
                    TaskItem jobSlot = (TaskItem)SlotItemsList.getElement(slot);
                    jobSlot.Init(null);
                }

            // Unity can only start a coroutine on an object active in the hierarchy, hence the
            // check.
            if (gameObject.activeInHierarchy && _jobData != null)
                StartCoroutine(UpdateTimer());
            else
                StopCoroutine(UpdateTimer());
        }
        else
        {
            SpeedUpButton.gameObject.SetActive(false);
            CurrentJobImage.enabled = false;
            EmptyText.enabled = true;
            CurrentJobCountText.enabled = false;
            TimerText.enabled = false;

            for (int slot = 0; slot < slotCount; slot++)
            {
                TaskItem jobSlot = (TaskItem)SlotItemsList.getElement(slot);
                jobSlot.Init(null);
            }
        }

        titleText.text = jobData.Entity.EntityData.name.Localize();

        // slotCount + 2 equals queue slots + 1, the next slot; a positive price means it can be
        // bought.
        bool slotUp = _jobData.SlotPrice(slotCount+2) > 0;

        if(slotUp)
            InitSlotUp();

    }

    void SpeedUp()
    {
        // Charges the speed-up price in gems; the callback finishes the current job and redraws
        // the panel.
        Payment.Pay(new Item(Player.Current.Items.Gems.id, GamePricing.SpeedUpPrice(_jobData)), StatisticTag.SPEEDUP, () =>
        {
            _jobData.DoCurrentJob();
            Refresh();
        },null, _jobData.Entity.ViewGameObject);
    }

    void BuySlot()
    {
        // If the purchase does not go through, the bank page for gems opens instead.
        if (_jobData.SlotPurchase())
            Refresh();
        else
            UIBank.ShowPage(Player.Current.Items.Gems.id, StatisticTag.SLOTBUY);
    }

    /// <summary>
    /// The buyable slot is queue slots + 1 and its list element is two lower, right after the last
    /// waiting slot; e.g. 4 queue slots give slot 5, element 3.
    /// </summary>
    void InitSlotUp()
    {
        int slot = _jobData.GetQueueSlots()+1;
        int price = _jobData.SlotPrice(slot);

        TaskItem jobSlot = (TaskItem)SlotItemsList.getElement(slot - 2);

        jobSlot.Init(BuySlot, price);
    }

    /// <summary>
    /// Expects a current job. The price label changes only when the price does; zero or less hides
    /// the gem icon and shows the localized free text.
    /// </summary>
    void SetTimer()
    {
        float timer = _jobData.GetCurrentJob().Timer;

        if (timer > 0)
        {
            TimerText.text = Clocks.SecToTime(timer);
        }
        else
            TimerText.enabled = false;

        int price = GamePricing.SpeedUpPrice(_jobData);

        if(price != lastPrice)
        {
            if(price > 0)
            {
                SpeedupPriceIcon.gameObject.SetActive(true);
                boostPrice.text = price.ToString();
            }
            else
            {
                SpeedupPriceIcon.gameObject.SetActive(false);
                boostPrice.text = Language.Get("free");
            }
        }
        lastPrice = price;
    }

    /// <summary>
    /// Updates once per second until the queue has no current job, then hides the timer.
    /// </summary>
    IEnumerator UpdateTimer()
    {
        WaitForSeconds sec = new WaitForSeconds(1);

        SetTimer();

        TimerText.enabled = true;

        while (_jobData.GetCurrentJob() != null)
        {
            SetTimer();

            yield return sec;
        }

        TimerText.enabled = false;

    }

    void OnEnable()
    {
        // Subscribed only while enabled, so a disabled panel gets no pricing-change calls.
        GamePricing.PriceCalculationModified += RefreshTimer;
    }
    void OnDisable()
    {
        GamePricing.PriceCalculationModified -= RefreshTimer;
    }

    void RefreshTimer()
    {
        // Guards SetTimer, which reads the current job.
        if(_jobData != null && _jobData.GotJob())
        {
            SetTimer();
        }
    }

    /// <summary>
    /// Each Open adds the speed-up listener and Close removes all of them, so Open and Close must
    /// alternate or SpeedUp runs more than once per click.
    /// </summary>
    public void Open()
    {
        lastPrice = -1;
        SpeedUpButton.onClick.AddListener(SpeedUp);
        gameObject.SetActive(true);
    }

    public void Close()
    {
        SpeedUpButton.onClick.RemoveAllListeners();
        gameObject.SetActive(false);
    }
}
