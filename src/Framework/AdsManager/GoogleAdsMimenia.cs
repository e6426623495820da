/*
 * Rations rewarded-video ads through a refilling pool: each rewarded view uses one slot, and one
 * slot comes back per full cooldown period, up to poolSize. Awake keeps a single instance. Start
 * restores the saved pool, initializes the ads SDK, hooks the video events and schedules the first
 * load. Every show ends in HandleShowResult, which updates the pool, calls the stored callback
 * once and schedules a new load. Pool state lives in static fields and is written to PlayerPrefs
 * when the app pauses.
 */
using System;
using System.Collections;
using GoogleMobileAds.Api;
using Mimenia.SDK.Config;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Plugins
{
    using Tools;
    using UnityEngine;

    public class GoogleAdsMimenia : AdsMimenia
    {
        private RewardBasedVideoAd rewardBasedVideo;
        /// <summary>
        /// Start of the current, unfinished cooldown period; it is saved and restored together with
        /// the stored slot count.
        /// </summary>
        private static long lastShow = 0;
        /// <summary>
        /// Slot count as of lastShow, before any periods that have elapsed since then are added.
        /// </summary>
        private static int _currentPoolSize;

        /// <summary>
        /// The caller's callback for the ad now showing; it is cleared after its first call, so it
        /// fires at most once per show.
        /// </summary>
        private static onAdsShowComplete OnAdsShowComplete = null;

        private static int currentPoolSize
        {
            get
            {
                // Adds one slot per full cooldown elapsed since lastShow. Example: stored 1,
                // CoolDownTime 100 and 250 elapsed gives 1 + 2 = 3, which is then capped at
                // poolSize.
                int cur = _currentPoolSize + Mathf.FloorToInt((float)(Clocks.time - lastShow) / (float)instance.CoolDownTime);
                return Math.Min(cur, instance.poolSize);
            }
            set
            {
                _currentPoolSize = value;
                // Moves lastShow to the latest period boundary but keeps the partial remainder, so
                // time already spent toward the next slot is not lost. Example: 250 elapsed with
                // cooldown 100 leaves tmp 50, and lastShow becomes now minus 50.
                long tmp = (Clocks.time - lastShow) % instance.CoolDownTime;
                lastShow = Clocks.time - tmp;
            }
        }
        #region Basicmethods
        void Awake()
        {
            // A second copy removes only this component and leaves the first one as the shared
            // instance.
            if (instance != null)
            {
                Destroy(this);
                return;
            }
            instance = this;
        }

        void Start()
        {
            // Must run after Awake has set instance, because the pool property reads CoolDownTime
            // and poolSize from it.
            Deserialize();
            MobileAds.Initialize(BundleManager.GoogleAdsID);
            SubscribeEvents();
            StartCoroutine(RequestRewardBasedVideo());
        }

        void OnApplicationPause(bool p)
        {
            if (p)
            {
                // Saves only when pausing. The raw stored count and timestamp are written, and
                // elapsed refills are recomputed on load.
                Serialize();
            }
        }
        void OnDestroy()
        {
            unSubscibeEvents();
        }
        #endregion
        #region Events
        private void SubscribeEvents()
        {

            // Get the rewarded ad instance.
            rewardBasedVideo = RewardBasedVideoAd.Instance;

            // Called when an ad request has successfully loaded.
            rewardBasedVideo.OnAdLoaded += this.HandleRewardBasedVideoLoaded;
            // Called when an ad request failed to load.
            rewardBasedVideo.OnAdFailedToLoad += this.HandleRewardBasedVideoFailedToLoad;
            // Called when an ad is shown.
            rewardBasedVideo.OnAdOpening += this.HandleRewardBasedVideoOpened;
            // Called when the ad starts to play.
            rewardBasedVideo.OnAdStarted += this.HandleRewardBasedVideoStarted;
            // Called when the user should be rewarded for watching a video.
            rewardBasedVideo.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
            // Called when the ad is closed.
            rewardBasedVideo.OnAdClosed += this.HandleRewardBasedVideoClosed;
            // Called when the ad click caused the user to leave the application.
            rewardBasedVideo.OnAdLeavingApplication += this.HandleRewardBasedVideoLeftApplication;
        }

        private void unSubscibeEvents()
        {

            rewardBasedVideo.OnAdLoaded -= this.HandleRewardBasedVideoLoaded;

            rewardBasedVideo.OnAdFailedToLoad -= this.HandleRewardBasedVideoFailedToLoad;

            rewardBasedVideo.OnAdOpening -= this.HandleRewardBasedVideoOpened;

            rewardBasedVideo.OnAdStarted -= this.HandleRewardBasedVideoStarted;

            rewardBasedVideo.OnAdRewarded -= this.HandleRewardBasedVideoRewarded;

            rewardBasedVideo.OnAdClosed -= this.HandleRewardBasedVideoClosed;
            rewardBasedVideo.OnAdLeavingApplication -= this.HandleRewardBasedVideoLeftApplication;

        }
        #endregion
        #region Private
        IEnumerator RequestRewardBasedVideo()
        {
            // Every load request waits five seconds first, including retries after failures and
            // reloads after a show.
            yield return new WaitForSeconds(5f);
            rewardBasedVideo.LoadAd(CreateAdRequest(), BundleManager.GoogleAdUnitId);
        }

        private AdRequest CreateAdRequest()
        {
            var builder = new AdRequest.Builder();
            string[] keys = BundleManager.AdsKeywords;
            if (keys != null)
                for (int i = keys.Length - 1; i >= 0; i--)
                {
                    builder.Keywords.Add(keys[i]);
                }
            return builder.Build();
        }
        protected override bool rewardVideoReady()
        {
            // Every check must pass: an instance, an active current player at level 5 or above, a
            // loaded ad and at least one pool slot.
            if (instance == null) return false;
            if (Player.Current == null) return false;
            if (!Player.Active.IsCurrent()) return false;
            if (Player.Current.level < 5) return false;
            if (!rewardBasedVideo.IsLoaded()) return false;
            if (currentPoolSize <= 0) return false;
            return true;

        }

        protected override void showRewardVideo(onAdsShowComplete pOnAdsShowComplete)
        {
            // The callback is stored only when the ad can actually show; otherwise failure is
            // reported at once through the same path.
            if (rewardBasedVideo.IsLoaded())
            {
                OnAdsShowComplete = pOnAdsShowComplete;
                rewardBasedVideo.Show();
            }
            else
            {
                HandleShowResult(false);
            }
        }

        private void HandleShowResult(bool isOk)
        {
            if (isOk)
            {
                // Reads the refilled value and writes it back minus one. This folds elapsed
                // periods into the stored count and rebases lastShow.
                currentPoolSize--;
            }

            if (OnAdsShowComplete != null)
            {
                OnAdsShowComplete(isOk);
            }
            // Cleared after the call, so a later closed event that follows a reward only triggers
            // a reload, not a second callback.
            OnAdsShowComplete = null;
            // Cancels any pending delayed load so that only one request is queued.
            StopAllCoroutines();
            StartCoroutine(RequestRewardBasedVideo());
        }

        private void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
        {

        }

        private void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            // A failed load also lands here; with no pending callback it only schedules a retry.
            HandleShowResult(false);
        }

        private void HandleRewardBasedVideoOpened(object sender, EventArgs args)
        {

        }

        private void HandleRewardBasedVideoStarted(object sender, EventArgs args)
        {

        }

        private void HandleRewardBasedVideoClosed(object sender, EventArgs args)
        {
            // Closing counts as failure; if the reward event has already fired, the callback is
            // already cleared.
            HandleShowResult(false);
        }

        private void HandleRewardBasedVideoRewarded(object sender, Reward args)
        {
            HandleShowResult(true);
        }

        private void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
        {

        }
        #endregion

        #region Serialization
        private void Serialize()
        {
            var json = new JsonObject();
            json.Add("last", lastShow);
            json.Add("pool", _currentPoolSize);
            PlayerPrefs.SetString("ads", json.ToJson());
            PlayerPrefs.Save();
        }

        private void Deserialize()
        {
            lastShow = Clocks.time;
            // Defaults when nothing is saved are a full pool and a cooldown starting now. An
            // exception while parsing is swallowed and keeps whatever values were set before it.
            _currentPoolSize = poolSize;
            try
            {
                string data = PlayerPrefs.HasKey("ads") ? PlayerPrefs.GetString("ads") : string.Empty;
                if (!string.IsNullOrEmpty(data))
                {
                    var json = JsonObject.FromJson(data);
                    if (json != null && json.ContainsKey("last"))
                    {
                        lastShow = json.Get<long>("last", Clocks.time);
                    }
                    _currentPoolSize = json.Get<int>("pool", poolSize);
                }
            }
            catch { }
            // This self-assignment runs the getter and then the setter, folding refills accrued
            // while the app was closed into the stored count.
            currentPoolSize = currentPoolSize;
        }
        #endregion
    }
}
