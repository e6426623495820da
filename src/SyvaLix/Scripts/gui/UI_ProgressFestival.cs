/*
 * Shows the festival timer for an entity's job queue. Init fills in the bonus percentage, added
 * time and speed-up price, subscribes to the queue's update and finish events, and draws the
 * current timer at once. OnClose unsubscribes from both events. Speeding up spends gems, finishes
 * the current job and queues a new one lasting the added time plus whatever was left. If the gems
 * cannot be removed, it opens the bank's gem page instead.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIProgressFestival : WindowBase
{
    /// <summary>
    /// Assigned in Awake, so this refers to the most recent instance to wake.
    /// </summary>
    public static UIProgressFestival Instance;
    [SerializeField] private Button speedUpButton, closeButton;
    [SerializeField] private Text speedUpPriceText;
    [SerializeField] private Text bonusText;
    [SerializeField] private Text addedTimeText;

    [SerializeField]
    private Text timeText;

    /// <summary>
    /// Kept so that OnClose unsubscribes from the same queue that Init subscribed to.
    /// </summary>
    private ComponentJobQueueData jobData;

    public void Init(EntityBase entityBase)
    {
        Init(entityBase.GetData<ComponentJobQueueData>());
    }

    public void Init(ComponentJobQueueData _jobData)
    {
        // Null data is logged and the method returns before subscribing, so jobData keeps its
        // earlier value.
        if (_jobData == null)
        {
            Debug.Log("Trying to init UIProgressInterface with null data");
            return;
        }

        // For example, a multiplier of 2 displays as "+ 100%".
        bonusText.text = "+ " + (CBQuestManager.currentFestivalMultiplier - 1) * 100 + "%";
        addedTimeText.text = "+ " + Clocks.SecToTime(Player.Current.Quests.addedFestivalTime);
        speedUpPriceText.text = Player.Current.Quests.FestivalSpeedUp.ToString();
        jobData = _jobData;
        
        jobData.OnProduceFinish += JobFinish;
        jobData.OnProduceUpdate += OnUpdate;
        // Called directly so the timer text is filled before the first update event arrives.
        OnUpdate(jobData, jobData.GetCurrentJob());
    }

    public void SetProgress(int _seconds)
    {
        timeText.text = Clocks.SecToTime(_seconds);
    }

    private void OnUpdate(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        if (_entityJob != null) SetProgress(_entityJob.Timer);
    }

    private void JobFinish(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        Close();
    }

    /// <summary>
    /// The gems are removed as part of this check, so true means the cost has already been paid.
    /// </summary>
    private bool CanSpeedUp()
    {
        int cost = Player.Current.Quests.FestivalSpeedUp;

        if (Player.Current.Items.RemoveItem(Player.Current.Items.Gems, cost, Festival.Instance.gameObject,
            StatisticTag.FestivalSpeedUp))
        {
            return true;
        }

        return false;
    }

    private void SpeedUp()
    {
        if (CanSpeedUp())
        {
            // Remaining seconds are read before DoCurrentJob. For example, 120 seconds left with
            // an added time of 600 queues a 720-second job.
            int time = jobData.GetCurrentJob().Timer;
            jobData.DoCurrentJob();
            jobData.AddJob(Player.Current.Quests.addedFestivalTime + time);
        }
        else
        {
            UIBank.ShowPage(Player.Current.Items.Gems.id, StatisticTag.RECIPE_SPEEDUP);
        }
    }
    

    #region MonoBehaviour methods

    /// <summary>
    /// jobData must have been set by an earlier Init call. The window also deactivates its own
    /// GameObject here.
    /// </summary>
    public override void OnClose()
    {
        jobData.OnProduceFinish -= JobFinish;
        jobData.OnProduceUpdate -= OnUpdate;
        gameObject.SetActive(false);
    }

    public override void OnOpen()
    {
        closeButton.onClick.AddListener(() => Close());
    }

    /// <summary>
    /// Init runs only when the base Open succeeds, and the result of Open is passed back to the
    /// caller.
    /// </summary>
    public override bool Open(EntityBase _entity)
    {
        if (Open())
        {
            Init(_entity);
            return true;
        }

        return false;
    }

    protected override void Awake()
    {
        Instance = this;
        // The speed-up listener is added once, here. The close listener, by contrast, is added by
        // OnOpen on every open.
        speedUpButton.onClick.AddListener(SpeedUp);
    }

    #endregion
}
