/*
 * Keeps one player's item counts, storage capacity and upgrade level, and the set of item ids ever
 * shown, and saves them as JSON through Serialize and Deserialize. Adds and removals are checked
 * against Size and MaxCapacity and then pass through OnItemsUpdate. OnItemsUpdate fires the
 * instance and static events, and either raises the visual end event at once or buffers it while
 * the static effect delay is on. Deserialize must run before AddItem, since it allocates
 * shownItems. Start builds a per-id total of counts asked for by the player's IItemRequester
 * components, rebuilt whenever one of them signals an update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Object = System.Object;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.IAP;

namespace Mimenia.SDK.Items
{
	[PlayerStoredMainOnly]
	public class PlayerItems : PlayerStored
	{
		public const string NameShort = "it";
		public const string NameFull = "Items";
		public static event Action<int, int, GameObject, StatisticTag> OnGlobalItemsUpdate;
		public static event Action<GameObject, int> OnGlobalStorageUp;
		public static Action<VirtualGood> OnGlobalPurchased = null;

		[Serializable]
		public class UpgradeItemsLevel
		{
			public int Level;
			public List<Item> UpgradeItems = new List<Item>();
		}

		public interface IItemRequester
		{
			event Action OnUpdate;
			int GetItemRequested(int _itemId);
		}

		#region Storage handle
		public int StorageLevel => storageLevel;
		public int Size
		{
			// Capacity grows linearly with level: with defaultSize 60 and bonusSize 20, level 2
			// gives 60 + 20 * 2 = 100.
			get => defaultSize + bonusSize * storageLevel;
		}
		public int NextSize
		{
			get => defaultSize + bonusSize * (storageLevel + 1);
		}

		/// <summary>
		/// Uses the entry whose Level equals the current storageLevel. When none matches, the first
		/// entry's items are scaled as 1 + count * level, so a count of 5 at level 3 costs 16.
		/// Returns new Item objects rather than the configured entries.
		/// </summary>
		public List<Item> UpgradePrice()
		{
			List<Item> price = new List<Item>();
			var levelUpgrade = storageUpgradeItems.Find(x => x.Level == storageLevel);
			if (levelUpgrade != null)
			{
				foreach (var res in levelUpgrade.UpgradeItems)
				{
					price.Add(new Item(res.Data, (int)res.Count));
				}
			}
			else
			{
				foreach (var res in storageUpgradeItems.First(null).UpgradeItems)
				{
					price.Add(new Item(res.Data, 1 + (int)res.Count * storageLevel));
				}
			}
			return price;
		}

		public static event Action<Player, int> OnStorageUpdate;
		public bool TryUpgrade()
		{
			// RemoveItems takes nothing unless every price item is covered, so a failed upgrade
			// leaves both stock and level unchanged.
			if (RemoveItems(UpgradePrice(), null, StatisticTag.RECIPE))
			{
				storageLevel++;
				var storage = Player.Entities.GetEntity("Storage");
				// Fires after the level increments, so listeners see the new level; the view
				// object is null when no "Storage" entity exists.
				OnGlobalStorageUp?.Execute(storage != null ? storage.ViewGameObject : null, storageLevel);
				if (storage != null)
				{
					var particles = PoolManager.Pools["particles"];
					var puff = particles.Spawn("Puff");
					puff.transform.position = storage.ViewObjectPosition;
					foreach (var ps in puff.GetComponentsInChildren<ParticleSystem>(true))
					{
						ps.Play();
					}
					particles.Despawn(puff, 4);
				}
				OnStorageUpdate?.Execute(Player, storageLevel);
				return true;
			}
			
			return false;
		}
		[Tooltip("Список ресурсов")]
		[SerializeField, ContextMenuItem("Sort by Names", "SortByName")]
		private List<Item> itemsDefault = new List<Item>();
		private List<Item> items = new List<Item>();
		[Header("Storage upgrade stats")]
		[Tooltip("Начальная вместимость склада")]
		[SerializeField]
		private int defaultSize = 60;
		[Tooltip("Дополнительное место при улучшении")]
		[SerializeField]
		private int bonusSize = 20;
		[Tooltip("Уровень склада")]
		[SerializeField]
		private int storageLevel = 0;
		/// <summary>
		/// Looked up by Level in UpgradePrice; the first entry also serves as the scaling base for
		/// levels that have no entry of their own.
		/// </summary>
		[Tooltip("Ресурсы необходимые для улучшения склада")]
		[SerializeField]
		public List<UpgradeItemsLevel> storageUpgradeItems = new List<UpgradeItemsLevel>();
		public int StorageItemsCount()
		{
			// Counts non-weightless inventory plus whatever the player's entities hold in storage,
			// so both share one capacity.
			return totalCount() + Player.Entities.storageCount();
		}
		#endregion

		/// <summary>
		/// Indexed by item id; allocated with maxID + 1 slots in Deserialize, set true the first
		/// time an id is added, and saved under "s".
		/// </summary>
		private bool[] shownItems;

		public override bool CanSave()
		{
			return true;
		}

		/// <summary>
		/// Each of these reads goes through GetItemForced, so merely reading a currency adds a
		/// zero-count entry for it to items.
		/// </summary>
		public Item Coins => GetItemForced(ItemDatabase.instance.basicCurrencyId);
		public Item Goods => GetItemForced(ItemDatabase.instance.secondaryCurrency.id);
		public Item Experience => GetItemForced(ItemDatabase.instance.expId);
		public Item Gems => GetItemForced(ItemDatabase.instance.bankCurrencyId);
		public Item Chips => GetItemForced(ItemDatabase.instance.casinoCurrencyId);
		public Item Letters => GetItemForced(ItemDatabase.instance.letterId);
		public Item Hearts => GetItemForced(ItemDatabase.instance.heartId);

		/// <summary>
		/// Credits the bundle with NoCheck so storage limits never block a purchase, records the
		/// buy, saves, then notifies listeners; an unknown SKU only logs an error.
		/// </summary>
		public static void purchase(string sku)
		{
			VirtualGood good = BankBundles.getBySKU(sku);
			if (null == good)
			{
				Debug.LogError("not found good for " + sku);
				return;
			}
			Player.Current.Items.AddItem(good.id, good.amount, null, StatisticTag.PURCHASE, ProcessMethod.NoCheck);
			BankBundles.AddBuy(sku);
			Player.Current.Save();
			OnGlobalPurchased?.Execute(good);
		}

		public override string GetNameShort()
		{
			return NameShort;
		}

		public override string GetNameFull()
		{
			return NameFull;
		}

		public event PlayerItemsHandler ItemsUpdatedEvent;
		public event PlayerItemsHandlerVisual ItemUpdatedEventEnd;
		public static event Action<Player, int, int, StatisticTag> ItemsUpdatedEventGlobal;
		public static event PlayerItemsHandlerVisualGlobal ItemUpdatedEventEndGlobal;

		private void Awake()
		{
			// Relays each instance event to its static counterpart with this component's Player
			// added, so global listeners can tell players apart.
			ItemsUpdatedEvent += (_id, _count, _tag) => { ItemsUpdatedEventGlobal?.Invoke(Player, _id, _count, _tag); };
			ItemUpdatedEventEnd += (_id, _count, _o, _type, _time) => { ItemUpdatedEventEndGlobal?.Invoke(Player, _id, _count, _o, _type, _time); };
		}
		
		private IItemRequester[] requesters;
		private int[] requestCount;

		private void Start()
		{
			// Subscribes to every IItemRequester on the player; requestCount has one slot per item
			// id, 0 through maxID.
			requesters = Player.GetComponents<IItemRequester>();
			foreach (var itemRequester in requesters)
			{
				itemRequester.OnUpdate += RefreshRequestList;
			}
			requestCount = new int[ItemDatabase.instance.maxID + 1];
			// Loading a player clears the request totals; OnDestroy removes only this handler.
			Player.OnBeforeLoad += ResetRequesters;
		}
		private void OnDestroy () 
		{
			Player.OnBeforeLoad -= ResetRequesters;
		}
		private void ResetRequesters (Player _player, bool _b) 
		{
			for (int i = requestCount.Length - 1; i >= 0; i--) 
			{
				requestCount[i] = 0;
			}
		}
		/// <summary>
		/// Rebuilds totals from scratch by zeroing every slot and then adding each requester's
		/// answer for each id. Two requesters wanting 3 and 2 of id 7 give requestCount[7] = 5.
		/// </summary>
		private void RefreshRequestList () 
		{
			for (int i = requestCount.Length - 1; i >= 0; i--) 
			{
				requestCount[i] = 0;
			}
			for (int i = requesters.Length - 1; i >= 0; i--) 
			{
				for (int j = requestCount.Length - 1; j >= 0; j--) 
				{
					requestCount[j] += requesters[i].GetItemRequested(j);
				}
			}
		}
		public int GetItemRequested (int _itemId) 
		{
			// Reads the cached total from the last RefreshRequestList, passing 0 as the fallback
			// for the lookup.
			return requestCount.Get(_itemId, 0);
		}
		public int GetItemRequested (IItemRequester _requester, int _itemId) 
		{
			// Asks the given requester directly, bypassing the cached totals.
			return _requester.GetItemRequested(_itemId);
		}

		public static void MultResources(List<Item> _resources, float _multiplier)
		{
			Item.BoostItems(_resources, _multiplier, false);
		}
		/// <summary>
		/// Returns destinationList itself when one is given, so it is changed in place. With no
		/// destination, every entry of addItems is copied in turn. Otherwise each entry is merged
		/// with += into the first destination entry that Item's == operator matches, or appended as
		/// a clone.
		/// </summary>
		[NotNull]
		public static List<Item> AddItemsToListWithoutDuplicates(IList<Item> addItems, List<Item> destinationList = null)
		{
			if (addItems == null || addItems.Count == 0)
			{
				return destinationList ?? new List<Item>();
			}

			if (destinationList == null)
			{
				destinationList = new List<Item>(addItems.Count);
				foreach (var item in addItems)
				{
					destinationList.Add(new Item(item));
				}
			}
			else
			{
				for (int i = 0; i < addItems.Count; i++)
				{
					bool check = false;
					for (int j = 0; j < destinationList.Count; j++)
					{
						if (destinationList[j] == addItems[i])
						{
							destinationList[j] += addItems[i];
							check = true;
							break;
						}
					}

					if (!check)
					{
						destinationList.Add(addItems[i].Clone());
					}
				}
			}

			return destinationList;
		}
		
		/// <summary>
		/// Single-item form of the merge: null input returns the destination, or a new empty list
		/// when there is none. A match found with == is increased by the item, and anything else is
		/// appended as a copy.
		/// </summary>
		[NotNull]
		public static List<Item> AddItemsToListWithoutDuplicates(Item _item, [CanBeNull] List<Item> _destinationList = null)
		{
			if (_item == null)
			{
				return _destinationList ?? new List<Item>();
			}

			if (_destinationList == null)
			{
				_destinationList = new List<Item>
				{
					new Item(_item),
				};
			}
			else
			{
				for (int j = 0; j < _destinationList.Count; j++)
				{
					if (_destinationList[j] == _item)
					{
						_destinationList[j] += _item;
						return _destinationList;
					}
				}

				_destinationList.Add(new Item(_item));
			}

			return _destinationList;
		}

		/// <summary>
		/// Order is fixed: first the static OnGlobalItemsUpdate, then ItemsUpdatedEvent, which
		/// Awake relays to ItemsUpdatedEventGlobal. Last comes the visual end event, which goes
		/// into tempStack instead while delayEffects is set.
		/// </summary>
		private void OnItemsUpdate(int pId, int pCount, GameObject pObject, StatisticTag pStatisticTag, DisplayType _type = DisplayType.Normal, bool _isFirstItem = false)
		{
			OnGlobalItemsUpdate?.Execute(pId, pCount, pObject, pStatisticTag);
			if (ItemsUpdatedEvent != null)
			{
				ItemsUpdatedEvent(pId, pCount, pStatisticTag);
			}
			if (!delayEffects)
			{
				if (ItemUpdatedEventEnd != null)
					ItemUpdatedEventEnd(pId, pCount, pObject, _type, _isFirstItem);
			}
			else
			{
				tempStack.Stack.Add(new OnItemUpdateStack(pId, pCount, pObject, _type, _isFirstItem));
			}
		}

		public class OnItemUpdateStack
		{
			public int ID;
			public int Count;
			public GameObject Object;
			public DisplayType Type;
			public bool IsFirstItem;

			public OnItemUpdateStack(int _id, int _count, GameObject _o, DisplayType _type, bool _isFirstItem)
			{
				ID = _id;
				Count = _count;
				Object = _o;
				Type = _type;
				IsFirstItem = _isFirstItem;
			}
		}
		public class EffectStack
		{
			public List<OnItemUpdateStack> Stack = new List<OnItemUpdateStack>();
		}
		/// <summary>
		/// Static, so the delay applies to every PlayerItems instance at once. Callers pair
		/// EffectDelayBegin with EffectDelayEnd and pass the returned stack to EffectDelayExecute.
		/// </summary>
		private static EffectStack tempStack;
		private static bool delayEffects = false;
		public void EffectDelayBegin()
		{
			tempStack = new EffectStack();
			delayEffects = true;
		}
		public EffectStack EffectDelayEnd()
		{
			var stack = tempStack;
			tempStack = null;
			delayEffects = false;
			return stack;
		}
		/// <summary>
		/// Replays only the buffered visual end events, in their original order; the count events
		/// already fired when each change happened.
		/// </summary>
		public void EffectDelayExecute(EffectStack _stack)
		{
			if (ItemUpdatedEventEnd != null)
			{
				foreach (var item in _stack.Stack)
				{
					ItemUpdatedEventEnd(item.ID, item.Count, item.Object, item.Type, item.IsFirstItem);
				}
			}
		}
		
		#region Item management
		/// <summary>
		/// Linear search that returns the first match or null; where defaults to this player's
		/// items.
		/// </summary>
		public Item GetItem(string pName, IList<Item> where = null)
		{
			if (where == null)
			{
				where = items;
			}

			foreach (Item item in where)
			{
				if (item.name == pName)
				{
					return item;
				}
			}
			
			return null;
		}

		protected Item GetItem(int pId, IList<Item> where = null)
		{
			if (where == null)
			{
				where = items;
			}
			
			foreach (Item item in where)
			{
				if (item.id == pId)
				{
					return item;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Prefer using this one to get an Item - it bypasses most annoying null checks.
		/// </summary>
		/// <param name="pId"></param>
		/// <returns>Playerside Item of your choosing, always.</returns>
		[NotNull]
		protected Item GetItemForced(int pId)
		{
			// A missing entry is created with a count of 0 and kept in items, so the stored entry
			// is returned and later calls reuse it; Serialize drops zero-count entries.
			Item item = items.Find(t => t.id == pId);
			
			if (item == null)
			{
				item = new Item(pId, 0);
				items.Add(item);
			}

			return item;
		}
		
		/// <summary>
		/// Returns copies of entries with a positive count, so changing the result leaves the
		/// inventory alone.
		/// </summary>
		[NotNull]
		public List<Item> GetItemTypesByCategory(ItemCategory category)
		{
			List<Item> list = new List<Item>();
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Category == category && items[i].Count > 0)
				{
					list.Add(new Item(items[i]));
				}
			}
			return list;
		}

		/// <summary>
		/// Returns the count unchanged; pId is not used.
		/// </summary>
		public static int ResourceRubyEquivalent(int pId, int pCount)
		{
			return pCount;
		}

		/// <summary>
		/// One slot above Size. AddItem rejects only totals above MaxCapacity, while the Reject
		/// check in CanAddItem requires the total to stay below it.
		/// </summary>
		public int MaxCapacity => Size + 1;

		/// <summary>
		/// Returns false only when the add is refused for lack of room. An id outside shownItems
		/// logs an error and still returns true without adding.
		/// </summary>
		public bool AddItem(int pId, int pCount, GameObject obj, StatisticTag pStatisticTag, ProcessMethod pMethod = ProcessMethod.Reject, DisplayType _type = DisplayType.Normal)
		{
			if (!shownItems.IsInRange(pId))
			{
				Debug.LogError("Item with ID " + pId + " is out of bounds");
				return true;
			}

			Item item = GetItemForced(pId);
			// Weightless items and the NoCheck method skip the capacity check and are always added
			// in full.
			if (!item.IsWeightless && pMethod != ProcessMethod.NoCheck)
			{
				int storageItemsCount = StorageItemsCount() + pCount;
				if (storageItemsCount > MaxCapacity)
				{
					// Example with Size 100 (MaxCapacity 101) and 95 stored: adding 10 gives 105.
					// Truncate then adds only 101 - 95 = 6 and reports 6, while Reject or Cancel
					// adds nothing and returns false.
					if (pMethod == ProcessMethod.Truncate)
					{
						pCount = MaxCapacity - StorageItemsCount();

						if (pCount > 0)
						{
							item += pCount;
							// Going past Size into the extra slot still succeeds but prompts the
							// current player to extend storage.
							if (storageItemsCount > Size && Player.Current.IsCurrent())
							{
								UIExtendStorageInterface.Show();
							}
						}
						else
						{
							if (Player.Current.IsCurrent())
							{
								UIExtendStorageInterface.Show();
							}
							return false;
						}
					}
					else
					{
						if (pMethod == ProcessMethod.NoCheck)
						{
							item += pCount;
						}
						else
						{
							if (Player.Current.IsCurrent())
							{
								UIExtendStorageInterface.Show();
							}
							return false;
						}
					}
				}
				else
				{
					// Adding 6 to 95 reaches 101, which is not above MaxCapacity, so it is
					// accepted; because 101 exceeds Size 100, the prompt appears.
					item += pCount;
					if (storageItemsCount > Size && Player.Current.IsCurrent())
					{
						UIExtendStorageInterface.Show();
					}
				}
			}
			else
			{
				item += pCount;
			}
			
			// Read before the flag is set, so listeners learn whether this id was received for the
			// first time; pCount here is the possibly truncated amount.
			var isFirst = shownItems.Length <= pId || shownItems[pId] == false;
			shownItems[pId] = true;
			OnItemsUpdate(pId, pCount, obj, pStatisticTag, _type, isFirst);

			// Experience gains trigger a level check after the update events.
			if (pId == ItemDatabase.instance.expId)
			{
				PlayerExperience.check();
			}

			return true;
		}

		public bool AddItem(Item item, GameObject obj, StatisticTag pStatisticTag, ProcessMethod pMethod = ProcessMethod.Reject, DisplayType _type = DisplayType.Normal)
		{
			return AddItem(item.id, item.Count, obj, pStatisticTag, pMethod, _type);
		}

		/// <summary>
		/// Checks the whole list first and adds nothing if any item fails; on failure it fires the
		/// visual end event with the last item's id and negated count. Null entries and
		/// non-positive counts are skipped, and the results of the single AddItem calls are not
		/// checked.
		/// </summary>
		public bool AddItems(IList<Item> items, GameObject obj, StatisticTag pStatisticTag, ProcessMethod pMethod = ProcessMethod.Reject, DisplayType _type = DisplayType.Normal)
		{
			if (items == null || items.Count == 0)
			{
				return true;
			}

			if (!CanAddItems(items, pMethod))
			{
				UIExtendStorageInterface.Show();
				if (ItemUpdatedEventEnd != null)
					ItemUpdatedEventEnd(items.Last(null).id, -items.Last(null).Count, obj, _type, false);
				return false;
			}

			foreach (var item in items)
			{
				if (item == null || item.Count <= 0)
				{
					continue;
				}

				AddItem(item.id, item.Count, obj, pStatisticTag, pMethod, _type);
			}

			return true;
		}

		/// <summary>
		/// Requires an existing entry holding at least rate; the update event receives -rate.
		/// </summary>
		public bool RemoveItem(int pId, int rate, GameObject obj, StatisticTag pStatisticTag)
		{
			Item item = GetItem(pId);
			if (item != null && (ItemCount(pId) - rate >= 0))
			{
				item -= rate;
				OnItemsUpdate(pId, -rate, obj, pStatisticTag);
				return true;
			}

			return false;
		}
		
		public bool RemoveItem(ItemData _item, int rate, GameObject obj, StatisticTag pStatisticTag)
		{
			return RemoveItem(_item.id, rate, obj, pStatisticTag);
		}
		
		public bool RemoveItem(Item _item, int rate, GameObject obj, StatisticTag pStatisticTag)
		{
			return RemoveItem(_item.id, rate, obj, pStatisticTag);
		}
		
		public bool RemoveItem(Item _item, GameObject obj, StatisticTag pStatisticTag)
		{
			return RemoveItem(_item.id, _item.Count, obj, pStatisticTag);
		}

		/// <summary>
		/// Two passes: every item is checked against current stock before any is removed, so a
		/// shortage leaves the inventory untouched.
		/// </summary>
		public bool RemoveItems(IList<Item> items, GameObject obj, StatisticTag pStatisticTag)
		{
			foreach (var item in items)
			{
				if (ItemCount(item.id) < item.Count)
				{
					return false;
				}
			}

			foreach (var item in items)
			{
				RemoveItem(item.id, item.Count, obj, pStatisticTag);
			}

			return true;
		}

		public int ItemCount(int pId)
		{
			Item item = GetItem(pId);
			if (item != null)
			{
				return item.Count;
			}
			return 0;
		}
		
		public int ItemCount(int pId, IList<Item> items)
		{
			Item item = GetItem(pId, items);
			if (item != null)
			{
				return item.Count;
			}
			return 0;
		}

		public int itemCount(string pName)
		{
			Item item = GetItem(pName);
			if (item != null)
			{
				return item.Count;
			}

			return 0;
		}

		/// <summary>
		/// Sum of the counts of items that are not weightless; this is the amount compared against
		/// capacity.
		/// </summary>
		public int totalCount()
		{
			int weight = 0;

			foreach (Item item in items)
			{
				if (!item.IsWeightless)
				{
					weight += item.Count;
				}
			}

			return weight;
		}

		/// <summary>
		/// Just sets the item count! The ONLY method that actually DOES THAT
		/// </summary>
		/// <param name="pId"></param>
		/// <param name="ncount"></param>
		public void SetItemCount(int pId, int ncount, StatisticTag pStatisticTag)
		{
			// No capacity check and no shownItems update. The update event gets the difference, so
			// setting 40 on an item holding 25 reports +15.
			Item item = GetItemForced(pId);
			int delta = ncount - item.Count;
			item.Count = ncount;
			OnItemsUpdate(pId, delta, null, pStatisticTag);
		}
		#endregion

		#region Validation
		/// <summary>
		/// count multiplies each required amount, so a 3-unit requirement with count 4 needs 12 in
		/// stock; a null list counts as removable.
		/// </summary>
		public bool CanRemoveItems(IList<Item> items, int count = 1)
		{
			if (null != items)
			{
				foreach (var item in items)
				{
					if (ItemCount(item.id) < item.Count * count)
					{
						return false;
					}
				}
			}

			return true;
		}
		public bool CanRemoveItem(Item _item)
		{
			// A null item is never removable.
			return _item != null ? CanRemoveItem(_item.id, _item.Count) : false;
		}
		public bool CanRemoveItem(int _id, int _count)
		{
			return ItemCount(_id) >= _count;
		}

		/// <summary>
		/// Lists only shortfalls: holding 2 of an item that needs 5 yields an entry of 3. Returns
		/// null rather than an empty array when everything is covered.
		/// </summary>
		[CanBeNull]
		public Item[] NotEnought(IList<Item> items)
		{
			List<Item> array = new List<Item>();
			foreach (var item in items)
			{
				var diff = ItemCount(item.id) - item.Count;
				if (diff < 0)
				{
					array.Add(new Item(item.id, -diff));
				}
			}

			if (array.Count == 0)
			{
				return null;
			}

			return array.ToArray();
		}

		/// <summary>
		/// Shortfall for one id, never negative.
		/// </summary>
		public int NotEnought(int pId, int totalCount)
		{
			int test = totalCount - ItemCount(pId);
			return test > 0 ? test : 0;
		}

		/// <summary>
		/// Each branch that inspects the item calls GetItemForced, so checking an unknown id adds a
		/// zero-count entry. Items without Data, weightless items, or a MaxCapacity of 0 are
		/// accepted.
		/// </summary>
		public bool CanAddItem(int pId, int pCount, ProcessMethod pMethod = ProcessMethod.Reject)
		{
			switch (pMethod)
			{
				case ProcessMethod.NoCheck:
					return true;
				case ProcessMethod.Truncate:
				{
					var item = GetItemForced(pId);
					if (item.Data == null || item.IsWeightless)
					{
						return true;
					}
					// Truncate needs only one free slot, since AddItem cuts the amount down to
					// fit.
					return MaxCapacity - StorageItemsCount() > 0 || MaxCapacity == 0;
				}
				case ProcessMethod.Reject:
				case ProcessMethod.Cancel:
				{
					var item = GetItemForced(pId);
					if (item.Data == null || item.IsWeightless)
					{
						return true;
					}
					// Strict less-than: with MaxCapacity 101 and 95 stored, 5 passes (100) but 6
					// fails (101).
					return StorageItemsCount() + pCount < MaxCapacity || MaxCapacity == 0;
				}
				default:
					Debug.LogError("Unknown method: " + pMethod.ToString());
					return false;
			}
		}

		public bool CanAddItems(IList<Item> _items, ProcessMethod pMethod = ProcessMethod.Reject)
		{
			if (_items == null)
			{
				return false;
			}

			// Items are checked one by one against current stock, so their counts are not summed
			// with one another.
			foreach (var item in _items)
			{
				if (item == null || item.Count <= 0)
				{
					continue;
				}

				if (!CanAddItem(item.id, item.Count, pMethod))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Flattens all groups into one list and applies the same per-item check.
		/// </summary>
		public bool CanAddItems(IList<Item[]> _itemGroups, ProcessMethod pMethod = ProcessMethod.Reject)
		{
			if (_itemGroups == null)
			{
				return false;
			}

			List<Item> itemsToCheck = new List<Item>();

			foreach (var itemGroup in _itemGroups)
			{
				foreach (var item in itemGroup)
				{
					itemsToCheck.Add(item);
				}
			}

			return CanAddItems(itemsToCheck, pMethod);
		}
		#endregion
		public override void BeforeDeserialize()
		{
			items.Clear();
		}

		/// <summary>
		/// shownItems is reallocated for every player, but items are filled only for the current
		/// player; for any other player the list stays empty.
		/// </summary>
		public override void Deserialize(JsonObject _data)
		{
			items.Clear();
			shownItems = new bool[ItemDatabase.instance.maxID + 1];
			if (!Player.IsCurrent())
				return;
			JsonArray items_data = _data.Get<JsonArray>("i", null);
			// A missing "i" array means no saved items, so the serialized defaults are cloned in;
			// saved entries whose Data is null are dropped.
			if (items_data != null)
			{
				foreach (JsonObject item in items_data)
				{
					Item _item = new Item(item);
					if (_item.Data != null)
						items.Add(_item);
				}
			}
			else
			{
				foreach (var item in itemsDefault)
				{
					items.Add(item.Clone());
				}
			}

			items_data = _data.Get<JsonArray>("s", null);
			// Without a saved "s" list, experience, bank currency, basic currency and every loaded
			// item start as shown; saved ids outside the array are ignored.
			if (items_data == null || items_data.Count == 0)
			{
				shownItems[ItemDatabase.instance.expId] = true;
				shownItems[ItemDatabase.instance.bankCurrencyId] = true;
				shownItems[ItemDatabase.instance.basicCurrencyId] = true;

				foreach (var item in items)
				{
					shownItems[item.id] = true;
				}
			}
			else
				foreach (Object item in items_data)
				{
					int itemId = item.Cast(0);
					if (shownItems.IsInRange(itemId))
					{
						shownItems[itemId] = true;
					}
				}

			storageLevel = _data.Get<int>("lv", 0);
		}

		/// <summary>
		/// Zero-count entries, including those made by GetItemForced, are left out; shown ids are
		/// written from highest to lowest.
		/// </summary>
		public override JsonObject Serialize()
		{
			JsonObject pData = new JsonObject();
			JsonArray jArray = new JsonArray();
			foreach (Item item in items)
			{
				if (item != null && item.Count != 0)
				{
					jArray.Add(item.Serialize());
				}
			}

			pData["i"] = jArray;

			jArray = new JsonArray(shownItems.Length);

			for (int i = shownItems.Length - 1; i >= 0; i--)
			{
				if (shownItems[i])
				{
					jArray.Add(i);
				}
			}

			pData["s"] = jArray;
			pData.Add("lv", storageLevel);
			return pData;
		}
	}
}
