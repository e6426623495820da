/*
 * Progress window for timed production jobs on map entities. It shows a countdown, a slider and
 * speed-up buttons, priced either for one job, for all jobs at once, or free after a reward video.
 * Opening with entities or job queues subscribes to the job whose current timer is lowest and
 * follows its begin, update and finish events. Opening with a finish time drives the bar from the
 * RTimer coroutine instead. Each Open sets the onSpeedUp and speedUpPrice delegates that the
 * buttons and SetProgress call, and OnClose clears onSpeedUp and unsubscribes.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
#endregion


public class UIProgressInterface : WindowBase, ITargetedWindow
{
    #region variables
    
    /// <summary>
    /// Effect name passed to PlayPuff after a successful mass speed-up.
    /// </summary>
    [SerializeField, Header("Mass speedup Options")]
    private string massSpeedupEffect = "castSuccess";
    [SerializeField, UnityEngine.Tooltip("Максимум сущностей, которые можно ускорить за просмотр рекламы")]
    private int maxAddSpeedup = 7;
    [SerializeField] private Button speedUpButton;
    [SerializeField] private Text titleText;
    [SerializeField, Header("Offset settings")]
    private RectTransform mainPanel;

    /// <summary>
    /// Taken from mainPanel in Awake; the finish-time Open swaps it for secondaryPosition when bit
    /// 16 of Settings is set.
    /// </summary>
    private Vector2 normalPosition;
    [SerializeField] private Vector2 secondaryPosition;
        [SerializeField] private Text timeText;
    [SerializeField] private GameObject priceIcon;
    [SerializeField] private Text priceText;
    [SerializeField] private MainSlider slider;
   
    [SerializeField, Header("Mass speedup")] private RectTransform massSpeedupPanel;
    [SerializeField] private Image massSpeedupIcon;
    [SerializeField] private Text massSpeedupCount;
    [SerializeField] private Button massSpeedUpButton;
    [SerializeField] private Button videoSpeedUpButton;
    [SerializeField] private GameObject massPriceIcon;
    [SerializeField] private Text massPriceText;
    [SerializeField] private Text labelOffText;

    /// <summary>
    /// Jobs subscribed by the last Subscribe; null after Unsubscribe. Entries may be null.
    /// </summary>
    private ComponentJobQueueData[] jobsData;
    /// <summary>
    /// The job with the lowest current Timer, and the only job whose events are hooked.
    /// </summary>
    private ComponentJobQueueData firstJob;
    /// <summary>
    /// Number of non-null entries in jobsData that have a current job, counted by RefreshFirstJob.
    /// </summary>
    private int activeJobs;
    /// <summary>
    /// The bool argument is true for a mass speed-up.
    /// </summary>
    private Action<bool> onSpeedUp;
    /// <summary>
    /// Takes the mass flag and returns a price; a price of 0 or less is shown as "free".
    /// </summary>
    private Func<bool, int> speedUpPrice;

    /// <summary>
    /// Slider denominator: the full length of the shown job.
    /// </summary>
    private int max = 60;
    /// <summary>
    /// Start at -1 so that a first price of 0 or more always writes its label.
    /// </summary>
    private int lastPrice = -1;
    private int lastMassPrice = -1;

    private static Easing.EaseFunction dpa;

    #endregion

    #region private methods

    /// <summary>
    /// Unhooks the old first job, then scans jobsData from the end, counting jobs that have a
    /// current job and keeping the one with the strictly smallest Timer. Ties go to the higher
    /// index: with timers 30, 10, 10 at indexes 0 to 2, index 2 wins. Hooking only the winner keeps
    /// each event from being subscribed twice.
    /// </summary>
    private void RefreshFirstJob()
    {
        var previousFirstJob = firstJob;

        if (firstJob != null)
        {
            firstJob.OnProduceUpdate -= JobUpdate;
            firstJob.OnProduceBegin -= JobBegin;
            firstJob.OnProduceFinish -= JobFinish;
        }

        activeJobs = 0;
        firstJob = null;

        if (jobsData == null)
            return;

        var time = int.MaxValue;

        for (var i = jobsData.Length - 1; i >= 0; --i)
        {
            var job = jobsData[i];

            if (job == null || !job.GotJob())
                continue;

            var entityJob = job.GetCurrentJob();

            ++activeJobs;

            var newTime = entityJob.Timer;
            if (newTime < time)
            {
                firstJob = jobsData[i];
                time = newTime;
            }
        }

        if (firstJob != null)
        {
            firstJob.OnProduceUpdate += JobUpdate;
            firstJob.OnProduceBegin  += JobBegin;
            firstJob.OnProduceFinish += JobFinish;
        }

        // Runs only when the first job changed to another non-null job. JobBegin calls back in
        // here, but then normally finds the same job and does not run JobBegin again.
        if (previousFirstJob != firstJob && firstJob != null)
            JobBegin(firstJob, firstJob.GetCurrentJob());
    }

    protected override void Awake()
    {
        base.Awake();

        // OnClose clears onSpeedUp and, through Unsubscribe, firstJob, so both are saved before
        // Close. firstJob is restored because the single-job SpeedUp reads it, and it is kept only
        // if the speed-up reopened the window.
        speedUpButton.onClick.AddListener(() =>
        {
            var jobData = firstJob;

            var onSpeedUpLocal = onSpeedUp;

            Close(killAll: false);

            firstJob = jobData;

            onSpeedUpLocal.Execute(false);

            if (!IsOpened)
                firstJob = null;
        });

        massSpeedUpButton.onClick.AddListener(() =>
        {
            var onSpeedUpLocal = onSpeedUp;
            
            Close(killAll: false);

            onSpeedUpLocal.Execute(true);
        });
        
        videoSpeedUpButton.onClick.AddListener(() =>
        {
            // After a watched video, the mass speed-up runs for free, because SpeedUpPrice and
            // SpeedUp treat the mass case as free while the video button is active.
            AdsMimenia.ShowRewardVideo((bool _isOk) =>
            {
                if (_isOk)
                {
                    Action<bool> onSpeedUpLocal = onSpeedUp;

                    Close(killAll: false);
                    
                    onSpeedUpLocal.Execute(true);
                }
                else
                {
                    SoaringText.instance.Init(Language.Get("ads_skipped"));
                    
                    Close(killAll: false);
                }
            });
        });

        normalPosition = mainPanel.localPosition;
    }

    #endregion

    #region public methods


    public void SetMax(int _max)
    {
        max = _max;
    }

    /// <summary>
    /// The slider shows the elapsed fraction: with max 60 and 15 seconds left, (60 - 15) / 60 =
    /// 0.75.
    /// </summary>
    public void SetProgress(int _seconds, bool _instant = true)
    {
        timeText.text = Clocks.SecToTime(_seconds);

        if (_instant)
            slider.value = (float) (max - _seconds) / max;
        else
            slider.SetAnimated((float) (max - _seconds) / max, 1f);

        // Price text is hidden when no price delegate is set.
        priceText.gameObject.SetActive(speedUpPrice != null);

        if (speedUpPrice != null)
        {
            //Price
            int price = speedUpPrice(false);
            // Labels are rewritten only when the price changed since the last call.
            if (price != lastPrice)
            {
                if (price > 0)
                {
                    priceIcon.SetActive(true);
                    priceText.text = price.ToString();
                }
                else
                {
                    priceIcon.SetActive(false);
                    priceText.text = Language.Get("free");
                }
            }

            lastPrice = price;


            //Mass price
            if (massSpeedupPanel.gameObject.activeSelf)
            {
                price = speedUpPrice(true);
                if (price != lastMassPrice)
                {
                    if (price > 0)
                    {
                        massPriceIcon.SetActive(true);
                        massPriceText.text = price.ToString();
                    }
                    else
                    {
                        massPriceIcon.SetActive(false);
                        massPriceText.text = Language.Get("free");
                    }
                }

                lastMassPrice = price;
            }
        }
    }


    /// <summary>
    /// The old first job is unhooked first; the window closes if none of the new jobs is running.
    /// </summary>
    public void Subscribe(ComponentJobQueueData[] _jobsData)
    {
        Unsubscribe();

        jobsData = _jobsData;

        RefreshFirstJob();

        if (firstJob == null)
        {
            Debug.Log("Subscribe null jobData");
            Close(killAll: false);
        }
    }

    /// <summary>
    /// Clearing jobsData and refreshing unhooks the first job and resets firstJob to null and
    /// activeJobs to 0.
    /// </summary>
    public void Unsubscribe()
    {
        if (jobsData == null)
            return;

        jobsData = null;

        RefreshFirstJob();
    }

    private void JobFinish(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        SetProgress(0);

        Close(killAll: false);
    }

    /// <summary>
    /// Refreshes the first job because a new job can change which one is lowest. The mass panel
    /// appears only with more than one active job, shown as e.g. "x3". Max and progress come from
    /// the job passed in, which may differ from firstJob.
    /// </summary>
    private void JobBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        if (_entityJob == null) return;

        RefreshFirstJob();

        massSpeedupPanel.gameObject.SetActive(activeJobs > 1);

        if (massSpeedupPanel.gameObject.activeSelf)
            massSpeedupCount.text = $"x{activeJobs}";

        SetMax(_entityJob.Length);

        SetProgress(_entityJob.Timer);
    }

    private void JobUpdate(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        SetProgress(_entityJob.Timer, false);
    }

    /// <summary>
    /// A single speed-up prices only firstJob; a mass speed-up costs 0 while the video button is
    /// active.
    /// </summary>
    private int SpeedUpPrice(ComponentJobQueueData[] _jobs, bool _isMass)
    {
        if (!_isMass)
            return GamePricing.SpeedUpPrice(firstJob);

        return videoSpeedUpButton.gameObject.activeSelf ? 0 : GamePricing.SpeedUpPrice(_jobs);
    }

    /// <summary>
    /// A failed speed-up opens the gem bank page. After a mass speed-up, an effect plays at the
    /// centre of the jobs' entities, scaled by how far apart they are.
    /// </summary>
    private void SpeedUp(ComponentJobQueueData[] _jobs, bool _isMass)
    {
        bool _isDone = !_isMass ? TrySpeedUp(firstJob) : TrySpeedUp(_jobs, videoSpeedUpButton.gameObject.activeSelf);
        
        if (!_isDone)
        {
            UIBank.ShowPage(Mimenia.SDK.Player.Current.Items.Gems.id, StatisticTag.RECIPE_SPEEDUP);
        }
        else if (_isMass)
        {
            float radius = 1;
            var mid = Vector3.zero;

            _jobs = _jobs.Where(j => j != null).ToArray();

            foreach (var job in _jobs)
                mid += job.Entity.ViewObjectWorldPosition;

            mid /= _jobs.Length;

            foreach (var job in _jobs)
            {
                var p = job.Entity.ViewObjectWorldPosition;

                // Radius holds squared distances starting at 1, then takes their square root
                // capped at 10. For entities at (0,0,0) and (6,0,8), mid is (3,0,4), the squared
                // distance is 25, and the radius is 5.
                radius = Math.Max(radius, (p - mid).sqrMagnitude);
            }

            radius = Mathf.Min(Mathf.Sqrt(radius), 10.0f);

            GUIManager.Instance.CallTimeout(() =>
            {
                var particles = ClickerObjectBase.PlayPuff(mid, massSpeedupEffect);
                particles.transform.localScale = new Vector3(radius, radius, radius);
            }, 0.1f);
        }
    }

    /// <summary>
    /// Performs the speed-up rather than only testing it, using the same steps as TrySpeedUp for
    /// one job.
    /// </summary>
    public static bool CanSpeedUp(ComponentJobQueueData _job)
    {
        if (_job == null || _job.Entity == null || !_job.GotJob())
            return true;

        EntityBase entityBase = _job.Entity;
        EntityBase nextTarget = _ComponentJobQueueDataHelper.GetNextByCategory(entityBase, true, _job.GetCurrentJob().ID);

        if (!_job.SpeedUp())
            return false;

        if (nextTarget != null && entityBase.EntityData.Category != EntityCategory.Clicker)
            nextTarget.GetData<ComponentMapObjectData>().OnObjectSelect();

        return true;
    }

    /// <summary>
    /// Returns true without acting when there is no job, entity or current job, and false when
    /// SpeedUp fails. The next target is looked up from the current job's ID before the speed-up.
    /// Selection moves to it only for non-Clicker entities.
    /// </summary>
    public static bool TrySpeedUp(ComponentJobQueueData _job)
    {
        if (_job == null || _job.Entity == null || !_job.GotJob())
            return true;

        EntityBase entityBase = _job.Entity;
        EntityBase nextTarget = _ComponentJobQueueDataHelper.GetNextByCategory(entityBase, true, _job.GetCurrentJob().ID);

        if (!_job.SpeedUp())
            return false;

        if (nextTarget != null && entityBase.EntityData.Category != EntityCategory.Clicker)
            nextTarget.GetData<ComponentMapObjectData>().OnObjectSelect();

        return true;
    }

    /// <summary>
    /// Unless _forceFree, the bank-currency price for all jobs is removed, with _jobs[0]'s view as
    /// the source, so the first entry must be non-null. Then every non-null job finishes its
    /// current job.
    /// </summary>
    public static bool TrySpeedUp(ComponentJobQueueData[] _jobs, bool _forceFree = false)
    {
        if(_forceFree || (bool)Mimenia.SDK.Player.Current.Items.RemoveItem(
               ItemDatabase.instance.bankCurrencyId, GamePricing.SpeedUpPrice(_jobs),
               _jobs[0].Entity.ViewGameObject,
               StatisticTag.START_CONSTRUCT))
        {
            var jobsCopy = _jobs.Where(j => j != null).ToArray();

            foreach (var j in jobsCopy)
            {
                j.DoCurrentJob();
            }

            return true;
        }

        return false;
    }

    #endregion


    public override bool Open(EntityBase _entity)
    {
        if (_entity == null) return false;

        return Open(new[] {_entity});
    }

    /// <summary>
    /// Entities without a job component give null entries, which RefreshFirstJob skips.
    /// </summary>
    public bool Open(IList<EntityBase> _entities)
    {
        if (_entities == null || _entities.Count == 0) return false;

        var jobs = new ComponentJobQueueData[_entities.Count];

        for (var i = _entities.Count - 1; i >= 0; --i)
            jobs[i] = _entities[i].GetData<ComponentJobQueueData>();
        
        return Open(jobs);
    }

    public bool Open(ComponentJobQueueData[] _jobs)
    {
        if (_jobs == null || _jobs.Length == 0)
            return false;

        // Trimmed only while a reward video is ready: 10 jobs with maxAddSpeedup 7 keep the first
        // 7.
        if (AdsMimenia.RewardVideoReady() && _jobs.Length > maxAddSpeedup)
        {
            Array.Resize(ref _jobs, maxAddSpeedup);
        }
        
        Subscribe(_jobs);

        if (firstJob != null)
        {
  
            // Also continues if the window was already open. Both delegates capture the trimmed
            // array.
            if ((bool) Open() || IsOpened)
            {
                this.onSpeedUp = _b => { SpeedUp(_jobs, _b); };

                this.speedUpPrice = _b => SpeedUpPrice(_jobs, _b);

                var entityData = firstJob.Entity.EntityData;

                titleText.enabled = true;
                // Farms are titled with the produced item's name, other entities with their own
                // name.
                titleText.text = entityData.Category == EntityCategory.Farm
                    ? firstJob.GetCurrentJob().AsItem.name.CapitalLocalize()
                    : entityData.name.CapitalLocalize();

                massSpeedupIcon.sprite = entityData.IconGUI != null ? entityData.IconGUI : entityData.icon;

                speedUpButton.gameObject.SetActive(true);

                JobBegin(firstJob, firstJob.GetCurrentJob());

                return true;
            }
        }

        // Failure path: close and drop the subscription.
        Close(killAll: false);

        Unsubscribe();

        return false;
    }

    /// <summary>
    /// При желании, можно передать свои параметры, например, для ускорения сразу нескольких извлечений
    /// </summary>
    public bool Open(long _finishTime, int _length, string _name = null, Action _onSpeedUp = null,
        Func<int> _speedupPrice = null)
    {
        // Fails when the finish time has already passed or the window does not open. No jobs are
        // subscribed here, so the mass panel is hidden and the default price comes from the finish
        // time.
        if (Clocks.time > _finishTime)
            return false;

        if (Open() == false)
            return false;

        mainPanel.localPosition = ((int) Settings & 16) > 0
            ? (Vector3) secondaryPosition
            : (Vector3) normalPosition;

        if (_name != null)
        {
            titleText.enabled = true;
            titleText.text = _name;
        }
        else titleText.enabled = false;

        speedUpButton.gameObject.SetActive(_onSpeedUp != null);
        massSpeedupPanel.gameObject.SetActive(false);

        if (_onSpeedUp != null) onSpeedUp = _b => { _onSpeedUp.Execute(); };
        else onSpeedUp = null;

        if (_speedupPrice != null) speedUpPrice = _b => _speedupPrice();
        else speedUpPrice = _b => GamePricing.SpeedUpPrice(_finishTime);

        StartCoroutine(RTimer(_finishTime, _length));

        return true;
    }

    /// <summary>
    /// Sets the bar at once, waits a frame, then updates it with animation once per second until
    /// the finish time passes, and closes. For a length of 120 with 30 seconds left, the slider
    /// starts at 0.75.
    /// </summary>
    private IEnumerator RTimer(long _finishTime, int _length)
    {
        SetMax(_length);

        SetProgress((int) (_finishTime - Clocks.time));

        yield return null;

        var waiter = new WaitForSeconds(1);

        while (_finishTime > Clocks.time)
        {
            SetProgress((int) (_finishTime - Clocks.time), false);

            yield return waiter;
        }

        Close(killAll: false);
    }
    
    public static void HideTitle()
    {
        // Deactivates the title's GameObject. The Open methods only set titleText.enabled, which
        // does not reactivate it.
        GUIElement<WindowBase>.GetElement<UIProgressInterface>().titleText.gameObject.SetActive(false);
    }

    public override void OnOpen()
    {
        // With a video ready, the video button replaces the mass button and the label reads
        // "free". Otherwise the window listens for price changes and shows the discount as a
        // percent, so 0.25 becomes 25.
        if (AdsMimenia.RewardVideoReady())
        {
            massSpeedUpButton.gameObject.SetActive(false);
            videoSpeedUpButton.gameObject.SetActive(true);
            
            SetProgress(0);

            labelOffText.text = Language.Get("free");
        }
        else
        {
            GamePricing.PriceCalculationModified += RefreshTimer;
 
            massSpeedUpButton.gameObject.SetActive(true);
            videoSpeedUpButton.gameObject.SetActive(false);
            
            labelOffText.text = Language.Get("percent_off",((int) (GamePricing.MassSpeedUpDiscount(jobsData) * 100)).ToString());
        }
    }

    private void RefreshTimer()
    {
        // Re-running SetProgress with the first job's timer recomputes both price labels after
        // pricing changes.
        var job = firstJob?.GetCurrentJob();

        if (job != null)
        {
            SetProgress(job.Timer);
        }
    }

    public override void OnClose()
    {
        onSpeedUp = null;
        // Removal is unconditional; removing a handler that was never added leaves the event
        // unchanged.
        GamePricing.PriceCalculationModified -= RefreshTimer;
        Unsubscribe();

        StopAllCoroutines();
    }

    /// <summary>
    /// Returns the entities of the subscribed jobs in the same order, or null when nothing is
    /// subscribed.
    /// </summary>
    public EntityBase[] GetTargets()
    {
        if (jobsData == null)
            return null;

        var ret = new EntityBase[jobsData.Length];

        for (var i = jobsData.Length - 1; i >= 0; --i)
            ret[i] = jobsData[i].Entity;

        return ret;
    }
}
