/*
 * Runs a festival market: it keeps a restockable list of items the player can buy at a markup, and
 * lets the player sell items whose marked-down value builds up as a pending coin reward. That
 * reward becomes claimable after a wait computed from its size and the player level. Selling adds
 * to RewardCount and calls StartFestival, which sets NextAvailable, queues a job on the festival
 * entity and starts a one-second polling coroutine that raises OnAvailable. The list, bought
 * flags, wait end and reward are saved and restored through PlayerData under SaveKey. Restock
 * hours regenerate the list on save, on load and from a polling coroutine, and the live instance
 * is published through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Mimenia;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Entities;

public class FestivalManager : MonoBehaviour {
	/// <summary>
	/// Shop entry that also records whether it was bought; the flag round-trips through Serialize
	/// and the JSON constructor under the key "b", so a saved list keeps its bought marks.
	/// </summary>
	public class ItemFlagged : Item {
		public bool IsBought;

		public ItemFlagged(int id, int pCount) : base(id, pCount) {
		}

		public ItemFlagged(Item _item) : base(_item) {
		}

		public ItemFlagged(ItemData _data, int _count) : base(_data, _count) {
		}

		public ItemFlagged(JsonObject jData) : base(jData) {
			IsBought = JSONHelper.Get<bool>(jData, "b");
		}

		public override JsonObject Serialize() {
			var ret = base.Serialize();
			ret["b"] = IsBought;
			return ret;
		}
	}

	/// <summary>
	/// Outcome of CanBuy, checked in this order: the entry must be in Items, then there must be
	/// room for it, then there must be enough currency for its buy price.
	/// </summary>
	public enum Result {
		Success,
		NotInTheList,
		NotEnoughSpace,
		NotEnoughMoney,
	}

	[Tooltip("Ключ для сохранения.")]
	public string SaveKey = "festival";
	[Tooltip("Количество предметов, которые можно купить")]
	public int SellItemsCount = 4;
	[Tooltip("Максимальное количество предметов, которые можно продать.")]
	public int MaxBuyItemsCount = 4;

	[Tooltip("Уровень, с которого будет доступен фестиваль")]
	public int Level = 1;

	[SerializeField, Tooltip("Коэффициент покупки предмета")]
	private float buyKoef = 1.1f;
	[SerializeField, Tooltip("Коэффициент продажи предмета")]
	private float sellKoef = 0.9f;
	[SerializeField, Tooltip("Коэффициент покупки инструмента")]
	private float toolBuyKoef = 5f;
	[SerializeField, Tooltip("Коэффициент продажи инструмента")]
	private float toolSellKoef = 4f;

	/// <summary>
	/// Evaluated in GetWaitTimeForReward, whose int result is used as seconds: with p = 100 and l =
	/// 5, round(100 / 1.5) = 67, and 67 * 30 gives 2010 seconds.
	/// </summary>
	[Tooltip("Формула для нахождения времени продажи загруженных товаров. p - общая выручка с продажи товаров, l - уровень игрока")]
	public Expression WaitTime = new Expression("round(p / (1 + 0.1 * l)) * 30");
	[Tooltip("Товары, которые будут включены в список при первой генерации")]
	public Item[] FirstGenerationItems;
	[Tooltip("Часы обновления товаров")]
	public int[] RestockHours;
	[Tooltip("количество рубинов для ускорения")]
	public int SpeedPrice = 5;

	/// <summary>
	/// Moment the pending reward becomes claimable; it is saved under "t" only while still in the
	/// future, and a load without that key resets it to now.
	/// </summary>
	public DateTime NextAvailable = DateTime.Now;
	protected List<ItemFlagged> items;
	private Coroutine routine;
	private int closestHour;

	/// <summary>
	/// Cleared once the first list, which includes FirstGenerationItems, has been built; it
	/// persists through the presence of the "isfirst" key, so the starter items appear once per
	/// save.
	/// </summary>
	private bool isFirst = true;

	static public FestivalManager Instance{ get; set; }

	public List<ItemFlagged> Items {
		// Created lazily with SellItemsCount as its capacity, so callers never get null.
		get { return items ?? (items = new List<ItemFlagged>(SellItemsCount)); }
	}

	public bool IsAvailable {
		// Both the repaired festival quest and an idle festival entity are required; when either
		// is missing, Sell still takes the items and adds to RewardCount but no wait starts.
		get { return Player.Current.Quests.FestivalIsRepaired && !Festival.Instance.FestivalEntity.GotJob(); }
	}

	public static event Action OnFestivalStart;

	private void StartFestival() {
		if (IsAvailable) {
			// The wait is computed from the whole RewardCount, which includes any earlier
			// unclaimed reward and not just the items sold in this call.
			NextAvailable = DateTime.Now.AddSeconds(GetWaitTimeForReward());
			ComponentJobQueueData zData = Festival.Instance.FestivalEntityBase.GetData<ComponentJobQueueData>();
			zData.AddJob(GetWaitTimeForReward());
			StartTimer();

			if (OnFestivalStart != null)
				OnFestivalStart.Execute();
		}
	}

	/// <summary>
	/// Estimates the wait for a prospective sale by summing each item's sell price and feeding the
	/// total to the WaitTime formula, clamped to at least one second.
	/// </summary>
	public int GetWaitTime(IList<Item> _items) {
		int _totalCost = 0;
		for (int i = _items.Count - 1; i >= 0; i--)
			_totalCost += (int)GetSellPrice(_items[i]).Count;
		return GetWaitTimeForReward(_totalCost);
	}

	private int GetWaitTimeForReward() {
		return GetWaitTimeForReward(RewardCount);
	}

	private int GetWaitTimeForReward(int cost) {
		var ret = (int)WaitTime.Evaluate(
			new Expression.Arg("p", cost),
			new Expression.Arg("l", Player.Current.level)
		);
		return Mathf.Max(1, ret);
	}

	public bool IsPendingReward {
		get { return RewardCount > 0; }
	}

	public int RewardCount {
		get;
		set;
	}

	private void StartTimer() {
		// The null check keeps a second Timer from starting while one is already polling.
		if (NextAvailable > DateTime.Now && routine == null)
			routine = StartCoroutine(Timer());
	}

	private IEnumerator Timer() {
		var waiter = new WaitForSeconds(1f);
		// Polling once a second means a change to NextAvailable takes effect within a second.
		while (NextAvailable > DateTime.Now)
			yield return waiter;

		// routine is cleared before OnAvailable fires, so a handler can start a new timer.
		routine = null;
		OnAvailable.Execute();
	}

	public event Action OnAvailable;

	/// <summary>
	/// Per-category cap: 0 for null input or category None, 5 for resources and 3 for everything
	/// else.
	/// </summary>
	public int GetMaxBuyCount(ItemData _item) {
		if (_item == null)
			return 0;
		switch (_item.Category) {
		case ItemCategory.None:
			return 0;
		case ItemCategory.Resource:
			return 5;
		default:
			return 3;
		}
	}

	/// <summary>
	/// Stock size for one generated entry, where 0 excludes the item: null, no recipe, a recipe
	/// above the player level, weightless, or category None or Currency. Tools and resources get 1.
	/// Other items get 1 more for every 3 levels the player is above the recipe, up to 5, so player
	/// level 10 and recipe level 4 give 1 + 6 / 3 = 3.
	/// </summary>
	protected int GetSellCount(ItemData _item) {
		if (_item == null || _item.Recipe == null || _item.Recipe.Level > Player.Current.level || _item.Weightless)
			return 0;
		switch (_item.Category) {
		case ItemCategory.None:
		case ItemCategory.Currency:
			return 0;
		case ItemCategory.Tool:
		case ItemCategory.Resource:
			return 1;
		default:
			return Mathf.Min(5, 1 + (Player.Current.level - _item.Recipe.Level) / 3);
		}
	}

	/// <summary>
	/// Cost in basic currency is BasicPrice times the buy factor (toolBuyKoef for tools) times the
	/// count, rounded, and never below the count or 1. BasicPrice 10 and count 3 give 33, or 150
	/// for a tool.
	/// </summary>
	public Item GetBuyPrice(Item _item) {
		return new Item(
			ItemDatabase.instance.basicCurrencyId,
			Mathf.Max(
				1,
				Mathf.RoundToInt(_item.Data.BasicPrice * (_item.Category == ItemCategory.Tool ? toolBuyKoef : buyKoef) * (int)_item.Count),
				(int)_item.Count
			)
		);
	}

	/// <summary>
	/// Same rule with the sell factors: BasicPrice 10 and count 3 give 27, or 120 for a tool.
	/// </summary>
	public Item GetSellPrice(Item _item) {
		return new Item(
			ItemDatabase.instance.basicCurrencyId,
			Mathf.Max(
				1,
				Mathf.RoundToInt(_item.Data.BasicPrice * (_item.Category == ItemCategory.Tool ? toolSellKoef : sellKoef) * (int)_item.Count),
				(int)_item.Count
			)
		);
	}

	public Result CanBuy(ItemFlagged _item) {
		if (!Items.Contains(_item))
			return Result.NotInTheList;

		Item sellItem = GetBuyPrice(_item);
		// Space is checked before money, so a full storage reports NotEnoughSpace even when coins
		// are also short.
		if (!Player.Current.Items.CanAddItem(_item.id, (int)_item.Count, ProcessMethod.Reject))
			return Result.NotEnoughSpace;
		if (!Player.Current.Items.CanRemoveItem(sellItem))
			return Result.NotEnoughMoney;
		return Result.Success;
	}

	public bool Buy(ItemFlagged _item, bool _forced = false) {
		Item sellItem = GetBuyPrice(_item);

		// Unless forced, a failing check is handled here. Short money opens Payment.Pay with a
		// callback that re-enters Buy forced, skipping these checks, and short space opens the
		// storage extension UI.
		if (!_forced) {
			switch (CanBuy(_item)) {
			case Result.NotEnoughMoney:
				Payment.Pay(
					sellItem,
					Mimenia.SDK.Plugins.StatisticTag.Festival,
					()=>Buy(_item, true),
					null,
					Festival.Instance.gameObject
				);
				return false;
			case Result.NotEnoughSpace:
				UIExtendStorageInterface.Show();
				return false;
			case Result.NotInTheList:
				return false;
			}
		}
		// The item is added before the price is taken, and IsBought is set only after both.
		Player.Current.Items.AddItem(_item, Festival.Instance.gameObject, Mimenia.SDK.Plugins.StatisticTag.Festival, ProcessMethod.Reject);
		Player.Current.Items.RemoveItem(sellItem, (int)sellItem.Count, Festival.Instance.gameObject, Mimenia.SDK.Plugins.StatisticTag.Festival);
		_item.IsBought = true;
		return true;
	}

	public bool CanSell(Item _item) {
		return Player.Current.Items.CanRemoveItem(_item);
	}

	public bool CanSell(IList<Item> _item) {
		if (_item.Count == 0)
			return false;
		List<Item> _items = PlayerItems.AddItemsToListWithoutDuplicates(_item, null);
		foreach (var item in _items)
			if (!CanSell(item))
				return false;
		return true;
	}

	public bool Sell(IList<Item> _items, bool _forced = false) {
		if (!_forced && !CanSell(_items))
			return false;
		// Each item's sell price is computed before the item is removed and is added to
		// RewardCount; StartFestival then begins the wait for the new total.
		foreach (Item item in _items) {
			Item price = GetSellPrice(item);
			Player.Current.Items.RemoveItem(item, Festival.Instance.gameObject, Mimenia.SDK.Plugins.StatisticTag.FestivalSell);
			RewardCount += (int)price.Count;
		}
		StartFestival();
		return true;
	}

	/// <summary>
	/// Grants an arbitrary item under the Internal tag and, unlike the parameterless overload,
	/// leaves RewardCount alone.
	/// </summary>
	public bool GetReward(Item _item) {
		if (!Player.Current.Items.AddItem(_item, gameObject, Mimenia.SDK.Plugins.StatisticTag.Internal, ProcessMethod.Guaranteed))
			return false;
		return true;
	}

	public bool GetReward() {
		// Pays out RewardCount as coins; RewardCount is zeroed only when AddItem succeeds, so a
		// failed grant leaves the reward claimable.
		Item _item = new Item(Player.Current.Items.Coins.id, RewardCount);
		if (!Player.Current.Items.AddItem(_item, Festival.Instance.gameObject, Mimenia.SDK.Plugins.StatisticTag.FestivalReward, ProcessMethod.Guaranteed))
			return false;
		RewardCount = 0;
		return true;
	}

	public void SpeedUp() {
		// Returns if the wait is already over. Otherwise it ends the wait now and, if the timer
		// coroutine was running, stops it and raises OnAvailable directly, because Timer no longer
		// will.
		if (NextAvailable < DateTime.Now)
			return;
		NextAvailable = DateTime.Now;
		if (routine != null) {
			StopCoroutine(routine);
			routine = null;
			OnAvailable.Execute();
		}
	}

	public void GenerateItems() {
		// Rebuilds the list up to SellItemsCount. Starter items come first, on the first call
		// only, then one random Notch item, then random non-tool items with a positive sell count,
		// each drawn at most once, until the list is full or the pool runs out.
		Items.Clear();
		if (isFirst) {
			isFirst = false;
			foreach (var item in FirstGenerationItems)
				AddItem(new ItemFlagged(item));
		}

		ItemData _notchItem = ItemDatabase.instance.getByCategory(ItemCategory.Notch).GetRandom() as ItemData;

		AddItem(new ItemFlagged(_notchItem, GetSellCount(_notchItem)));

        List<Item> lItems = new List<Item>(ItemDatabase.instance.entries.Count);
		foreach (ItemData item in ItemDatabase.instance.entries) {
			int count = GetSellCount(item);
			if (count > 0 && item.Category != ItemCategory.Tool)
				lItems.Add(new Item(item, count));
		}
		while (Items.Count < SellItemsCount) {
			Item item = lItems.GetRandom();
			if (item == null)
				break;
			lItems.Remove(item);
			if (!AddItem(new ItemFlagged(item)))
				break;
		}
	}

	private bool AddItem(ItemFlagged _item) {
		// Enforces the SellItemsCount cap; a false return stops the fill loop in GenerateItems.
		if (Items.Count >= SellItemsCount)
			return false;
		Items.Add(_item);
		return true;
	}

	private JsonObject OnSerialize(Player _player) {
		// Nothing is written for other players or below the unlock level.
		if (!_player.IsCurrent() || _player.level < Level)
			return null;
		var ret = new JsonObject();
		if (NextAvailable > DateTime.Now)
			ret["t"] = NextAvailable.ToBinary();

		// If a restock hour has been reached, the list is regenerated before it is saved.
		foreach (int _hour in RestockHours) {
			if (_player.IsTimeReachedNow(_hour)) {
				GenerateItems();
				break;
			}
		}

		if (items != null && items.Count > 0) {
			var _itemsList = new JsonArray(items.Count);
			foreach (Item _item in items)
				_itemsList.Add(_item.Serialize());
			ret["g"] = _itemsList;
		}
		ret["r"] = RewardCount;
		// The key is written only once the first generation is done; OnDeserialize checks only
		// whether it is present.
		if (!isFirst)
			ret["isfirst"] = isFirst;
		return ret;
	}

	private void OnDeserialize(Player _player, JsonObject _jsonObject) {
		if (!_player.IsCurrent())
			return;
		// Any running timer is stopped first, so the restored NextAvailable drives a fresh one
		// through TryCall.
		if (routine != null) {
			StopCoroutine(routine);
			routine = null;
		}

		NextAvailable = _jsonObject != null && _jsonObject.ContainsKey("t")
			? DateTime.FromBinary(JSONHelper.Get<long>(_jsonObject, "t"))
			: DateTime.Now;
		// Below the unlock level, only NextAvailable is restored.
		if (_player.level < Level)
			return;
		
		if (_jsonObject != null && _jsonObject.ContainsKey("isfirst"))
			isFirst = false;

		JsonArray _itemsList;
		bool _restock = false;
		// A restock hour reached while offline replaces the saved list with a new one; otherwise
		// the saved list is restored, bought flags included.
		foreach (int _hour in RestockHours) {
			if (_player.IsTimeReachedOffline(_hour)) {
				_restock = true;
				break;
			}
		}

		if (!_restock && _jsonObject != null) {
			Items.Clear();
			_itemsList = JSONHelper.Get<JsonArray>(_jsonObject, "g");
			if (_itemsList != null) {
				foreach (JsonObject _itemSerialized in _itemsList) {
					Items.Add(new ItemFlagged(_itemSerialized));
				}
			}
		} else {
			GenerateItems();
		}
		RewardCount = JSONHelper.Get<int>(_jsonObject, "r");
		TryCall();
		closestHour = Clocks.GetClosestHour(Instance.RestockHours);

		// RefreshImport, which tracks the upcoming restock hour, starts only once the festival is
		// repaired.
		if (Player.Current.Quests.FestivalIsRepaired)
			StartCoroutine(RefreshImport(closestHour));
	}

	private void TryCall() {
		// Resumes the timer while the wait is still running; otherwise it makes sure a list exists
		// and raises OnAvailable at once.
		if (NextAvailable > DateTime.Now) {
			StartTimer();
		} else {
			if (Items == null || Items.Count == 0)
				GenerateItems();
			OnAvailable.Execute();
		}
	}

	private void Awake() {
		Instance = this;
		if (!string.IsNullOrEmpty(SaveKey))
			PlayerData.SerializationSubscribe<JsonObject>(SaveKey, OnSerialize, OnDeserialize);
		OnAvailable.Execute();

		// Only the exact unlock level triggers this, so the list is built when the festival opens
		// and not on later level-ups.
		Player.OnLevelUp += _player => {
			if (_player.level == Level) {
				GenerateItems();
				TryCall();
			}
		};
	}

	/// <summary>
	/// Checks once a second whether the tracked restock hour has been reached. When it has, the
	/// list is regenerated and tracking moves to the next closest hour. The loop runs until the
	/// coroutine is stopped or the object is destroyed.
	/// </summary>
	public IEnumerator RefreshImport(int closestHour) {
		WaitForSeconds sec = new WaitForSeconds(1);
		while (true) {
			if (Player.Current.IsTimeReachedNow(closestHour)) {
				GenerateItems();
				closestHour = Clocks.GetClosestHour(RestockHours);
			}
			yield return sec;
		}
	}

	private void OnDestroy() {
		// Undoes the subscription made in Awake.
		if (!string.IsNullOrEmpty(SaveKey))
			PlayerData.SerializationUnsubscribe(SaveKey);
	}
}
