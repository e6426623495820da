/*
 * Charges the current player an item price, opening shop windows when the player can't afford it.
 * A price of a single gem item is taken straight from gems. Otherwise, the full price is removed
 * when everything is owned. If coins are short, the coin bank opens. For any other shortage, a
 * window offers to cover the missing items with gems. Gem spends in Pay and PurchaseShortage call
 * DoPay, which raises DidPaid for half a second on a coroutine run by the current player. Results
 * are reported through the optional accept and decline callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Networking;

using UnityEngine;

public static class Payment
{
	public delegate void EventHandler ();

	private static Coroutine payment;
	private static GUIManager gui { get { return GUIManager.Instance; } }

	public static bool DidPaid
	{
		get; private set;
	}

	public static void DoPay ()
	{
		DidPaid = true;

		// The previous timer is stopped, so back-to-back spends keep DidPaid true until 0.5 s
		// after the last one.
		if (payment != null)
			Player.Current.StopCoroutine (payment);
		payment = Player.Current.StartCoroutine (PayTimeout ());
	}

	static IEnumerator PayTimeout ()
	{
		yield return new WaitForSeconds (0.5f);
		DidPaid = false;
		payment = null;
	}

	public static void Pay (Item item, StatisticTag pStatisticTag, EventHandler payAcceptedFunc, EventHandler payDeclinedFunc, GameObject obj, IFriendHelpTarget helpTarget = null, QuestInfo pQuest = null, RequestState requestState = RequestState.None)
	{
		PlayerItems playerItems = Player.Current.Items;

		// Gem items are handled here. Any other item is wrapped in a list and handed to the list
		// overload.
		if (item.id == playerItems.Gems.id)
		{
			List<Item> consume = new List<Item>{item};

			if (Player.Current.Items.CanRemoveItems(consume))
			{
				Player.Current.Items.RemoveItems(consume, obj, pStatisticTag);
				DoPay ();

				if (payAcceptedFunc != null)
					payAcceptedFunc ();
			}
			else
			{
				UIBank.ShowPage(Player.Current.Items.Gems.id, pStatisticTag);

				if (payDeclinedFunc != null)
					payDeclinedFunc ();
			}
		}
		else
		{
			List<Item> param = new List<Item>{item};
			Pay (param, pStatisticTag, payAcceptedFunc, payDeclinedFunc, obj, helpTarget, pQuest, requestState);
		}
	}

	public static void Pay (IList<Item> price, StatisticTag pStatisticTag, EventHandler payAcceptedFunc, EventHandler payDeclinedFunc, GameObject obj, IFriendHelpTarget helpTarget = null, QuestInfo pQuest = null, RequestState requestState = RequestState.None)
	{
		// A one-entry gem price is spent directly without the shortage window. If gems are short,
		// the gem bank opens and the decline callback fires.
		if (price.Count == 1)
		{
			Item item = price[0];
            PlayerItems playerItems = Player.Current.Items;

			if (item.id == playerItems.Gems.id)
			{
                List<Item> consume = new List<Item>{item};

				if (Player.Current.Items.CanRemoveItems(consume))
				{
					Player.Current.Items.RemoveItems(consume, obj, pStatisticTag);
					DoPay ();

					if (payAcceptedFunc != null)
						payAcceptedFunc ();
				}
				else
				{
					UIBank.ShowPage(Player.Current.Items.Gems.id, pStatisticTag);

					if (payDeclinedFunc != null)
						payDeclinedFunc ();
				}

				return;
			}
		}

		List<Item> resourceShortage = GetResourceShortage(price);

		//if we don't need to buy something
		if (resourceShortage.Count == 0)
		{
			// DoPay is not called on this path, so DidPaid is not raised when only owned resources
			// are spent.
			Player.Current.Items.RemoveItems(price, obj, pStatisticTag);
			if (payAcceptedFunc != null)
				payAcceptedFunc();
		}
		else
		{
			//if we are missing coins
			bool doSell = false;
			// Missing coins take precedence. If coins are among the shortages, the coin bank opens
			// instead of a gem offer, even when other items are also short.
			foreach (Item shortItem in resourceShortage)
				if (shortItem.id == Player.Current.Items.Coins.id)
				{
					doSell = true;
					break;
				}

			if (doSell)
			{
				UIBank.ShowPage(Player.Current.Items.Coins.id, pStatisticTag);
				if (payDeclinedFunc != null)
					payDeclinedFunc();
				return;
			}
			else
			{
				int gemId 		= Player.Current.Items.Gems.id;
				// The gem price is fixed when the window is set up. The confirm callback charges
				// this amount but checks the gem balance at click time.
				int gemPrice 	= GetHardPrice(resourceShortage);
				UINeedResourcesInterface w = gui.GetWindow<UINeedResourcesInterface>();

				w.Set(resourceShortage, gemPrice, () =>
				{
                    List<Item> consume = new List<Item>{new Item(gemId, gemPrice)};

					if (Player.Current.Items.CanRemoveItems(consume))
					{
						DoPay();
						Player.Current.Items.RemoveItems(consume, obj, pStatisticTag);
				        // The private RemoveItems takes each item only up to what is held, because
				        // the missing part was covered by gems. For example, with a price of 10 of
				        // an item and 6 owned, it removes 6.
				        RemoveItems(price, obj, pStatisticTag);

						w.Close(false);

						if (payAcceptedFunc != null)
							payAcceptedFunc();
					}
					else
					{
						UIBank.ShowPage(Player.Current.Items.Gems.id, pStatisticTag);

						if (payDeclinedFunc != null)
							payDeclinedFunc();
					}
				}, payDeclinedFunc, pStatisticTag, obj, helpTarget, pQuest, requestState);

				w.Open();
			}
		}
	}

	/// <summary>
	/// Unlike Pay, this only buys the missing amounts. After paying gems, the shortage is added to
	/// the inventory without display, and the requested items are not removed.
	/// </summary>
	public static void PurchaseShortage(List<Item> items, StatisticTag pStatisticTag, EventHandler payAcceptedFunc, EventHandler payDeclinedFunc, GameObject obj)
	{
		List<Item> shortage = GetResourceShortage(items);

		if (shortage.Count == 0)
		{
			if (payAcceptedFunc != null)
				payAcceptedFunc();
		}
		else
		{
			UINeedResourcesInterface w = gui.GetWindow<UINeedResourcesInterface>();

			int gemPrice 	= GetHardPrice(shortage);

			w.Set(shortage, gemPrice, () =>
			{
				int gemId 		= Player.Current.Items.Gems.id;

                List<Item> consume = new List<Item>{new Item(gemId, gemPrice)};

				if (Player.Current.Items.CanRemoveItems(consume))
				{
					DoPay();
					Player.Current.Items.RemoveItems(consume, obj, pStatisticTag);
					Player.Current.Items.AddItems(shortage, null, pStatisticTag, ProcessMethod.NoCheck, DisplayType.Hidden);

					w.Close(false);

					if (payAcceptedFunc != null)
						payAcceptedFunc();
				}
				else
				{
					UIBank.ShowPage(Player.Current.Items.Gems.id, pStatisticTag);

					if (payDeclinedFunc != null)
						payDeclinedFunc();
				}
			}, payDeclinedFunc, pStatisticTag, obj, null, null, RequestState.None);

			w.Open();
		}
	}

	/// <summary>
	/// Returns one item per price entry the player lacks, with a count equal to the deficit. For
	/// example, a price of 5 coins with 3 owned yields 2 coins. Entries sharing an id are each
	/// compared against the same owned count.
	/// </summary>
	static List<Item> GetResourceShortage(IList<Item> price)
	{
		List<Item> shortage = new List<Item>();
		for (int i = 0; i < price.Count; ++i)
		{
			int differnece = price[i].Count - Player.Current.Items.ItemCount(price[i].id);
			if (differnece > 0)
				shortage.Add(new Item(price[i].id, differnece));
		}

		return shortage;
	}

	public static int GetHardPrice(List<Item> items)
	{
		int price = 0;
		foreach (Item item in items)
			price += GetHardPrice(item);

		return price;
	}

	public static int GetHardPrice(Item item)
	{
		// A null item or one without data costs nothing.
		if(item == null || item.Data == null) return 0;

		int real = 0;

		// For categories at or above Long, the gem price is at least the item count. Otherwise it
		// is only the GamePricing conversion of count times basic price, whichever is larger.
		if (item.Category >= ItemCategory.Long)
			real = item.Count;

		return Mathf.Max (GamePricing.CoinPrice(item.Count * item.Data.BasicPrice), real);
	}

	public static int GetShortageHardPrice(List<Item> items)
	{
		List<Item> shortage = GetResourceShortage(items);
		return GetHardPrice(shortage);
	}

	static void RemoveItems(IList<Item> items, GameObject pObj, StatisticTag pStatisticTag)
	{
		for (int i = 0; i < items.Count; ++i)
		{
			// A difference of zero or less means enough is held, so the full count is removed.
			// Otherwise everything held of that item is removed.
			int difference = items[i].Count - Player.Current.Items.ItemCount(items[i].id);
			if (difference <= 0)
				Player.Current.Items.RemoveItems(new List<Item>{new Item(items[i].id, items[i].Count)}, pObj, pStatisticTag);
			else
				Player.Current.Items.RemoveItems(new List<Item>{new Item(items[i].id, Player.Current.Items.ItemCount(items[i].id))}, pObj, pStatisticTag);
		}
	}
}
