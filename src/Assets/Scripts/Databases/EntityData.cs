/*
 * Database entry for a buildable entity: its category, behaviour type and an ordered array of shop
 * packs, each with level, population and own-count requirements plus price, build time and
 * rewards. Getters pick the pack for a player with GetPack or GetPackLast and read one field from
 * it, falling back to zero, null or a zero basic-currency price when no pack applies. CanBuy
 * merges GetPackLast's failure flags with a veto from the static OnCanBuy event and a parent-count
 * check.
 */
using UnityEngine;
using Mimenia.SDK;
using System;
using System.Linq;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using Mimenia.SDK.Items;

#pragma warning disable 649 
[Serializable]
public class EntityData : DatabaseEntry
{
	public Sprite IconGUI;
	/// <seealso cref="EntityDatabase.categorySettings"/>
	public TypeSerialized IndividualBehaviour;
	public int levelCount;
	public GameObject prefab;
	public string soundOnPurchase;
	/// <summary>
	/// Starts with one default pack; an empty array makes CanBuy and GetPackLast report
	/// FailNotBuyable.
	/// </summary>
	public EntityBuildData[] shopPacks = new EntityBuildData[] { new EntityBuildData() };

	[SerializeField,UsedImplicitly]
	private EntityCategory category;
	public EntityCategory Category
	{
		get { return category; }
		set
		{
			// A no-op when unchanged; otherwise SettingsFree runs while the old category is still
			// stored, then the entry is marked changed.
			if (category == value)
				return;
			SettingsFree();
			category = value;
			SetChanged();
		}
	}

	public bool NeedPath
	{
		get
		{
			return Category == EntityCategory.Factory ||
				category == EntityCategory.Yard ||
				category == EntityCategory.House ||
				category == EntityCategory.Administration;
		}
	}

	/// <seealso cref="IndividualBehaviour"/>
	public Type GetBehaviour()
	{
		// Resolution order: the entry's IndividualBehaviour, then the category's CustomBehaviour,
		// then the database-wide DefaultBehaviour.
		var sett = EntityDatabase.instance.categorySettings.Find(_c => _c.category == category);
		if (IndividualBehaviour != null)
			return IndividualBehaviour;
		else
		{
			Type behaviour = sett.CustomBehaviour == null ? EntityDatabase.instance.DefaultBehaviour : sett.CustomBehaviour;
			return behaviour;
		}
	}

	public int GetMaximum(Player _player = null)
	{
		var pack = GetPackLast(_player);
		return pack != null ? pack.maxSelfCount : 0;
	}

	public int GetMinLevel()
	{
		// Smallest level over all packs, with -1 as the unset marker: levels 3, 1, 5 give 3, then
		// 1, then keep 1. Empty shopPacks returns -1.
		int lvl = -1;
		foreach (var p in shopPacks)
			if(lvl > p.level || lvl < 0)
				lvl = p.level;
		return lvl;
	}

	public Item GetPrice(Player _player = null)
	{
		var pack = GetPack(_player);
		return pack != null ? new Item(pack.itemType, pack.price) : new Item(ItemDatabase.instance.basicCurrency, 0);
	}

	public Item SellPrice(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;
		// Uses the owned count minus one, i.e. the pack that applied when the last owned copy was
		// bought; GetPack takes count before population.
		var pack = GetPack(_player.level, _player.Entities.GetEntities(this).Count - 1, _player.Population.Value);
		return pack != null ? new Item(pack.itemType, pack.price) : new Item(ItemDatabase.instance.basicCurrency, 0);
	}

	public int GetBuildTime(Player _player = null)
	{
		var pack = GetPack(_player);
		return pack != null ? pack.time : 0;
	}

	public int GetBuildReward(Player _player = null)
	{
		var pack = GetPack(_player);
		return pack != null? pack.expOnBuild : 0;
	}

	public EntityData GetParent(Player _player = null)
	{
		var pack = GetPack(_player);
		return pack != null ? pack.Parent : null;
	}

	public int GetParentsRequired(Player _player = null)
	{
		var pack = GetPack(_player);
		return pack != null ? pack.minParentCount : 0;
	}

	#region Can buy check
	/// <summary>
	/// The implicit conversions let methods return a bare CanBuyResult and let callers treat the
	/// info as its result.
	/// </summary>
	public struct CanBuyInfo
	{
		public CanBuyResult Type;
		public string Message;

