/*
 * Generates quests by drawing requested items and reward items at random by weight from configured
 * source lists. A WeightedList flattens its source lists into a ParsedList. In that list each
 * entry covers an interval [WeightLeft, WeightRight) of a running weight total. FindRandom
 * binary-searches a random value in that total, and Use lowers per-group and per-limitation
 * counts, removing exhausted entries. Generate picks tasks under count and size caps, sets their
 * counts and currency rewards through the category's expressions, and can add item rewards.
 * Per-formula item weights are cached in static arrays; the cache is cleared when the player level
 * changes and single entries are reset when inventory changes.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Items;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System;
using Random = UnityEngine.Random;
using System.Collections;

[Serializable]
public class TaskData : DatabaseEntry
{
	/// <summary>
	/// Subscribes once per type to the global inventory-change event. Cached weights can read the
	/// player's item count (C) and requested count (A), so a change to one item must force that
	/// item's weight to be recomputed.
	/// </summary>
	static TaskData()
	{
        Mimenia.SDK.Items.PlayerItems.ItemsUpdatedEventGlobal += new Action<Mimenia.SDK.Player, int, int, Mimenia.SDK.Plugins.StatisticTag>(delegate(Mimenia.SDK.Player _player, int _id, int _count, Mimenia.SDK.Plugins.StatisticTag _tag)
        {
            // For every formula cache where IsInRange accepts the id, the entry is set to -1,
            // which CalculateWeight treats as "not computed". Other items keep their cached
            // weights.
            foreach (var cache in weightCaches)
                if (cache.Value.IsInRange(_id))
                    cache.Value[_id] = -1;
        });
	}

	/// <summary>
	/// Shared shape for weighted entries: a weight, a cap on how many picks the entry's group may
	/// yield, and extra expression arguments passed to the formulas evaluated for it.
	/// </summary>
	public abstract class WeightedItemBase
	{
		public float Weight = 1;
		public short MaxCount = 1;
		public List<Expression.Arg> Arguments = new List<Expression.Arg>();

		public abstract IList<ItemData> GetItems();

		public WeightedItemBase() { }
		/// <summary>
		/// Copies the values field by field. The Arguments list is shared by reference, not cloned,
		/// so editing it on a copy edits the original too.
		/// </summary>
		public WeightedItemBase(WeightedItemBase _item)
		{
			this.Weight = _item.Weight;
			this.Arguments = _item.Arguments;
			this.WeightLeft = _item.WeightLeft;
			this.WeightRight = _item.WeightRight;
			this.MaxCount = _item.MaxCount;
		}

		/// <summary>
		/// Bounds of this entry's slice of the running weight total. ParseListCached sets them, and
		/// ParsedList.Use shifts them down when an earlier entry is removed.
		/// </summary>
		public float WeightLeft = 0;
		public float WeightRight = 0;
	}

    /// <summary>
    /// One configured source group. Its items come from explicit entries or tag queries, and all of
    /// them share one Weight, MaxCount, Size and Visibility.
    /// </summary>
    [Serializable]
    public class WeightedItems : WeightedItemBase
    {
        /// <summary>
        /// Read by ParsedList.Use: when false, an item from this group is removed from the parsed
        /// list as soon as it is picked.
        /// </summary>
        public bool AllowDuplicates = false;
        public List<TagItem> Items = new List<TagItem>();
        /// <summary>
        /// How much one pick from this group adds toward the size cap in Generate. It also acts as
        /// S in the count formulas.
        /// </summary>
        public float Size = 1;
        /// <summary>
        /// ParseListCached skips the whole group while the player's level is below this value.
        /// </summary>
        public int minLevel = 1;
        public QuestRewardVisibility Visibility = QuestRewardVisibility.Normal;

        public WeightedItems() { }
        /// <summary>
        /// Each TagItem with a concrete Item adds just that item; otherwise it adds every item
        /// ItemDatabase returns for its tag masks. A null Items list gives an empty result.
        /// </summary>
        public override IList<ItemData> GetItems()
        {
            var result = new List<ItemData>();
            if (Items == null)
                return result;

            foreach (var item in Items)
            {
                if (item.Item != null)
                    result.Add(item.Item);
                else
                    result.AddRange(ItemDatabase.instance.GetByTag(item.TagMask, item.TagMaskNegate));
            }

            return result;
        }
    }

    /// <summary>
    /// A single item from a source group, with its own weight interval. SourceList links it back to
    /// the group so Use can lower the group's shared MaxCount.
    /// </summary>
    public class WeightedItem : WeightedItemBase
    {
        public WeightedItems SourceList;
        public ItemData Item = null;
        public WeightedItem() { }
        /// <summary>
        /// Copies the base fields and keeps the same Item and SourceList references. ParsedList
        /// copies can therefore still compare source groups by reference.
        /// </summary>
        public WeightedItem(WeightedItem _item) : base(_item)
        {
            this.Item = _item.Item;
            this.SourceList = _item.SourceList;
        }
        public override IList<ItemData> GetItems()
        {
            return new ItemData[] { this.Item };
        }
    }

    /// <summary>
    /// A weighted pool of items built from source groups, with optional limitations that cap how
    /// many picked items may match a tag filter.
    /// </summary>
    [Serializable]
    public class WeightedList
    {
        [Serializable]
        public class Limitation
        {
            public int TagMaskNegate = 0;
            /// <summary>
            /// All bits set, so by default the mask selects items regardless of tags.
            /// </summary>
            public int TagMask = ~0;
            [ExpressionArgument("L", 1, "Player level")]
            public Expression MaxCount = new Expression("1");
            public Limitation() { }

            public List<ItemData> GetItems()
            {
                return ItemDatabase.instance.GetByTag(TagMask, TagMaskNegate);
            }
        }

        /// <summary>
        /// A Limitation resolved for one generation: its matching items and a remaining count that
        /// Use decrements.
        /// </summary>
        public class LimitationParsed
        {
            public Limitation Owner = null;
            public List<ItemData> Items = null;
            public int MaxCount = 0;
            public LimitationParsed(Limitation _limit)
            {
                Owner = _limit;
                Items = _limit.GetItems();
                // The cap is evaluated with the current level and rounded. For example, a MaxCount
                // of "L/5" at level 12 gives 2.4, which rounds to 2.
                MaxCount = Mathf.RoundToInt((float)_limit.MaxCount.Evaluate(new Expression.Arg[] { new Expression.Arg("L", Player.Current.level) }));
            }
            /// <summary>
            /// The item list is shared, but MaxCount is evaluated again from the owner's
            /// expression. A copy therefore starts with the full count, whatever the source had
            /// left.
            /// </summary>
            public LimitationParsed(LimitationParsed _limit)
            {
                Owner = _limit.Owner;
                Items = _limit.Items;
                MaxCount = Mathf.RoundToInt((float)_limit.Owner.MaxCount.Evaluate(new Expression.Arg[] { new Expression.Arg("L", Player.Current.level) }));
            }
        }

        /// <summary>
        /// A per-generation working copy of a WeightedList: entries ordered by interval, the total
        /// weight, and the live limitations.
        /// </summary>
        public class ParsedList
        {
            public float MaxWeight = 0;
            public bool AllowDuplicates = false;
            public List<WeightedItem> List = new List<WeightedItem>();
            public List<LimitationParsed> Limitations = new List<LimitationParsed>();

            public ParsedList() { }

            /// <summary>
            /// Deep-copies entries and limitations so that Use on the copy leaves the source
            /// untouched. ParseList relies on this to protect the cached default list.
            /// </summary>
            public ParsedList(ParsedList _list)
            {
                this.MaxWeight = _list.MaxWeight;
                this.List = new List<WeightedItem>(_list.List.Count);
                foreach (var item in _list.List)
                    this.List.Add(new WeightedItem(item));

                this.Limitations = new List<LimitationParsed>(_list.Limitations.Count);
                foreach (var limit in _list.Limitations)
                    this.Limitations.Add(new LimitationParsed(limit));

                this.AllowDuplicates = _list.AllowDuplicates;
            }

            /// <summary>
            /// Consumes a picked entry. Callers must call this after each FindRandom on the same
            /// list, or the same entry can be drawn again with no limit.
            /// </summary>
            public void Use(WeightedItem _item)
            {
                // Every live limitation that contains the picked item loses one from its remaining
                // count. The removal pass below relies on these already-lowered counts.
                foreach (var limit in Limitations)
                    if (limit.Items.Contains(_item.Item))
                        --limit.MaxCount;

                // Walks backwards so that RemoveAt does not shift indices still to be visited.
                // Entries above the current index are already final when their bounds are shifted.
                for (int itemIndex = List.Count - 1; itemIndex >= 0; --itemIndex)
                {
                    var item = List[itemIndex];
                    // MaxCount is lowered on every entry of the picked entry's group. For example,
                    // a group with MaxCount 2 holding X and Y goes to 1 on both after X is picked;
                    // picking Y next drops both to 0.
                    if (item.SourceList == _item.SourceList)
                        --item.MaxCount;
                    bool inLimitation = false;
                    for (int limitIndex = Limitations.Count - 1; limitIndex >= 0; --limitIndex)
                        if (Limitations[limitIndex].MaxCount <= 0 && Limitations[limitIndex].Items.Contains(item.Item))
                        {
                            inLimitation = true;
                            break;
                        }

                    // An entry is dropped if it is the one just picked and its group forbids
                    // duplicates, if its group has used up its count, or if it matches a
                    // limitation that has reached zero.
                    if ((_item.SourceList.AllowDuplicates == false && item == _item)
                        || item.MaxCount <= 0
                        || inLimitation)
                    {
                        float w = item.Weight;
                        MaxWeight -= w;
                        // Entries after the removed one slide down by its weight, so the intervals
                        // stay contiguous from 0 to the new MaxWeight. Example: removing B [2,5)
                        // moves C from [5,6) to [2,3), and MaxWeight drops from 6 to 3.
                        for (int itemIndexInner = List.Count - 1; itemIndexInner > itemIndex; --itemIndexInner)
                        {
                            List[itemIndexInner].WeightRight -= w;
                            List[itemIndexInner].WeightLeft -= w;
                        }
                        List.RemoveAt(itemIndex);
                    }
                }

                // Exhausted limitations are dropped only after the entry pass, so that pass can
                // still see them and remove their items.
                for (int i = Limitations.Count - 1; i >= 0; --i)
                    if (Limitations[i].MaxCount <= 0)
                        Limitations.RemoveAt(i);
            }
        }

        /// <summary>
        /// When true, items the current player cannot produce are left out both here and in
        /// ParseListCached.
        /// </summary>
        public bool CheckItemLevels = true;
        public List<WeightedItems> SourceList = new List<WeightedItems>();
        public List<Limitation> Limitations = new List<Limitation>();

        public WeightedList() { }

        /// <summary>
        /// A flat list of every producible item across the source groups. It ignores minLevel,
        /// weights and limitations.
        /// </summary>
        public List<ItemData> GetItems()
        {
            List<ItemData> result = new List<ItemData>();
            foreach (var list in SourceList)
            {
                foreach (var item in list.GetItems())
                {
                    if (CheckItemLevels && !item.CanBeProduced(Player.Current, false))
                        continue;
                    result.Add(item);
                }
            }
            return result;

        }
        /// <summary>
        /// The last list parsed with each group's plain Weight. It is reused until the player's
        /// level changes.
        /// </summary>
        private ParsedList defaultList = null;
        private int levelParsed = -1;
        /// <summary>
        /// Builds the cumulative list. Weights come from the group's Weight, or from the formula
        /// when one is defined. Only the plain-weight result is cached, because formula weights can
        /// depend on inventory and custom arguments.
        /// </summary>
        private ParsedList ParseListCached(Expression _weightFormula = null, Expression.Arg[] _customArguments = null)
        {
            // Any level change discards the cached default, because group minLevel, CanBeProduced
            // and limitation caps all depend on level.
            if (levelParsed != Player.Current.level)
                defaultList = null;
            bool customFormula = _weightFormula != null && _weightFormula.IsDefined();
            if (!customFormula && defaultList != null)
                return defaultList;

            levelParsed = Player.Current.level;
            float maxWeight = 0;
            var newList = new List<WeightedItem>();
            foreach (var list in SourceList)
            {
                if (list.minLevel > Player.Current.level)
                    continue;
                // The group's own WeightLeft and WeightRight are written on the shared
                // configuration object and span all its included items.
                list.WeightLeft = maxWeight;
                foreach (var item in list.GetItems())
                {
                    if (CheckItemLevels && !item.CanBeProduced(Player.Current, false))
                        continue;

                    float weight = 0;
                    // Custom arguments only matter when a formula is defined. That overload
                    // evaluates the formula every time and bypasses the static weight cache.
                    if (_customArguments != null)
                        weight = customFormula
                                   ? TaskData.CalculateWeight(_weightFormula, item, list, _customArguments)
                                   : list.Weight;
                    else
                        weight = customFormula
                                   ? TaskData.CalculateWeight(_weightFormula, item, list)
                                   : list.Weight;

                    // Items with zero or negative weight get no interval, so FindRandom can never
                    // pick them.
                    if (weight <= 0)
                        continue;

                    // Example: weights 2, 3 and 1 give intervals [0,2), [2,5) and [5,6), and the
                    // final maxWeight is 6.
                    WeightedItem wItem = new WeightedItem()
                    {
                        Item = item,
                        Weight = weight,
                        WeightLeft = maxWeight,
                        WeightRight = maxWeight + weight,
                        SourceList = list,
                        MaxCount = list.MaxCount
                    };
                    maxWeight += weight;
                    newList.Add(wItem);
                }
                list.WeightRight = maxWeight;
            }
            var result = new ParsedList();
            result.List = newList;
            result.MaxWeight = maxWeight;

            result.Limitations = new List<LimitationParsed>(Limitations.Count);
            foreach (var lim in Limitations)
                result.Limitations.Add(new LimitationParsed(lim));

            // Formula-based lists are handed to the caller as is and are never stored.
            if (!customFormula)
                defaultList = result;

            return result;
        }

        /// <summary>
        /// Returns a list the caller may consume with Use. The cached default is copied first so
        /// that it stays intact for later calls.
        /// </summary>
        public ParsedList ParseList(Expression _weightFormula = null, Expression.Arg[] _customArguments = null)
        {
            var result = ParseListCached(_weightFormula, _customArguments);
            return result == defaultList ? new ParsedList(result) : result;
        }

        /// <summary>
        /// Reads the total without consuming anything, so the cached list can be used directly.
        /// </summary>
        public float GetTotalWeight(Expression _weightFormula = null)
        {
            var cache = ParseListCached(_weightFormula);
            return cache.MaxWeight;
        }

        /// <summary>
        /// Draws from a fresh or cached list without calling Use. Repeated calls are independent
        /// draws, and the method throws if the list is empty, because FindRandom then returns null.
        /// </summary>
        public ItemData FindRandom(Expression _weightFormula = null)
        {
            return FindRandom(ParseListCached(_weightFormula)).Item;
        }

        public WeightedItem Find(ItemData _item, Expression _weightFormula = null)
        {
            return Find(ParseListCached(_weightFormula), _item);
        }
        /// <summary>
        /// Returns the first entry holding the item, or null if it was filtered out or had no
        /// weight.
        /// </summary>
        public WeightedItem Find(ParsedList _cache, ItemData _item)
        {
            return _cache.List.Find(t => t.Item == _item);
        }

        /// <summary>
        /// Binary search over the ordered intervals for a random value in [0, MaxWeight]. An empty
        /// list returns null.
        /// </summary>
        public WeightedItem FindRandom(ParsedList _cache)
        {
            if (_cache.List.Count == 0)
                return null;
            var randVal = UnityEngine.Random.Range(0, _cache.MaxWeight);
            int left = 0;
            int right = _cache.List.Count - 1;
            do
            {
                // When the search narrows to one index, that entry is returned. This also covers a
                // value equal to MaxWeight, which lies past every half-open interval and ends on
                // the last entry.
                if (left >= right)
                    return _cache.List[Math.Min(left, right)];
                int middle = (left + right) / 2;
                var item = _cache.List[middle];
                // Example with [0,2), [2,5), [5,6): 4.1 hits the middle entry at once; 5.5 moves
                // left to 2, so left equals right and the last entry is returned.
                if (randVal >= item.WeightLeft && randVal < item.WeightRight)
                    return item;
                else if (randVal >= item.WeightRight)
                    left = middle + 1;
                else
                    right = middle;
            } while (true);
        }
    }

    /// <summary>
    /// One item source in a group: a concrete item, or, when Item is null, every item matching
    /// TagMask and not excluded by TagMaskNegate.
    /// </summary>
    [Serializable]
    public class TagItem
    {
        public ItemData Item = null;
        public int TagMask = ~0;
        public int TagMaskNegate = 0;
    }


    /// <summary>
    /// Per weight formula: an array indexed by item id holding the last computed weight, with -1
    /// meaning not computed.
    /// </summary>
    private static Dictionary<Expression, float[]> weightCaches = new Dictionary<Expression, float[]>();
    /// <summary>
    /// Per weight formula: the group each cached weight was computed for. A hit needs the same
    /// group, because group weight and arguments feed the formula.
    /// </summary>
    private static Dictionary<Expression, WeightedItemBase[]> weightCacheGroups = new Dictionary<Expression, WeightedItemBase[]>();
    /// <summary>
    /// The player level the caches were built at. A different level clears both dictionaries.
    /// </summary>
    private static int weightCacheLevel = -1;

    /// <summary>
    /// Requested items are limited to what the player can produce; reward items are not filtered
    /// that way.
    /// </summary>
    public WeightedList RequestList = new WeightedList() { CheckItemLevels = true };
    public WeightedList RewardList = new WeightedList() { CheckItemLevels = false };
    [SerializeField]
    private QuestType category;
    public List<PremadeQuest> PremadeQuests = new List<PremadeQuest>();

    public int PremadeQuestMaxID = -1;

    public bool skipPremades = false;

    public List<Expression.Arg> Arguments = new List<Expression.Arg>();

    public TaskData() { }

    /// <summary>
    /// Changing the category calls SettingsFree while the old category is still set, then stores
    /// the new one and calls SetChanged. Setting the same value does nothing.
    /// </summary>
    public QuestType Category
    {
        get { return category; }
        set
        {
            if (category == value)
                return;
            SettingsFree();
            category = value;
            SetChanged();
        }
    }

    /// <summary>
    /// The clone's category is set through the property so the same change handling runs on it.
    /// </summary>
    public override DatabaseEntry Duplicate(int _id)
    {
        var clone = base.Duplicate(_id) as TaskData;
        clone.Category = Category;
        return clone;
    }
    public override string GetCategoryKey()
    {
        return Category.ToString();
    }
    public override byte GetCategoryID()
    {
        return (byte)Category;
    }

    public override void SetCategory(byte _categoryID)
    {
        Category = (QuestType)_categoryID;
    }

	public override List<ScriptableObject> ComponentList() {
		return null;
	}

    /// <summary>
    /// Expression inputs for a concrete stack: item level l, player level L, price P, use
    /// experience E, and C as this stack's own count.
    /// </summary>
    private static Expression.Arg[] GetItemInfo(Item _item)
    {
        return new Expression.Arg[]
        {
            new Expression.Arg("l", _item.Data.Level),
            new Expression.Arg("L", Player.Current.level),
            new Expression.Arg("P", _item.Data.BasicPrice),
            new Expression.Arg("E", _item.Data.ExpOnUse),
            new Expression.Arg("C", (int)_item.Count)
        };
    }

    /// <summary>
    /// Same inputs for an item type. Here C is the player's owned count, and A is the requested
    /// count from the player's items.
    /// </summary>
    private static Expression.Arg[] GetItemInfo(ItemData _item)
    {
        return new Expression.Arg[]
        {
            new Expression.Arg("l", _item.Level),
            new Expression.Arg("L", Player.Current.level),
            new Expression.Arg("P", _item.BasicPrice),
            new Expression.Arg("E", _item.ExpOnUse),
            new Expression.Arg("C", Player.Current.Items.ItemCount(_item.id)),
            new Expression.Arg("A", Player.Current.Items.GetItemRequested(_item.id))
        };
    }

    /// <summary>
    /// Evaluates a formula for an item stack with argument lists in this order: formula's saved
    /// arguments, group arguments, item info, then each additional list. The result is rounded to
    /// an int.
    /// </summary>
    public static int CalculateForItem(Expression _formula, Item _item, WeightedItemBase _group, params IList<Expression.Arg>[] _additionalArguments)
    {
        IList<Expression.Arg>[] args = new IList<Expression.Arg>[3 + (_additionalArguments != null ? _additionalArguments.Length : 0)];
        args[0] = _formula.SavedArguments;
        args[1] = _group.Arguments;
        args[2] = GetItemInfo(_item);
        if (_additionalArguments != null)
            for (int i = _additionalArguments.Length - 1; i >= 0; --i)
                args[3 + i] = _additionalArguments[i];
        return Mathf.RoundToInt((float)_formula.Evaluate(args));
    }

    /// <summary>
    /// Same as above, but item info comes from the item type, so C and A describe the player's
    /// inventory.
    /// </summary>
    public static int CalculateForItem(Expression _formula, ItemData _item, WeightedItemBase _group, params IList<Expression.Arg>[] _additionalArguments)
    {
        IList<Expression.Arg>[] args = new IList<Expression.Arg>[3 + (_additionalArguments != null ? _additionalArguments.Length : 0)];
        args[0] = _formula.SavedArguments;
        args[1] = _group.Arguments;
        args[2] = GetItemInfo(_item);
        if (_additionalArguments != null)
            for (int i = _additionalArguments.Length - 1; i >= 0; --i)
                args[3 + i] = _additionalArguments[i];
        return Mathf.RoundToInt((float)_formula.Evaluate(args));
    }

    /// <summary>
    /// Group-level version without item info; the result is still rounded to an int.
    /// </summary>
    public static int Calculate(Expression _formula, WeightedItemBase _group, params IList<Expression.Arg>[] _additionalArguments)
    {
        IList<Expression.Arg>[] args = new IList<Expression.Arg>[2 + (_additionalArguments != null ? _additionalArguments.Length : 0)];
        args[0] = _formula.SavedArguments;
        args[1] = _group.Arguments;
        if (_additionalArguments != null)
            for (int i = _additionalArguments.Length - 1; i >= 0; --i)
                args[2 + i] = _additionalArguments[i];
        return Mathf.RoundToInt((float)_formula.Evaluate(args));
    }

    /// <summary>
    /// Evaluates with only the saved arguments and the extra lists, and returns the unrounded
    /// float. Generate uses it for prices, caps and probabilities.
    /// </summary>
    public static float Calculate(Expression _formula, params IList<Expression.Arg>[] _additionalArguments)
    {
        IList<Expression.Arg>[] args = new IList<Expression.Arg>[1 + (_additionalArguments != null ? _additionalArguments.Length : 0)];
        args[0] = _formula.SavedArguments;
        if (_additionalArguments != null)
            for (int i = _additionalArguments.Length - 1; i >= 0; --i)
                args[1 + i] = _additionalArguments[i];
        return (float)_formula.Evaluate(args);
    }

    /// <summary>
    /// Cached weight lookup keyed by formula object, item id and group. Both caches are dropped on
    /// a level change, and the static inventory handler resets single entries.
    /// </summary>
    public static float CalculateWeight(Expression _weightFormula, ItemData _item, WeightedItemBase _group)
    {
        if (weightCacheLevel != Player.Current.level)
        {
            weightCaches.Clear();
            weightCacheGroups.Clear();
            weightCacheLevel = Player.Current.level;
        }
        float[] cache;
        WeightedItemBase[] groups;
        // A cached value is used only if it is not negative and was computed for this same group.
        // A negative weight is stored but never served, so it is evaluated again next time.
        if (weightCaches.TryGetValue(_weightFormula, out cache))
        {
            groups = weightCacheGroups[_weightFormula];
            var w = cache[_item.id];
            if (w >= 0 && groups[_item.id] == _group)
                return w;
        }
        else
        {
            // A new cache gets one slot per id up to ItemDatabase.maxID, all set to -1.
            cache = new float[ItemDatabase.instance.maxID + 1];
            for (int i = cache.Length - 1; i >= 0; --i)
                cache[i] = -1;
            groups = new WeightedItemBase[cache.Length];
            weightCaches.Add(_weightFormula, cache);
            weightCacheGroups.Add(_weightFormula, groups);
        }
        var result = (float)_weightFormula.Evaluate(_weightFormula.SavedArguments, _group.Arguments, new Expression.Arg[]
        {
            new Expression.Arg("W", _group.Weight),
            new Expression.Arg("l", _item.Level),
            new Expression.Arg("C", Player.Current.Items.ItemCount(_item.id)),
            new Expression.Arg("A", Player.Current.Items.GetItemRequested(_item.id)),
            new Expression.Arg("L", Player.Current.level)
        });

        cache[_item.id] = result;
        groups[_item.id] = _group;
        return result;
    }

    /// <summary>
    /// Uncached variant: the extra arguments can change the result, so nothing is stored.
    /// </summary>
    public static float CalculateWeight(Expression _weightFormula, ItemData _item, WeightedItemBase _group, Expression.Arg[] _additionalArguments)
    {
        var result = (float)_weightFormula.Evaluate(_weightFormula.SavedArguments, _group.Arguments, _additionalArguments, new Expression.Arg[]
        {
            new Expression.Arg("W", _group.Weight),
            new Expression.Arg("l", _item.Level),
            new Expression.Arg("C", Player.Current.Items.ItemCount(_item.id)),
            new Expression.Arg("A", Player.Current.Items.GetItemRequested(_item.id)),
            new Expression.Arg("L", Player.Current.level)
        });

        return result;
    }

    #region Generation
    /// <summary>
    /// Builds one quest with all tasks combined, a random or given target, and one reward block.
    /// </summary>
    public QuestInfo Generate(params Expression.Arg[] _customArguments)
    {
        return Generate(null, -1, false, _customArguments);
    }

    public QuestInfo Generate(ItemData _targetItem, int _targetCount = -1, params Expression.Arg[] _customArguments)
    {
        return Generate(_targetItem, _targetCount, false, _customArguments);
    }

    /// <summary>
    /// Generates tasks with per-task reward blocks and splits them into one quest per task. It
    /// returns an empty list only when the target item is not in the request pool.
    /// </summary>
    public List<QuestInfo> GenerateMulti(ItemData _targetItem = null, params Expression.Arg[] _customArguments)
    {
        var general = Generate(_targetItem, -1, true, _customArguments);
        if (general == null)
            return new List<QuestInfo>();
        var result = new List<QuestInfo>(general.tasks.Count);
        int justCounterFuckIt = 0;
        for (int taskIndex = 0; taskIndex < general.tasks.Count; ++taskIndex)
        {
            var q = new QuestInfo();
            q.state = general.state;
            q.type = this.category;
            q.Owner = this;
            q.tasks.Add(general.tasks[taskIndex]);
            // Rewards come in blocks separated by null. Example: [gold0, item0, null, gold1] gives
            // the first quest gold0 and item0, and the second quest gold1. The shared index
            // carries on from the last separator.
            while (justCounterFuckIt < general.rewards.Count)
            {
                var reward = general.rewards[justCounterFuckIt];
                ++justCounterFuckIt;
                if (reward == null)
                    break;
                q.rewards.Add(reward);
            }
            result.Add(q);
        }
        return result;
    }

    /// <summary>
    /// Working record for a picked entry: the chosen stack, plus its unit price for task counting
    /// and for reward counting.
    /// </summary>
    class TempItem
    {
        public Item Item;
        public WeightedItem Source;
        public float CalculatedPriceTask;
        public float CalculatedPriceReward;
        public TempItem(WeightedItem _source)
        {
            Source = _source;
        }
        public TempItem(WeightedItem _source, TaskDatabase.CategorySettings _settings)
        {
            Source = _source;
            this.CalculatedPriceTask = Source.Item.BasicPrice;
            this.CalculatedPriceReward = this.CalculatedPriceTask;
            Calculate(_settings);
        }
        public void Calculate(TaskDatabase.CategorySettings _settings)
        {
            // Prices start at the item's BasicPrice and are replaced only by the formulas that are
            // defined. Each formula gets its saved arguments, the source group's arguments and the
            // item's info.
            if (_settings.TaskPositionPrice.IsDefined() || _settings.RewardPositionPrice.IsDefined())
            {
                var args = GetItemInfo(this.Source.Item);
                if (_settings.TaskPositionPrice.IsDefined())
                    this.CalculatedPriceTask = (float)_settings.TaskPositionPrice.Evaluate(new IList<Expression.Arg>[]
                        {
                            _settings.TaskPositionPrice.SavedArguments,
            this.Source.SourceList.Arguments,
                             args
                        });
                if (_settings.RewardPositionPrice.IsDefined())
                    this.CalculatedPriceReward = (float)_settings.RewardPositionPrice.Evaluate(new IList<Expression.Arg>[]
                        {
                            _settings.RewardPositionPrice.SavedArguments,
                            this.Source.SourceList.Arguments,
                             args
                        });
            }
        }
    }

    /// <summary>
    /// Core generation. When _separateTasks is true, rewards are computed per task and joined with
    /// null separators. Without a target, tasks are drawn at random; with a target, only that item
    /// is used and null is returned if it is not in the pool.
    /// </summary>
    private QuestInfo Generate(ItemData _targetItem = null, int _targetCount = -1, bool _separateTasks = false, params Expression.Arg[] _customArguments)
    {
        var result = new QuestInfo();
        result.state = QuestState.Active;
        result.OwnerID = this.id;
        result.type = this.category;
        var taskCategory = ((TaskDatabase)Owner).Settings.Find(t => t.Category == Category);

        var rand = new Expression.Arg("R", UnityEngine.Random.value);

        
        // Two extra slots hold R, a random value in [0,1] shared by every formula in this quest,
        // and L, the player level.
        Expression.Arg[] commonArguments = new Expression.Arg[Arguments.Count + (_customArguments != null ? _customArguments.Length : 0) + 2];
        {
            int index = 0;
            foreach (var t in Arguments)
                commonArguments[index++] = t;

            if (_customArguments != null)
                foreach (var t in _customArguments) 
                    commonArguments[index++] = t;

            commonArguments[index++] = rand;

            commonArguments[index] = new Expression.Arg("L", Player.Current.level);
        }
        


        // PF is the total task price, and it is also passed to every count, reward and probability
        // formula below.
        var tasksPrice = Calculate(taskCategory.TaskPrice, commonArguments);
        var tasksMaximumSize = Calculate(taskCategory.TaskSize, commonArguments);
        var tasksCountMaximum = UnityEngine.Mathf.RoundToInt(Calculate(taskCategory.TaskPositionsMax, commonArguments));
        var tasksPriceArgument = new Expression.Arg("PF", tasksPrice);

        float tasksCurrentSize = 0;
        var tasks = new List<TempItem>();


        // A consumable copy of the request list, weighted with the category's task formula when
        // one is defined.
        var currentRequestWeightCache = RequestList.ParseList(taskCategory.TaskWeightFormula, _customArguments);
        if (_targetItem == null)
        {
            // Every pick goes through Use, which lowers that group's count, so the pool keeps
            // shrinking. The loop therefore ends even when picks are skipped for the size cap.
            while (tasks.Count < tasksCountMaximum)
            {
                var item = RequestList.FindRandom(currentRequestWeightCache);
                if (item == null)
                    break;

                currentRequestWeightCache.Use(item);

                // A pick that would push the total size past the cap is consumed but not added,
                // and later, smaller picks can still fit.
                var newSize = tasksCurrentSize + item.SourceList.Size;
                if (newSize > tasksMaximumSize)
                    continue;
                tasks.Add(new TempItem(item, taskCategory));
                tasksCurrentSize = newSize;
            }
        }
        else
        {
            // Only entries that survived parsing can be targeted. The single task's size becomes
            // the whole task size.
            var item = currentRequestWeightCache.List.Find(t => t.Item == _targetItem);
            if (item != null)
            {
                tasks.Add(new TempItem(item, taskCategory));
                tasksCurrentSize = item.SourceList.Size;
            }
            else
                return null;
        }



        for (int taskIndex = 0; taskIndex < tasks.Count; ++taskIndex)
        {
            TempItem task = tasks[taskIndex];
            var entry = task.Source;

            // Target count if the price were spread over tasks by size. Example: PF 100, S 1, SF 2
            // and price 10 give 100*1/(2*10) = 5. The minimum is 1.
            var plannedCount = Mathf.Max(Mathf.RoundToInt(tasksPrice * entry.SourceList.Size / (tasksCurrentSize * task.CalculatedPriceTask)), 1);
            int actualCount = 0;
            // An explicit target count overrides the formula. Otherwise TaskItemCount is evaluated
            // with PF, S, SF and P, with a floor of 1.
            if (_targetCount != -1)
                actualCount = _targetCount;
            else
                actualCount = Math.Max(1, CalculateForItem(taskCategory.TaskItemCount,
                                                    entry.Item,
                                                    entry.SourceList,
                                                    commonArguments,
                                                    new Expression.Arg[]
                                                    {
                                                        tasksPriceArgument,
                                                        new Expression.Arg("S", entry.SourceList.Size),
                                                        new Expression.Arg("SF", tasksCurrentSize),
                                                        new Expression.Arg("P", task.CalculatedPriceTask)
                                                    }));
            task.Item = new Item(entry.Item, actualCount);

            if (actualCount != plannedCount)
            {
                // The total size grows or shrinks by how far the actual count strays from the
                // planned one. Example: planned 5, actual 7, S 1 add 0.4 to SF, so earlier counts
                // are redone with the new SF.
                tasksCurrentSize += entry.SourceList.Size * (((float)actualCount - (float)plannedCount) / plannedCount);
                // Only tasks before this one are recomputed. Later tasks read the updated SF when
                // their own turn comes.
                for (int tmpIndex = taskIndex - 1; tmpIndex >= 0; --tmpIndex)
                {
                    var tmp = tasks[tmpIndex];
                    tmp.Item.Count = Math.Max(1, CalculateForItem(taskCategory.TaskItemCount,
                                                         tmp.Source.Item,
                                                         tmp.Source.SourceList,
                                                         commonArguments,
                                                         new Expression.Arg[]
                                                         {
                                                                    tasksPriceArgument,
                                                                    new Expression.Arg("S", tmp.Source.SourceList.Size),
                                                                    new Expression.Arg("SF", tasksCurrentSize),
                                                                    new Expression.Arg("P", tmp.CalculatedPriceTask)
                                                         }));
                }
            }
        }

        foreach (var t in tasks)
            result.tasks.Add(new QuestTask()
            {
                itemCount = t.Item.Count,
                itemID = t.Item.id,
                type = QuestTaskType.Items_Get
            });

        List<TempItem>[] rewardsDivided;
        // Separate mode gives each task its own reward group; otherwise one group holds all tasks.
        if (_separateTasks)
        {
            rewardsDivided = new List<TempItem>[tasks.Count];
            for (int i = tasks.Count - 1; i >= 0; --i)
                rewardsDivided[i] = new List<TempItem>() { tasks[i] };
        }
        else
        {
            rewardsDivided = new List<TempItem>[1];
            rewardsDivided[0] = tasks;
        }

        // One running total per currency setting, in the category's order.
        Item[] currencyRewards = new Item[taskCategory.CurrencyRewards.Count]; //gold, exp and everything
        for (int i = currencyRewards.Length - 1; i >= 0; --i)
            currencyRewards[i] = new Item(taskCategory.CurrencyRewards[i].Type, 0);

        for(int i = 0; i < rewardsDivided.Length; ++i)
        {
            // From the second group on, a null separator is added and the totals are reset so each
            // group gets its own currency rewards.
            if (i > 0)
            {
                result.rewards.Add(null);
                for (int currencyIndex = currencyRewards.Length - 1; currencyIndex >= 0; --currencyIndex)
                    currencyRewards[currencyIndex].Count = 0;
            }
            var tasksCur = rewardsDivided[i];
            // Each currency total adds its PriceFormula result for every task in the group. The
            // concrete stack is passed, so C is the task's count.
            foreach (var task in tasksCur)
                for (int rewardTypeIndex = currencyRewards.Length - 1; rewardTypeIndex >= 0; --rewardTypeIndex)
                    currencyRewards[rewardTypeIndex].Count = (int)currencyRewards[rewardTypeIndex].Count + CalculateForItem(taskCategory.CurrencyRewards[rewardTypeIndex].PriceFormula,
                                                                                                                            task.Item,
                                                                                                                            task.Source.SourceList,
                                                                                                                            commonArguments);

            int priceCoin = 0;
            //gold, experience and everything
            for (int rewardIndex = 0; rewardIndex < currencyRewards.Length; ++rewardIndex)
            {
                var reward = currencyRewards[rewardIndex];
                // The basic currency total is kept as P for the drop probability formula. Only
                // positive totals become rewards.
                if (reward.id == ItemDatabase.instance.basicCurrencyId)
                    priceCoin = (int)reward.Count;
                if ((int)reward.Count > 0)
                    result.rewards.Add(new QuestReward()
                        {
                            itemID = reward.id,
                            itemCount = (int)reward.Count,
                            type = QuestRewardType.Items,
                            visibility = taskCategory.CurrencyRewards[rewardIndex].Visibility
                        });
            }


            // Item rewards for this group are skipped when a uniform random value exceeds the
            // probability. A result of 1 or more always continues to the item rewards.
            var rewardProbability = Calculate(taskCategory.ItemDropProbability, commonArguments, new Expression.Arg[] { new Expression.Arg("P", priceCoin), tasksPriceArgument });
            if (Random.value > rewardProbability)
                continue;

            var rewards = new List<TempItem>();

            // The task size and cap variables are reused for rewards, with their own size and
            // position limits.
            tasksCurrentSize = 0;
            tasksMaximumSize = Calculate(taskCategory.RewardSize, commonArguments);
            tasksCountMaximum = UnityEngine.Mathf.RoundToInt(Calculate(taskCategory.RewardPositionsMax, commonArguments));

            // Parsed again for each group, with no custom arguments, so every group draws from the
            // full reward pool.
            var currentRewardWeightCache = RewardList.ParseList(taskCategory.RewardWeightFormula);
            while (rewards.Count < tasksCountMaximum)
            {
                var item = RewardList.FindRandom(currentRewardWeightCache);
                if (item == null)
                    break;

                currentRewardWeightCache.Use(item);

                var newSize = tasksCurrentSize + item.SourceList.Size;
                if (newSize > tasksMaximumSize)
                    continue;
                rewards.Add(new TempItem(item, taskCategory));
                tasksCurrentSize = newSize;
            }

            // Each reward count comes from RewardItemCount with PF, the group size S, the total
            // reward size SF and the reward price P, with a floor of 1. Visibility comes from the
            // source group.
            foreach (var reward in rewards)
            {
                int subCount = Math.Max(1, CalculateForItem(taskCategory.RewardItemCount,
                                                     reward.Source.Item,
                                                     reward.Source.SourceList,
                                                     commonArguments,
                                                     new Expression.Arg[]
                                                     {
                                                            tasksPriceArgument,
                                                            new Expression.Arg("S", reward.Source.SourceList.Size),
                                                            new Expression.Arg("SF", tasksCurrentSize),
                                                            new Expression.Arg("P", reward.CalculatedPriceReward)
                                                     }));
                result.rewards.Add(new QuestReward()
                {
                    itemID = reward.Source.Item.id,
                    itemCount = subCount,
                    visibility = reward.Source.SourceList.Visibility,
                    type = QuestRewardType.Items
                });
            }
        }
        return result;
    }
    #endregion Generation
}
