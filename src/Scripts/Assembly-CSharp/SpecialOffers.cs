/*
 * Runs a timed in-app purchase discount. Serialized OfferType entries say which bank bundle is
 * offered, which bundle it is compared against, which payers and levels qualify, and how long the
 * offer lasts. SpecialOffers responds to player load, level-up and purchase events by choosing the
 * first eligible entry and writing its absolute end time into the static offertime. When that
 * offer expires or is bought, it writes the end of a cooldown into timeout. Both values are saved
 * per player under "offers" and restored on load. A throttled Update polls them to end the offer
 * and to refresh the main-interface button.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// One configurable offer. _tag and _baseTag are looked up in BankBundles on every property
    /// read, so no bundle reference is cached here.
    /// </summary>
    [System.Serializable]
    public class OfferType
    {
        public string _tag;
        public string _baseTag;
        /// <summary>
        /// Minimum player level; the entry is skipped while the current level is below it.
        /// </summary>
        public int LevelStart;
        /// <summary>
        /// When set, BankBundles.BuySum must lie between minPays and maxPays inclusive, so 0 and 0
        /// matches only players whose BuySum is 0.
        /// </summary>
        public bool CheckPays;
        public int minPays;
        public int maxPays;
        /// <summary>
        /// Both durations use the same units as Clocks.time. The defaults are written as one hour
        /// for the offer and twelve hours for the cooldown that follows it.
        /// </summary>
        public int offerTime = 60 * 60;
        public long Cooldown = 12 * 60 * 60;

        public VirtualGood myGood
        {
            get
            {
                return BankBundles.getByTag(_tag);
            }
        }
        public VirtualGood baseGood
        {
            get
            {
                return BankBundles.getByTag(_baseTag);
            }
        }

        public int sale
        {
            get
            {
                // Discount relative to baseGood, rounded by Mathf.RoundToInt;
                // UISuperOfferInterface shows it as "-N%".
                return Mathf.RoundToInt(100 - myGood._price / baseGood._price * 100);
            }
        }
    }


    public class SpecialOffers : MonoBehaviour
    {
        public List<OfferType> offers = new List<OfferType>();
        /// <summary>
        /// The offer currently held, or null when none is running.
        /// </summary>
        private OfferType Offer;

        /// <summary>
        /// Absolute Clocks.time values, with -1 meaning unset: timeout is when the cooldown ends
        /// and offertime is when the running offer ends. They are static so ShowOffer and
        /// UISuperOfferInterface can read them.
        /// </summary>
        public static long timeout = -1;
        public static long offertime = -1;

        private static SpecialOffers instance;

        /// <summary>
        /// Time left until Update does work again; it counts down by Time.deltaTime.
        /// </summary>
        float _tm = -1;
        private void Start()
        {
            // The static ShowOffer and ReFreshUI dereference instance, so they depend on Start
            // having run.
            instance = this;

            Player.OnLoaded += OnPlayerLoad;
            Player.OnLevelUp += LevelUp;
            PlayerItems.OnGlobalPurchased += OnGlobalPurchased;

            // Registers Save and Load under "offers" so both timers persist per player.
            PlayerData.SerializationSubscribe("offers", Save, Load);

            ReFreshUI();
        }

        private void OnDestroy()
        {
            Player.OnLevelUp -= LevelUp;
            Player.OnLoaded -= OnPlayerLoad;
            PlayerItems.OnGlobalPurchased -= OnGlobalPurchased;
        }

        private void OnGlobalPurchased(VirtualGood pGood)
        {
            // Buying the offered bundle ends the offer at once and starts its cooldown.
            if (active && pGood.Equals(Offer.myGood))
                StopOffer();
        }

        private void OnPlayerLoad(Player pPlayer, bool arg2)
        {
            RefreshOffers(pPlayer.IsCurrent());
        }

        public void LevelUp(Player pPlayer)
        {
            RefreshOffers(pPlayer.IsCurrent());
        }

        public static void ShowOffer()
        {
            // Opens the offer window when active; otherwise it only refreshes the button, which
            // hides it for a stale offer.
            if (instance.active)
                GUIManager.Instance.GetWindow<UISuperOfferInterface>().Show(instance.Offer);
            else
                ReFreshUI();
        }

        void Update()
        {
            if (_tm > 0)
            {
                _tm -= Time.deltaTime;
                return;
            }

            // While an offer is held, checks every 0.5: it ends the offer once offertime has
            // passed, and otherwise pushes the remaining time to the main interface.
            if (Offer != null)
            {
                _tm = 0.5f;
                if (offertime < Clocks.time)
                    StopOffer();
                else
                    UIMainInterface.MainInterface.UpdateOfferTime(offertime - Clocks.time);

                return;
            }
            // With a cooldown recorded, retries selection every 2. RefreshOffers ignores the call
            // until Clocks.time passes timeout.
            if (timeout > 0)
            {
                _tm = 2;
                RefreshOffers(Player.Current.IsCurrent());
                return;
            }

            // Reached with no offer and no positive timeout. New offers then come from the load
            // and level-up events, so Update waits a long interval.
            if (timeout > Clocks.time)
                _tm = Clocks.time - timeout;
            else
                _tm = 1000;
        }

        private void StopOffer()
        {
            if (Offer != null)
            {
                offertime = -1;
                // The cooldown runs from the moment the offer stops. Stopping at time 1000 with
                // the default Cooldown of 43200 sets timeout to 44200.
                timeout = Clocks.time + Offer.Cooldown;
                Offer = null;
            }

            ReFreshUI();
            _tm = 0.5f;
        }


        private void RefreshOffers(bool pIsOn)
        {
            // Selects only when the cooldown has passed (timeout of -1 passes), no offer is active
            // and the player is current. Entries are tested in list order, and the first one that
            // passes all checks is kept in Offer.
            if (timeout < Clocks.time && !active && pIsOn)
            {
                int sum = BankBundles.BuySum;
                int level = Player.Current.level;

                Offer = null;
                for (int i = 0; i < offers.Count; i++)
                {
                    Offer = offers[i];

                    if (Offer != null && Offer.CheckPays)
                        if (sum < Offer.minPays)
                        {
                            Offer = null;
                            continue;
                        }
                        else
                        if (sum > Offer.maxPays)
                        {
                            Offer = null;
                            continue;
                        }

                    if (Offer != null && Offer.LevelStart > level)
                    {
                        Offer = null;
                        continue;
                    }

                    if (Offer != null && timeout > 0 && Clocks.time < timeout)
                    {
                        Offer = null;
                        continue;
                    }

                    if (Offer != null)
                        break;
                }

                // active is read before StartOffer sets the end time. A restored offer whose saved
                // offertime has not expired is already active and gets no pop-up. A fresh one is
                // shown through the GUI queue after a delay of 7.
                if (Offer != null)
                {
                    if (!active)
                        Extensions.CallTimeout(this, () => GUIManager.Instance.CallInQueue(ShowOffer, false), 7);

                    StartOffer(Offer);
                }


            }

            ReFreshUI();
            _tm = 0.5f;
        }

        private void StartOffer(OfferType pOffer)
        {
            // An unexpired saved end time is kept, so reloading resumes the same countdown instead
            // of restarting it. Clearing timeout marks the cooldown as over.
            if (offertime < Clocks.time)
                offertime = Clocks.time + pOffer.offerTime;
            timeout = -1;
            ReFreshUI();
        }

        static void ReFreshUI()
        {
            // The button is shown only when an offer is active and the player is current.
            UIMainInterface.MainInterface.RefreshOfferButton(instance.active && Player.Current.IsCurrent());
        }

        /// <summary>
        /// True only when an offer is held, its end time has not passed and no cooldown lies in the
        /// future.
        /// </summary>
        bool active
        {
            get
            {
                if (Offer == null)
                    return false;

                if (offertime < Clocks.time)
                    return false;
                if (timeout > Clocks.time)
                    return false;

                return true;
            }
        }

        private JsonObject Save(Player pPlayer)
        {
            JsonObject json = null;

            // Returns null for non-current players. Only positive stamps are written, so a missing
            // key loads back as -1.
            if (pPlayer.IsCurrent())
            {
                json = new JsonObject();

                if (timeout > 0)
                    json.Add("to", timeout);

                if (offertime > 0)
                    json.Add("ot", offertime);

            }
            return json;
        }

        private void Load(Player pPlayer, JsonObject _data)
        {
            if (pPlayer.IsCurrent())
            {
                // Without saved data both timers reset, leaving no offer and no cooldown.
                if (_data == null)
                {
                    offertime = -1;
                    timeout = -1;
                }
                else
                {
                    if (_data.ContainsKey("ot"))
                        offertime = JSONHelper.Get(_data, "ot", (long)0);
                    else
                        offertime = -1;

                    if (_data.ContainsKey("to"))
                        timeout = JSONHelper.Get(_data, "to", (long)0);
                    else
                        timeout = -1;
                }

                // Load always reruns selection as current, so a restored offer resumes or a new
                // one is chosen.
                RefreshOffers(true);
            }
        }
    }
}
