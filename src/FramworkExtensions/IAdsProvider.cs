/*
 * Base for a reward-video provider: the subclass sets the static instance, and the static methods
 * forward to its ready check and show logic.
 */
using UnityEngine;

public abstract class AdsMimenia : MonoBehaviour
{
    protected static AdsMimenia instance = null;

    /// <summary>
    /// Cooldown per pool refill and maximum pool size, both read by the subclass.
    /// </summary>
    [SerializeField]
    public int CoolDownTime = 14400;
    [SerializeField]
    public int poolSize = 3;

    protected abstract bool rewardVideoReady();
    protected abstract void showRewardVideo(onAdsShowComplete pOnAdsShowComplete);

    public delegate void onAdsShowComplete(bool isOk);

    public static bool RewardVideoReady()
    {
        return instance != null && instance.rewardVideoReady();
    }

    public static void ShowRewardVideo(onAdsShowComplete pOnAdsShowComplete)
    {
        instance.showRewardVideo(pOnAdsShowComplete);
    }
}
