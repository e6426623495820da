/*
 * Drives the festival building's visuals from the entity's job queue. Awake takes the entity from
 * the EntityView and subscribes to visibility, and each time the entity becomes visible Init runs
 * again. Init rebinds the produce events, shows the repaired or broken model, and then either
 * plays the running animation or arms the reward pickup. Begin and finish events start and end the
 * festival quest. When a job finishes, the next first selection of the map object tries to collect
 * the reward. Swipes counted during a job open the fireworks window.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class Festival : MonoBehaviour
{
    public static Festival Instance = null;

    [SerializeField]
    private GameObject repair;

    [SerializeField]
    private GameObject inWork;

    [SerializeField]
    private GameObject broken;

    [SerializeField]
    private Animator myAnimator;
    
    [SerializeField]
    private Animator safe;
    
    [SerializeField]
    private Text[] digit;

    private EntityBase _festivalEntityBase;

    public EntityBase FestivalEntityBase
    {
        get { return _festivalEntityBase; }
    }

    /// <summary>
    /// Static, so it is shared by every instance and can be read by the static UpdateSwipe.
    /// </summary>
    private static ComponentJobQueueData festivalEntity;

    public ComponentJobQueueData FestivalEntity
    {
        get
        {
            return festivalEntity;
        }
        // Handlers are removed from the old queue before they are added to the new one, so
        // assigning the same queue again does not attach them twice.
        set
        {
            if (festivalEntity != null)
            {
                festivalEntity.OnProduceBegin -= Festival_OnProduceBegin;
                festivalEntity.OnProduceFinish -= OnProduceFinish;
                festivalEntity.OnProduceUpdate -= OnProduceUpdate;
            }

            festivalEntity = value;
            
            if (festivalEntity != null)
            {
                festivalEntity.OnProduceBegin += Festival_OnProduceBegin;
                festivalEntity.OnProduceFinish += OnProduceFinish;
                festivalEntity.OnProduceUpdate += OnProduceUpdate;
            }
        }
    }

    private void OnProduceUpdate(ComponentJobQueueData arg1, EntityJob entityJob)
    {
        // digit must have at least as many entries as the array SecToArray returns.
        var times = Clocks.SecToArray(entityJob.Timer);
        for (var i = 0; i < times.Length; ++i)
        {
            digit[i].text = times[i].ToString();
        }
    }

    private void OnProduceFinish(ComponentJobQueueData componentJobQueueData = null, EntityJob entityJob = null)
    {
        inWork.gameObject.SetActive(false);
        Player.Current.Quests.EndFestival();
        myAnimator.CrossFade("Off", 0);
        
        safe.CrossFade("wait",0);
        var data = FestivalEntityBase.GetData<ComponentMapObjectData>();
        // TakeReward stays attached until a reward is actually collected.
        data.OnSelectFirst += TakeReward;
    }

    private bool TakeReward(bool arg)
    {
        safe.CrossFade("collect",0);
        var data = FestivalEntityBase.GetData<ComponentMapObjectData>();
        // When GetReward fails, the handler stays subscribed so the next selection tries again,
        // although the collect animation has already played.
        if (FestivalManager.Instance.GetReward() == false)
        {
            return false;
        }
        
        data.OnSelectFirst -= TakeReward;
        GUIManager.Instance.GetWindow<FestivalFireworks>().Open();
        return true;
    }
    
    private void Festival_OnProduceBegin(ComponentJobQueueData arg1 = null, EntityJob arg2 = null)
    {
        Player.Current.Quests.StartFestival();
        StartFestAnimation();
    }

    private void StartFestAnimation()
    {
        inWork.gameObject.SetActive(true);
        myAnimator.CrossFadeInFixedTime("On",0);
        // Restarting the animation also restarts the swipe count for the new job.
        swipeCount = 0;
        GUIManager.Instance.GetWindow<FestivalFireworks>().Open();
    }
    
    private static int swipeCount = 0;
    /// <summary>
    /// Counts only while a job is running. For example, the 10th swipe opens the fireworks window
    /// and sets the count back to 0, so the next window opens on the 20th swipe in total.
    /// </summary>
    public static void UpdateSwipe()
    {
        if (festivalEntity == null || festivalEntity.GetCurrentJob() == null)
        {
            return;
        }

        swipeCount++;
        if (swipeCount >= 10)
        {
            // пускать салют
            GUIManager.Instance.GetWindow<FestivalFireworks>().Open();
            swipeCount = 0;
        }
    }

    private void Init()
    {
        if (_festivalEntityBase == null)
        {
            Debug.LogError("Trying to init Festival while it's not assigned yet.");
            return;
        }
        // Goes through the property setter, which moves the produce handlers onto this entity's
        // queue.
        FestivalEntity = _festivalEntityBase.GetData<ComponentJobQueueData>();

        bool festivalIsRepaired = Player.Current.Quests.FestivalIsRepaired;
        repair.gameObject.SetActive(festivalIsRepaired);
        broken.gameObject.SetActive(!festivalIsRepaired);

        // A festival that is not repaired shows only the broken model and skips the job state.
        if (!festivalIsRepaired)
        {
            return;
        }

        var data = FestivalEntity.GetCurrentJob() != null;

        if (data == false)
        {
            myAnimator.CrossFade("Off", 0);
            inWork.gameObject.SetActive(false);

            if (FestivalManager.Instance.RewardCount > 0)
                if (Player.Active.IsCurrent())
                {
                    safe.CrossFade("wait", 0);
                    var data2 = FestivalEntityBase.GetData<ComponentMapObjectData>();
                    // Removing the handler before adding it keeps exactly one subscription, even
                    // though Init runs again on every visibility change.
                    data2.OnSelectFirst -= TakeReward;
                    data2.OnSelectFirst += TakeReward;
                }
        }
        else
        {
            StartFestAnimation();
        }
    }

    private void CBQuestManager_OnFestivalRepaired()
    {
        Init();
        GUIManager.Instance.GetWindow<FestivalFireworks>().Open();
    }

    private void Entity_OnThisEntityVisibility(EntityView arg1, bool arg2)
    {
        if (arg2)
        {
            Init();
        }
    }
    
    private void Awake()
	{
        // Subscribed before the EntityView check, so a disabled instance still receives the event;
        // OnDestroy removes the subscription.
        CBQuestManager.OnFestivalRepaired += CBQuestManager_OnFestivalRepaired;

        EntityView view = transform.GetComponent<EntityView>();

		if (view == null)
		{
			gameObject.SetActive(false);
			return;
		}

		_festivalEntityBase = view.Entity;
        _festivalEntityBase.OnThisEntityVisibility += OnVisibility;
        // Instance is set only when an EntityView was found.
        Instance = this;
	}

    private void OnDestroy()
    {
        CBQuestManager.OnFestivalRepaired -= CBQuestManager_OnFestivalRepaired;
        // This detaches the handlers but leaves the shared static queue set.
        Unsuscribe();

        if (_festivalEntityBase != null)
        {
            _festivalEntityBase.OnThisEntityVisibility -= OnVisibility;
        }

        if (FestivalEntityBase != null)
        {
            var data = FestivalEntityBase.GetData<ComponentMapObjectData>();
            data.OnSelectFirst -= TakeReward;
        }
    }
    
    private void Unsuscribe()
    {
        if (festivalEntity == null)
        {
            return;
        }

        festivalEntity.OnProduceBegin -= Festival_OnProduceBegin;
        festivalEntity.OnProduceFinish -= OnProduceFinish;
        festivalEntity.OnProduceUpdate -= OnProduceUpdate;
    }

    private void OnVisibility(EntityView entityView, bool b)
    {
        if (b)
        {
            Init();
        }
    }
}