		public CanBuyInfo(CanBuyResult _type, string _msg)
		{
			Type = _type;
			Message = _msg;
		}

		public CanBuyInfo(CanBuyResult _type)
		{
			Type = _type;
			Message = _type.ToString();
		}

		public static implicit operator CanBuyInfo(CanBuyResult _result)
		{
			return new CanBuyInfo(_result);
		}

		public static implicit operator CanBuyResult(CanBuyInfo _result)
		{
			return _result.Type;
		}
	}

	/// <summary>
	/// Bit flags: Success is zero, so any set bit is a failure, and several reasons combine with |.
	/// </summary>
	[Flags]
	public enum CanBuyResult : byte
	{
		FailNotBuyable = 1 << 0,
		FailInsufficientLevel = 1 << 1,
		FailLimitReached = 1 << 2,
		FailNeedParent = 1 << 3,
		FailPoplulationLimit = 1 << 4,
		FailCustom = 1 << 5,
		Success = 0x00
	}

	/// <summary>
	/// Handlers run in subscription order on the same ref variables; leaving _canBuy false vetoes
	/// the purchase with _message as the text.
	/// </summary>
	public delegate void CanBuyDelegate(EntityData _entity, ref bool _canBuy, ref string _message);
	public static event CanBuyDelegate OnCanBuy;

	/// <returns><c>Mimenia.EntityData.CanBuyResult.Success</c> if player can buy this entity</returns>
	public CanBuyInfo CanBuy(Player _player = null)
	{
		if (shopPacks.Length == 0)
			return CanBuyResult.FailNotBuyable;

		if (_player == null)
			_player = Player.Current;

		var result = CanBuyResult.Success;

		var last = GetPackLast(ref result, _player);

		// The veto hook runs even when GetPackLast already failed, and its flag is added to those
		// failures.
		if (OnCanBuy != null)
		{
			bool cont = true;
			string message = CanBuyResult.FailCustom.ToString();
			OnCanBuy(this, ref cont, ref message);

			if (!cont)
				return new CanBuyInfo(result | CanBuyResult.FailCustom, message);
		}

		if (last == null)
			return result;

		var pack = GetPack(_player);

		if (pack == null || pack.Parent == null)
			return result;

		return _player.Entities.GetEntities(pack.Parent).Count >= pack.minParentCount ? result : result | CanBuyResult.FailNeedParent;
	}
	#endregion

	/// <summary>
	/// Returns last EntityBuildData that was available for build when current packBuilt was built.
	/// </summary>
	/// <param name="_player">If null Player.Current will be used.</param>
	[CanBeNull]
	public EntityBuildData GetPackLast(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;
		// The inner overload takes level, population, count, unlike GetPack's level, count,
		// population.
		return GetPackLast(_player.level, _player.Population.Value, _player.Entities.GetEntities(this).Count);
	}
	/// <summary>
	/// Returns last EntityBuildData that was available for build when current packBuilt was built.
	/// </summary>
	[CanBeNull]
	public EntityBuildData GetPackLast(int _level, int _population, int _count)
	{
		var result = CanBuyResult.Success;
		return GetPackLast(ref result, _level, _population, _count);
	}

	/// <summary>
	/// Returns last EntityBuildData that was available for build when current packBuilt was built.
	/// </summary>
	/// <param name="_player">If null Player.Current will be used.</param>
	[CanBeNull]
	public EntityBuildData GetPackLast(ref CanBuyResult _result, Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;
		return GetPackLast(ref _result, _player.level, _player.Population.Value, _player.Entities.GetEntities(this).Count);
	}

