/*
 * Connects the game to the Tapjoy SDK. On connect it creates a banner placement and a "Default"
 * offerwall placement, then shows the banner on a countdown in Update. It turns a positive Tapjoy
 * currency balance into bank currency for the current player, at most once per 5 units of
 * Clocks.time. Awake wires SDK and player callbacks and runs HandleConnectSuccess at once if the
 * SDK already reports a connection. Placement and timer state is static and shared with the static
 * ShowBanner and ShowOffers. Balance checks also happen after a resume, after a view closes and
 * every 5 seconds while bannerShowed is set.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using TapjoyUnity;

namespace Mimenia.SDK.Plugins
{
	public class TapjoyMimenia : MonoBehaviour
	{
		[System.NonSerialized]
		public bool isConnected;

		static bool isLegal = true;
		/// <summary>
		/// Countdown to the next banner attempt, starting at 180; -15 is a parked value at which
		/// Update stops counting down.
		/// </summary>
		static float timer = 180f;
		/// <summary>
		/// Interval ShowBanner restarts the countdown with, doubled to 360 when isLegal is true.
		/// </summary>
		static float deltatime = 180f;
		/// <summary>
		/// Set when a banner or the offerwall is shown; while true, Update polls the balance, and
		/// addItems clears it after a payout.
		/// </summary>
		static bool bannerShowed;
		/// <summary>
		/// Seconds left until the next balance poll while bannerShowed is set; reset to 5 after
		/// each poll.
		/// </summary>
		static float checkTimer;
		/// <summary>
		/// Clocks.time of the last payout, used by addItems to keep payouts at least 5 apart.
		/// </summary>
		long lastTimeAdd = 0;

		// Offerwall placement for when you want to show an offerwall
		static TJPlacement place;
		// Placement for display ads when you want to show display ads
		static TJPlacement banner;


		void Awake()
		{
			isLegal = NativeTools.isLegal;

			Tapjoy.OnConnectSuccess += HandleConnectSuccess;
			Tapjoy.OnConnectFailure += HandleConnectFailure;

			Tapjoy.OnGetCurrencyBalanceResponse += OnGetCurrencyBalanceResponseHandler;
			Tapjoy.OnGetCurrencyBalanceResponseFailure += OnGetCurrencyBalanceResponseFailureHandler;
			Tapjoy.OnEarnedCurrency += OnGetCurrencyEarnedHandler;

			Player.OnAfterLoaded += OnGameLoaded;
			Player.OnLevelUp += OnLevelUp;

			if (Tapjoy.IsConnected)
			{
				HandleConnectSuccess ();
			}
		}

		void OnLevelUp(Player pPlayer)
		{
			Tapjoy.SetUserLevel (Player.Current.level);
		}

		void OnGameLoaded(Player pPlayer, bool firstLoad)
		{
			if (pPlayer.IsCurrent ()) {
				Tapjoy.SetUserLevel (Player.Current.level);
			}
		}

		/// <summary>
		/// Removes the five Tapjoy SDK handlers added in Awake.
		/// </summary>
		void OnDestroy()
		{
			Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
			Tapjoy.OnConnectFailure -= HandleConnectFailure;

			Tapjoy.OnGetCurrencyBalanceResponse -= OnGetCurrencyBalanceResponseHandler;
			Tapjoy.OnGetCurrencyBalanceResponseFailure -= OnGetCurrencyBalanceResponseFailureHandler;
			
			Tapjoy.OnEarnedCurrency -= OnGetCurrencyEarnedHandler;
		}

		 /// <summary>
		 /// The banner fires while the timer is between 0 and -10, and ShowBanner then restarts the
		 /// countdown. If a bank bundle was bought while isLegal is true, or the player is below
		 /// level 8, the timer is parked at -15 and no banner is shown until ShowBanner is called
		 /// again.
		 /// </summary>
		 void Update()
		{
			if (bannerShowed)
			{
				checkTimer -= Time.deltaTime;
				if (checkTimer < 0)
				{
					checkTimer = 5;
					Tapjoy.GetCurrencyBalance();
				}
			}

			if (timer < -15f)
				return;
			
			timer -= Time.deltaTime;

			if (timer < 0 && timer > -10)
			{
				if (!string.IsNullOrEmpty(BankBundles.Buyed()) && isLegal)
				{
					timer = -15;
					return;
				} else if (Player.Current.level < 8)
				{
					timer = -15;
					return;
				}
				ShowBanner();
			}
		}

		/// <summary>
		/// Restarts the countdown before anything else, so even a call with no placement or unready
		/// content schedules the next try; unready content is requested for that try.
		/// </summary>
		public static void ShowBanner()
		{
			timer = deltatime;
			if (isLegal)
				timer *= 2;
			
			if (banner == null)
				return;
			if (banner.IsContentReady())
			{
				banner.ShowContent ();
				bannerShowed = true;
			}
			else
				banner.RequestContent ();
		}

		/// <summary>
		/// True only when the offerwall placement exists and has content ready.
		/// </summary>
		public static bool OffersCached {
			get {
				if (place == null)
					return false;

				return place.IsContentReady ();
			}
		}

		/// <summary>
		/// The placement is only created in HandleConnectSuccess, so before a connection this shows
		/// the "no_internet" text. When content is ready it shows the offerwall, requests the next
		/// content at once and starts balance polling. Otherwise it requests content for a later
		/// tap.
		/// </summary>
		public static void ShowOffers()
		{
			if (place == null)
			{
				SoaringText.instance.Init(Language.Get ("no_internet"));
			}
			else if (place.IsContentReady())
			{
				SoaringText.instance.Init ("Ready");
				place.ShowContent ();
				place.RequestContent ();
				bannerShowed = true;
			}
			else
			{
				SoaringText.instance.Init ("Not Ready");
				place.RequestContent ();
			}
		}

		/// <summary>
		/// On resume, StopAllCoroutines cancels any pending lateAsk so only one delayed balance
		/// check is queued, and an unready offerwall is requested again.
		/// </summary>
		void OnApplicationPause(bool p)
		{
			if (!p)
			{
				StopAllCoroutines ();
				StartCoroutine (lateAsk ());
				if (place != null && !place.IsContentReady ()) {
					place.RequestContent ();
				}
			}
		}

		/// <summary>
		/// The balance request answers through OnGetCurrencyBalanceResponseHandler, which leads
		/// back to addItems when the balance is positive.
		/// </summary>
		System.Collections.IEnumerator lateAsk()
		{
			yield return new WaitForSeconds (2f);
			Tapjoy.GetCurrencyBalance ();
		}

		/// <summary>
		/// Within 5 Clocks.time of the previous payout, it only queues another delayed check; the
		/// balance stays on the Tapjoy side, so that check sees it again. Otherwise it spends the
		/// whole balance, e.g. 30, and adds 30 bank currency tagged ADS, shown from the
		/// "Farm_House" entity when one exists.
		/// </summary>
		void addItems(int balance)
		{
			if (Clocks.time - lastTimeAdd < 5) {
				StopAllCoroutines ();
				StartCoroutine (lateAsk ());
			} else {
				lastTimeAdd = Clocks.time;
				Tapjoy.SpendCurrency (balance);
				var _bank = Player.Current.Entities.GetEntity ("Farm_House");
				Player.Current.Items.AddItem (ItemDatabase.instance.bankCurrencyId, balance, 
					_bank != null ? _bank.ViewGameObject : null,
					StatisticTag.ADS, ProcessMethod.Purchase, DisplayType.Normal);
				bannerShowed = false;
			}
		}

		//Callback for get currency event
		void OnGetCurrencyEarnedHandler(string currencyName, int balance)
		{
			if (balance > 0)
			{
				addItems (balance);
			}
		}


		//Callback for get currency response
		void OnGetCurrencyBalanceResponseHandler(string currencyName, int balance)
		{
			if (balance > 0)
			{
				addItems (balance);
			}
		}


		void OnGetCurrencyBalanceResponseFailureHandler(string errorMessage)
		{
		}


		//Callback for successful Tapjoy connect call.
		public void HandleConnectSuccess()
		{
			Tapjoy.GetCurrencyBalance ();

			isConnected = true;
			banner = TJPlacement.CreatePlacement (isLegal ? "Banner" : "Com video");
			banner.RequestContent ();
			place = TJPlacement.CreatePlacement ("Default");
			place.RequestContent ();

			ShowBanner ();
		}


		//Callback for a failed Tapjoy connect call.
		public void HandleConnectFailure()
		{
		}


		//Callback for when a view is about to show.
		public void HandleViewWillOpen(int viewType)
		{
		}


		//Callback for when a view is shown
		public void HandleViewDidOpen(int viewType)
		{
		}


		//Callback for when a view is about to close
		public void HandleViewWillClose(int viewType)
		{
		}


		//Callback for when a view is closed.
		public void HandleViewDidClose(int viewType)
		{
			// Checks the balance after a view closes, so currency earned in it is paid through
			// addItems.
			Tapjoy.GetCurrencyBalance ();
		}
	}
}
