/*
 * Reports gameplay, economy, tutorial and purchase events to Firebase Analytics from one
 * persistent MonoBehaviour. Awake keeps the first instance and sets FirstSession from whether
 * saves exist. Later copies destroy their own GameObject. Unless isLegal is false, Awake
 * subscribes handlers to player, item, tutorial, quest, builder and purchase events. Most senders
 * check IsLogEvent first and attach the current level and coin and gem counts as parameters. Each
 * Firebase call is wrapped in a try/catch, so a logging failure only reaches the Unity error log.
 * While FirstSession is true, several events also get an "_s1" copy, and OnApplicationPause ends
 * that state after a long enough pause.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Entities;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using Firebase.Analytics;

namespace Mimenia.SDK.Plugins
{
    public class Statistics : MonoBehaviour
    {
        /// <summary>
        /// Publicly writable flag read by LevelUp, TrackPurchase, PreloaderPhase and the tutorial
        /// and experience handlers to decide on first-session copies; cleared only by
        /// OnApplicationPause.
        /// </summary>
        public static bool FirstSession = false;

        /// <summary>
        /// Name of the last event sent by PreloaderPhase, kept so an immediate repeat of the same
        /// phase is dropped.
        /// </summary>
        static string exLoadEvent = string.Empty;
        /// <summary>
        /// Copied from NativeTools.isLegal in the first Awake; when false, IsLogEvent returns false
        /// and Awake subscribes nothing.
        /// </summary>
        static bool isLegal = true;
        /// <summary>
        /// Static, so only the first Statistics to run Awake configures anything and subscriptions
        /// are made once.
        /// </summary>
        static Statistics instance;
        /// <summary>
        /// Last value from _PlayerExperience.LevelQuater seen by the experience handler, so a value
        /// in 1..3 is logged only when it changes.
        /// </summary>
        static int lastQuater = 0;
        /// <summary>
        /// Clocks.UnixTime of the last pause during the first session; 0 until a pause has
        /// happened.
        /// </summary>
        static long pauseTime;

#region Custom configuration

        /// <summary>
        /// Inclusive upper bound for logging tutorial steps: with 5, a player at level 5 is still
        /// logged and one at level 6 is not.
        /// </summary>
        public int tutorialMaxLevel = 5;

        /// <summary>
        /// Also true when there is no current player, so tutorial steps before loading pass this
        /// test, though the tutorial handler still needs IsLogEvent.
        /// </summary>
        bool isTutorial
        {
            get
            {
                return Player.Current == null || Player.Current.level <= tutorialMaxLevel;
            }
        }
#endregion

#region Custom events

        /// <summary>
        /// Builds the name from pItem, e.g. "coins" gives "user_stuck_coins". It does not call
        /// IsLogEvent, so without a current player the parameter lookup throws inside the try and
        /// only an error is logged.
        /// </summary>
        public static void UserStuck(string pItem)
        {
            string eventName = string.Format("user_stuck_{0}", pItem);

            try
            {
                // The coin and gem parameters are keyed by the items' Name values, so their
                // parameter names follow whatever those items are called; the same pattern repeats
                // in every standard event here.
                FirebaseAnalytics.LogEvent(eventName, new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                    new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                    new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));
            }
            catch (Exception _e)
            {
                Debug.LogError("Send event error " + _e.Message);
            }
        }

        /// <summary>
        /// The event name is the enum member name of StatisticTag.VOTE_REQUEST.
        /// </summary>
        public static void VoteRequest()
        {
            if (!IsLogEvent())
                return;

            string eventName = StatisticTag.VOTE_REQUEST.ToString();

            try
            {
                FirebaseAnalytics.LogEvent(eventName, new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                        new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                        new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));
            }
            catch (Exception _e)
            {
                Debug.LogError("Send event error " + _e.Message);
            }
        }

        /// <summary>
        /// Same shape as VoteRequest, using the VOTE_FOLLOW tag name.
        /// </summary>
        public static void VoteFollow()
        {
            if (!IsLogEvent())
                return;

            string eventName = StatisticTag.VOTE_FOLLOW.ToString();

            try
            {
                FirebaseAnalytics.LogEvent(eventName, new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                           new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                           new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));
            }
            catch (Exception _e)
            {
                Debug.LogError("Send event error " + _e.Message);
            }
        }

        /// <summary>
        /// Reached through the Player.OnLevelUp subscription in Awake. For pLevel 7 it sends
        /// Firebase's standard level-up event, then "level_got_7", then in the first session
        /// "level_got_7_s1". The name uses pLevel, while the router value and the level parameter
        /// read Player.Current.level.
        /// </summary>
        void LevelUp(int pLevel)
        {
            if (!IsLogEvent())
                return;

            string eventName = string.Format("level_got_{0}", pLevel);

            // This call sits outside the try block, so an exception here propagates and none of
            // the three Firebase events are sent.
            BannerRouter.BannerRouter.SetEvent(RouterEvent.GOT_LEVEL, Player.Current.level.ToString());

            try
            {
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLevelUp,
                                        new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                        new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                        new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));

                FirebaseAnalytics.LogEvent(eventName, new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                        new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                        new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));

                if (FirstSession)
                {
                    FirebaseAnalytics.LogEvent(eventName + "_s1", new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                    new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                    new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));
                }
            }
            catch (Exception _e)
            {
                Debug.LogError("Send event error " + _e.Message);
            }
        }

        /// <summary>
        /// Uses the TOWN_NAMED tag name as the event name with the standard parameters.
        /// </summary>
        public static void CityRenamed()
        {
            if (!IsLogEvent())
                return;

            string eventName = StatisticTag.TOWN_NAMED.ToString();

            try
            {
                FirebaseAnalytics.LogEvent(eventName, new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                           new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                           new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));
            }
            catch (Exception _e)
            {
                Debug.LogError("Send event error " + _e.Message);
            }
        }
#endregion

#region Custom methods

        /// <summary>
        /// Reached from PlayerItems.OnGlobalPurchased via Awake. It logs Firebase's e-commerce
        /// purchase event, then a copy named with the level and "_s2" on every call, and one ending
        /// "_s1" in the first session; at level 4 the copies end "_4_s2" and "_4_s1". Each carries
        /// currency "USD", UIBank.statisticTag as location, the good's _price as value, and the
        /// standard level, coin and gem parameters.
        /// </summary>
        public static void TrackPurchase(VirtualGood pGood)
        {
            if (!IsLogEvent())
                return;
            try
            {
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase,
                                        new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterCurrency, "USD"),
                                        new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLocation, UIBank.statisticTag.ToString()),
                                        new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterValue, pGood._price),
                                        new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                        new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                        new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));

                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase + "_" + Player.Current.level.ToString() + "_s2",
                                        new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterCurrency, "USD"),
                                        new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLocation, UIBank.statisticTag.ToString()),
                                        new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterValue, pGood._price),
                                        new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                        new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                        new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));

                if (FirstSession)
                {
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase + "_" + Player.Current.level.ToString() + "_s1",
                                            new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterCurrency, "USD"),
                                            new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLocation, UIBank.statisticTag.ToString()),
                                            new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterValue, pGood._price),
                                            new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                            new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                            new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));
                }
            }
            catch (Exception _e)
            {
                Debug.LogError("Send event error " + _e.Message);
            }
        }
#endregion

#region Player info

        public static void SetAge(int pVal)
        {
        }

        public static void SetGender(string pVal)
        {
        }

        /// <summary>
        /// Takes the first run of exactly four digits that is followed by a non-digit as a birth
        /// year and passes the current year minus it to SetAge. For example, "1990-05-12" stops at
        /// the first '-' with "1990". A digit run is only tested when a non-digit follows it, and
        /// runs of other lengths are cleared at that separator.
        /// </summary>
        public static void SetBDate(string pVal)
        {
            var _cleanDate = string.Empty;

            foreach (var _c in pVal)
            {
                if (_c >= '0' && _c <= '9')
                {
                    _cleanDate += _c;
                }
                else
                {
                    if (_cleanDate.Length == 4)
                    {
                        int _year = 0;

                        if (int.TryParse(_cleanDate, out _year))
                        {
                            SetAge(DateTime.Now.Year - _year);
                            // Stops at the first year found, so any later four-digit run in pVal
                            // is ignored.
                            return;
                        }
                    }
                    _cleanDate = string.Empty;
                }
            }
        }

        /// <summary>
        /// Sets the "friends" user property as text without an IsLogEvent check; Awake's load
        /// handler calls it with 0 when SocialManager.id is empty.
        /// </summary>
        public static void SetUserFriendCount(int pCount)
        {
            try
            {
                FirebaseAnalytics.SetUserProperty("friends", pCount.ToString());
            }
            catch (Exception _e)
            {
                Debug.LogError("Send event error " + _e.Message);
            }
        }
#endregion


#region Items

        /// <summary>
        /// Called by the item-update handler in Awake for the two currency items. The source is the
        /// tag name, plus "_" and the object name when given, passed through FireBaseName. For
        /// example, tag ADS with object "Farm House(Clone)" becomes "ADS_FARM_HOUSE". Positive
        /// counts log an earn event and negative counts log a spend event with the sign removed. A
        /// count of zero logs nothing.
        /// </summary>
        void CurrencyChange(string pCurrency, int pCount, StatisticTag pTag, GameObject pObject)
        {
            if (!IsLogEvent())
                return;

            string _eventSource = pTag.ToString();

            if (pObject != null)
            {
                _eventSource += "_" + pObject.name;
            }
            _eventSource = FireBaseName(_eventSource);

            try
            {
                if (pCount > 0)
                {
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency,
                                            new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, pCurrency),
                                            new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterValue, pCount),
                                            new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterItemName, _eventSource),
                                            new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterItemId, _eventSource));
                }
                else if (pCount < 0)
                {
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency,
                                           new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, pCurrency),
                                           new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterValue, -pCount),
                                            new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterItemName, _eventSource),
                                            new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterItemId, _eventSource));
                }
            }
            catch (Exception _e)
            {
                Debug.LogError("Send event error " + _e.Message);
            }
        }

        /// <summary>
        /// Only runs in the first session. (2, 3) gives "loading_2_s1_3" and (2, 0) gives
        /// "loading_2_s1". Only consecutive repeats are suppressed, so a phase can be logged again
        /// once a different one has been sent.
        /// </summary>
        public static void PreloaderPhase(int pNumber, int pSubNum = 0)
        {
            if (!FirstSession)
                return;
            string _eventName = "loading_" + pNumber + "_s1";

            if (pSubNum > 0)
            {
                _eventName += "_" + pSubNum;
            }

            if (_eventName.Equals(exLoadEvent))
                return;
                
            // Stored before sending, so a send that throws is not retried by an identical next
            // call.
            exLoadEvent = _eventName;

            try
            {
                FirebaseAnalytics.LogEvent(_eventName);
            }
            catch (Exception _e)
            {
                Debug.LogError("Send event error " + _e.Message);
            }
        }
#endregion

#region Helpers

        /// <summary>
        /// Gate for most senders: false when isLegal is false, otherwise true only if a current
        /// player exists, reports IsCurrent() and has finished loading.
        /// </summary>
        static bool IsLogEvent()
        {
            if (!isLegal)
                return false;
            return Player.Current != null && Player.Current.IsCurrent() && Player.Current.Loaded;
        }
#endregion

#region MonoBehaviour

        /// <summary>
        /// Pausing records the time. Resuming after Clocks.UnixTime has advanced by more than 180,
        /// with a loaded player, ends the first session, so later events lose their "_s1" copies;
        /// paused at 1000 and resumed at 1200 gives 200, which qualifies. pauseTime &gt; 0 keeps a
        /// resume without a recorded pause from counting.
        /// </summary>
        void OnApplicationPause(bool _isPaused)
        {
            if (FirstSession)
            {
                if (_isPaused)
                {
                    pauseTime = Clocks.UnixTime;
                }
                else if (pauseTime > 0 && Player.Current != null && Player.Current.Loaded &&
                            (Clocks.UnixTime - pauseTime) > 180)
                {
                    FirstSession = false;
                }
            }
        }

        /// <summary>
        /// Turns arbitrary text into an event-safe name. It trims and upper-cases the text, cuts it
        /// at the first '(' past the start, and turns every character outside A–Z and 0–9 into '_'.
        /// Then it collapses repeated underscores and keeps at most 28 characters. For example, "
        /// t_Intro (Clone)" becomes "T_INTRO_".
        /// </summary>
        static string FireBaseName(string pName)
        {
            var _name = string.Empty;
            pName = pName.Trim().ToUpper();

            var _first = pName.IndexOf('(');
            // Requiring an index above 0 leaves a name that starts with '(' whole instead of
            // cutting it to nothing.
            if (_first > 0)
                pName = pName.Substring(0, _first);

            foreach (var _c in pName)
            {
                if ((_c >= 'A' && _c <= 'Z') || (_c >= '0' && _c <= '9'))
                {
                    _name += _c;
                }
                else
                {
                    _name += "_";
                }
            }

            // Replace works on non-overlapping pairs, so "___" becomes "__" on one pass and needs
            // another; the loop repeats until no pair is found past the first character.
            while (_name.IndexOf("__") > 0)
            {
                _name = _name.Replace("__", "_");
            }

            // Every name built through this helper is capped at 28 characters; longer results keep
            // their first 28.
            if (_name.Length > 28)
            {
                return _name.Substring(0, 28);
            }
            return _name;
        }

        /// <summary>
        /// With isLegal false, Awake still records the instance and FirstSession and survives scene
        /// loads, but returns before any subscription, so only direct calls can send events. The
        /// handlers below are attached once, because only the first instance gets this far.
        /// </summary>
        void Awake()
        {
            if (instance == null)
            {
                isLegal = NativeTools.isLegal;
                instance = this;

                FirstSession = !Player.HaveSaves;

                DontDestroyOnLoad(gameObject);

                if (!isLegal)
                {
                    return;
                }
                // Only on the first load of the current player does it log "load_complete" and,
                // when SocialManager.id is empty, set the friends property to 0. The "remote" user
                // property is set from RemoteConfig.groupID on every load of any player whenever
                // that ID is non-empty.
                Player.OnAfterLoaded += (pPlayer, pIsFirstLoad) =>
                {
                    if (pIsFirstLoad && pPlayer.IsCurrent())
                    {
                        if (!IsLogEvent())
                            return;

                        string eventName = string.Format("load_complete");
                        try
                        {
                            FirebaseAnalytics.LogEvent(eventName, new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                                    new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                                    new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));
                        }
                        catch (Exception _e)
                        {
                            Debug.LogError("Send event error " + _e.Message);
                        }
                        if (string.IsNullOrEmpty(SocialManager.id))
                        {
                            SetUserFriendCount(0);
                        }
                    }
                    if (!string.IsNullOrEmpty(RemoteConfig.groupID))
                    {
                        try
                        {
                            FirebaseAnalytics.SetUserProperty("remote", RemoteConfig.groupID);
                        }
                        catch (Exception _e)
                        {
                            Debug.LogError("Send event error " + _e.Message);
                        }
                    }
                };
                Player.OnLevelUp += (pPlayer) => LevelUp(pPlayer.level);

                // Names the event "STORAGE_UP_<arg2>_<object name or STORAGE>" through
                // FireBaseName, e.g. arg2 3 with a null object gives "STORAGE_UP_3_STORAGE".
                // Values of arg2 above 20 are not logged, and IsLogEvent is not checked here.
                PlayerItems.OnGlobalStorageUp += (arg1, arg2) =>
                {
                    string eventName = FireBaseName(string.Format("STORAGE_UP_{1}_{0}", arg1 == null ? "STORAGE" : arg1.name, arg2));

                    if (arg2 > 20)
                        return;

                    try
                    {
                        FirebaseAnalytics.LogEvent(eventName, new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                            new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                            new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));
                    }
                    catch (Exception _e)
                    {
                        Debug.LogError("Send event error " + _e.Message);
                    }
                };
                // Without a named Stage the name is "t_" plus the tutorial's name. Otherwise it is
                // "t_<GameObject name> <arg2>_<Stage name>", where the space becomes '_'. For
                // example, GameObject "Intro", arg2 2 and stage "Tap" give "T_INTRO_2_TAP".
                TutorialBase.OnGlobalContinueEvent += (arg1, arg2) =>
                {
                    if (!IsLogEvent() || !isTutorial)
                        return;

                    var eventName = string.Empty;

                    if (arg1.Stage == null || string.IsNullOrEmpty(arg1.Stage.name))
                    {
                        eventName = FireBaseName("t_" + arg1.name);
                    }
                    else
                    {
                        eventName = FireBaseName("t_" + arg1.gameObject.name + " " + arg2 + "_" + arg1.Stage.name);
                    }

                    try
                    {
                        FirebaseAnalytics.LogEvent(eventName);

                        if (FirstSession)
                        {
                            // The suffix is added after FireBaseName, so it stays lowercase and
                            // may take the name past 28 characters.
                            FirebaseAnalytics.LogEvent(eventName + "_s1");
                        }
                    }
                    catch (Exception _e)
                    {
                        Debug.LogError("Send event error " + _e.Message);
                    }
                };
                // Builds "end_<pName>_<pStageNum>" without FireBaseName; a negative stage number
                // leaves a trailing underscore, e.g. ("build", -1) gives "end_build_".
                QuestActions.OnGlobalQuestActionEnd += (pName, pStageNum) =>
                {
                    if (!IsLogEvent())
                        return;

                    string eventName = string.Format("end_{0}_{1}", pName, pStageNum >= 0 ? pStageNum.ToString() : string.Empty);

                    try
                    {
                        FirebaseAnalytics.LogEvent(eventName);
                    }
                    catch (Exception _e)
                    {
                        Debug.LogError("Send event error " + _e.Message);
                    }
                };
                // Runs for every item change while a player is loaded; IsLogEvent is checked
                // later, inside CurrencyChange. Currency ids go to CurrencyChange with the
                // matching item name, and experience changes feed the quarter tracking only in the
                // first session.
                PlayerItems.OnGlobalItemsUpdate += (pId, pCount, pObject, pStatisticTag) =>
                {
                    if (Player.Current != null && Player.Current.Loaded)
                    {
                        if (pId == ItemDatabase.instance.bankCurrencyId)
                        {
                            CurrencyChange(ItemDatabase.instance.bankCurrency.name, pCount, pStatisticTag, pObject);
                        }
                        else if (pId == ItemDatabase.instance.basicCurrencyId)
                        {
                            CurrencyChange(ItemDatabase.instance.basicCurrency.name, pCount, pStatisticTag, pObject);
                        }
                        else if (FirstSession && pId == Player.Current.Items.Experience.id)
                        {
                            var _quater = _PlayerExperience.LevelQuater(Player.Current);

                            // A value outside 1..3 is stored without logging, so the next value in
                            // 1..3 differs from it and gets logged. At level 3 the sequence 1, 1,
                            // 2 logs "quater_3_1_s1" and then "quater_3_2_s1".
                            if (_quater > 3 || _quater < 1)
                                lastQuater = _quater;
                            else if (_quater != lastQuater)
                            {
                                lastQuater = _quater;

                                var eventName = string.Format("quater_{0}_{1}_s1", Player.Current.level, _quater);

                                try
                                {
                                    FirebaseAnalytics.LogEvent(eventName,
                                                            new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                                            new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                                            new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()));
                                }
                                catch (Exception _e)
                                {
                                    Debug.LogError("Send event error " + _e.Message);
                                }
                            }
                        }
                    }
                };
                // Logs "COMPLETE_<entity data name>" with the standard parameters plus a "Number"
                // parameter from Entities.GetEntityNo; the bool argument is not used.
                EntityBuilder.OnGlobalBuilt += (pEntity, pBool) =>
                {
                    if (!IsLogEvent())
                        return;

                    var entityNumber = Player.Current.Entities.GetEntityNo(pEntity);
                    string eventName = string.Format("{0}_{1}", StatisticTag.COMPLETE.ToString(), pEntity.EntityData.name);

                    try
                    {
                        FirebaseAnalytics.LogEvent(eventName,
                                                new Firebase.Analytics.Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                                new Firebase.Analytics.Parameter(Player.Current.Items.Coins.Name, Player.Current.Items.Coins.Count.ToString()),
                                                new Firebase.Analytics.Parameter(Player.Current.Items.Gems.Name, Player.Current.Items.Gems.Count.ToString()),
                                                new Firebase.Analytics.Parameter("Number", entityNumber));
                    }
                    catch (Exception _e)
                    {
                        Debug.LogError("Send event error " + _e.Message);
                    }
                };
                // TrackPurchase applies its own IsLogEvent check.
                PlayerItems.OnGlobalPurchased += pGood => TrackPurchase(pGood);
            }
            else
                Destroy(gameObject);
        }
#endregion
    }
}