	/// <summary>
	/// Returns last EntityBuildData that was available for build when current packBuilt was built.
	/// </summary>
	[CanBeNull]
	public EntityBuildData GetPackLast(ref CanBuyResult _result, int _level, int _population, int _count)
	{
		if (shopPacks.Length == 0)
		{
			_result |= CanBuyResult.FailNotBuyable;
			return null;
		}

		// Each tracker holds the highest pack index passing that one check alone, used to explain
		// a failure.
		int packByLvl = -1;
		int packByPopulation = -1;
		int packByCnt = -1;
		// Scanning from the end returns the highest-index pack passing all three checks; a
		// negative maxSelfCount means no cap.
		for (int i = shopPacks.Length - 1; i >= 0; --i)
		{
			var data = shopPacks[i];

			var isLvlOk = _level >= data.level;
			var isPopOk = _population >= data.PopulationRequired;
			var isCntOk = data.maxSelfCount < 0 || _count < data.maxSelfCount;
			if (isLvlOk && isPopOk && isCntOk)
				return data;

			if (isLvlOk)
				packByLvl = Math.Max(packByLvl, i);
			if (isPopOk)
				packByPopulation = Math.Max(packByPopulation, i);
			if (isCntOk)
				packByCnt = Math.Max(packByCnt, i);
		}
		
		// Failures are reported in this order: count cap, then level, then population, each only
		// when no pack at all passes it.
		if (packByCnt < 0)
		{
			_result |= CanBuyResult.FailLimitReached;
			return null;
		}
		if (packByLvl < 0)
		{
			_result |= CanBuyResult.FailInsufficientLevel;
			return null;
		}
		if (packByPopulation < 0)
		{
			_result |= CanBuyResult.FailPoplulationLimit;
			return null;
		}

		//хоть какая-нибудь одна из них должна нам подойти :/
		if (packByLvl > packByPopulation)
			_result |= CanBuyResult.FailPoplulationLimit;
		else
			_result |= CanBuyResult.FailInsufficientLevel;

		return null;
	}

	/// <summary>
	/// Returns an EntityBuildData appropriate for current player or the last one from shopPacks if no data fits.
	/// </summary>
	/// <param name="_player">Player.Current is used if null.</param>
	[CanBeNull]
	public EntityBuildData GetPack(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;
		return GetPack(_player.level, _player.Entities.GetEntities(this).Count, _player.Population.Value);
	}

	/// <summary>
	/// Returns an EntityBuildData appropriate for current player or the last one from shopPacks if no data fits.
	/// </summary>
	[CanBeNull]
	public EntityBuildData GetPack(int _level, int _count, int _population)
	{
		EntityBuildData last = null;
		
		// Walks packs in array order and stops at the first whose level exceeds _level, so packs
		// after it are never considered.
		for (int i = 0; i < shopPacks.Length; i++)
		{
			EntityBuildData data = shopPacks[i];

			if (_level < data.level)
				break;

			// Skips packs whose own-count cap is already reached; a negative cap never blocks.
			if (_count >= data.maxSelfCount && data.maxSelfCount >= 0)
				continue;

			// The first eligible pack is kept; a later one replaces it only if the player's
			// population exceeds its PopulationRequired and its maxSelfCount is below the kept
			// one's.
			if (last == null || (data.PopulationRequired < _population && data.maxSelfCount < last.maxSelfCount))
				last = data;
		}

		// When nothing was chosen, GetPackLast is tried, and it can also return null.
		return last ?? GetPackLast(_level, _population, _count);
	}

	#region Overrides of DatabaseEntry

	public override List<ScriptableObject> ComponentList()
	{
		return EntityConnections.CategoryComponentList(Category);
	}

	public override DatabaseEntry Duplicate(int _id)
	{
		var baseObj = base.Duplicate(_id);
		((EntityData)baseObj).Category = Category;
		return baseObj;
	}

	public override string GetCategoryKey()
	{
		return Category.ToString();
	}

	public override byte GetCategoryID()
	{
		// The category's byte value is its id; SetCategory casts it back through the Category
		// setter.
		return (byte) Category;
	}

	public override void SetCategory(byte _categoryID)
	{
		Category = (EntityCategory) _categoryID;
	}
	#endregion
}

[Serializable]
public class EntityBuildData
{
	[UnityEngine.SerializeField, DatabaseEntryFilter("currency")]
	private ItemData _itemType;
	public ItemData itemType
	{
		get
		{
			// Lazily defaults to the first currency-category item and stores it in the field;
			// stays null if no currency exists.
			if (_itemType == null)
			{
				var currencies = ItemDatabase.instance.getByCategory(ItemCategory.Currency);
				if (currencies.Count > 0)
					_itemType = (ItemData)currencies[0];
			}
			return _itemType;
		}
		set
		{
			_itemType = value;
		}
	}

	public Item Item
	{
		get { return new Item(itemType, price); }
	}

	public List<Item> FinalizePrice;
	public int price;
	public Int32 expOnBuild;
	public Int32 time;
	public EntityData Parent;
	public int minParentCount;
	public int level = 1;
	public int maxSelfCount = -1;
	public int PopulationRequired;

	public EntityBuildData Clone()
	{
		return (EntityBuildData) MemberwiseClone();
	}
}

#pragma warning restore 649 
