/*
 * Port window timing the tourists' plane. Open accepts only an EntityPortPlane. While ArriveTime
 * is positive it shows mode 1 with a paid speed-up; otherwise it shows mode 0 with a departure
 * label and a quest progress slider. A coroutine refreshes the arrival or departure countdown each
 * second and closes the window when it reaches zero. OnOpen starts an animation loop for each mob,
 * each with its own slot in animRoutine.
 */
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITouristsTimerWindow : BannerRouterWindow
{
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button couseNowButton;
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private string arrive_tag = "tourists_will_arrive";
    [SerializeField]
    private string depart_tag = "tourists_will_depart";
    [SerializeField]
    private Text speedUpPriceText;
    /// <summary>
    /// Fixed price item charged for the speed-up and shown in speedUpPriceText.
    /// </summary>
    [SerializeField]
    private Item speedUpPrice;
    [SerializeField]
    private Text arriveText;
    [SerializeField]
    private UIValueSlider progressSlider;
    [SerializeField]
    private EntityModeSwitcher modeSwitcher;

    [SerializeField]
    private GameObject[] mobs;
    private EntityPortPlane entityPortPlane;
    /// <summary>
    /// One coroutine handle per mob, at the same index as in mobs.
    /// </summary>
    private Coroutine[] animRoutine;


    private void CouseBoatNow()
    {
        // The plane is sped up only if it is unavailable and arriving; the window closes either
        // way.
        if (!entityPortPlane.Airplane.available && entityPortPlane.ArriveTime > 0)
            entityPortPlane.SpeedUp();

        Close(false);
    }

    private IEnumerator UpdateTimer()
    {
        while (this.enabled)
        {
            // Arrival takes precedence over departure. With neither pending, the loop only waits.
            if (entityPortPlane.ArriveTime > 0)
            {
                timeText.text = Clocks.SecToTime(entityPortPlane.SecondsTillArrival);
                if (entityPortPlane.SecondsTillArrival <= 0)
                {
                    Close(false);
                }
                yield return new WaitForSeconds(1);
            }
            else if (entityPortPlane.DepartureTime > 0)
            {
                timeText.text = Clocks.SecToTime(entityPortPlane.SecondsTillDeparture);
                if (entityPortPlane.SecondsTillDeparture <= 0)
                {
                    Close(false);
                }
                yield return new WaitForSeconds(1);
            }
            else
            {
                yield return new WaitForSeconds(1);
            }
        }
    }

    public override void OnOpen()
    {
        base.OnOpen();
        UpdateBanners(true);
        if (banners == null || myFile == null)
        {
            bannerButton.gameObject.SetActive(false);
        }
        animRoutine = new Coroutine[mobs.Length];
        foreach (GameObject mob in mobs)
        {
            StartClickerAnim(mob);
        }
    }
    public override bool Open(EntityBase _entity)
    {
        entityPortPlane = _entity as EntityPortPlane;
        if (entityPortPlane == null)
            return false;

        Open();
        closeButton.onClick.AddListener(() => Close(false));
        // The speed-up button gets a listener only in arrival mode.
        if (entityPortPlane.ArriveTime > 0)
        {
            modeSwitcher.Mode = 1;
            couseNowButton.onClick.AddListener(() => Payment.Pay(speedUpPrice, StatisticTag.PORT_SPEEDUP, CouseBoatNow, null, entityPortPlane.ViewGameObject));
            arriveText.text = Extensions.Localize(arrive_tag);
            speedUpPriceText.text = speedUpPrice.Count.ToString();
        }
        else
        {
            modeSwitcher.Mode = 0;
            arriveText.text = Extensions.Localize(depart_tag);
            // Progress is capped at MaxQuests, so 7 completed quests out of 5 shows as 5 of 5.
            progressSlider.SetWithoutAnimation(System.Math.Min(entityPortPlane.QuestsCompleted, entityPortPlane.MaxQuests), entityPortPlane.MaxQuests);
        }

        StartCoroutine(UpdateTimer());
        return true;
    }

    public override void OnClose()
    {
        base.OnClose();
        // Open adds new lambdas each time, so they are removed here to keep clicks from stacking.
        couseNowButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
    }

    private void StartClickerAnim(GameObject mob)
    {
        // The loop is hosted by a MonoBehaviour on the mob's parent, and its handle is stored at
        // the mob's index.
        UnitAppearance.StartAnimationLoop(mob.GetComponent<UnitAppearance>(), mob.transform.parent.GetComponent<MonoBehaviour>(),
            ref animRoutine[mobs.IndexOf(mob)]);
    }
}
