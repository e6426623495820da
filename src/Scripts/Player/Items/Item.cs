/*
 * Represents inventory items as an integer id plus a count, looking up the item definition in
 * ItemDatabase.instance on each access instead of storing it. Item is the serialized
 * reference-type form, and its arithmetic operators change its count in place. ItemFloat is a
 * value-type variant with a fractional count, turned back into Item by Floor, Ceil or Round.
 * ItemLight is a bare id/count record that lazily builds one Item. Equality compares only the
 * resolved definition, never the count, and JSON uses the keys "n" for id and "c" for count.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;

namespace Mimenia.SDK.Items {
	[Serializable]
	public class Item : ISerializationCallbackReceiver {

        /// <summary>
        /// Legacy direct reference, kept only so that OnAfterDeserialize can move its id into _id
        /// when older serialized data is loaded.
        /// </summary>
        [SerializeField, HideInInspector] [Obsolete]
        private ItemData data;

		/// <summary>
		/// FormerlySerializedAs lets values saved under the old field name "dataId" load into _id;
		/// -1 means no item.
		/// </summary>
		[FormerlySerializedAs("dataId")]
		[SerializeField, Id(typeof(ItemDatabase)), Tooltip("ID предмета")]
		private int _id = -1;

		[Tooltip("Количество")]
		public ProtectedValue Count;

		/// <summary>
		/// Assigning null to Data sets _id to -1, so a default item is an empty slot with count 1.
		/// </summary>
		public Item() {
			Data = null;
			Count = 1;
		}

		public Item(int _id, int _pCount) {
			id = _id;
			Count = _pCount;
		}


		/// <summary>
		/// The copy goes through Data, so an id with no database entry becomes -1 in the copy, and
		/// a null source gives id -1 with count 0.
		/// </summary>
		public Item(Item _item) : this(_item != null ? _item.Data : null, _item != null ? _item.Count.count : 0) { }


		public Item(ItemData _data, int _count) : this(_data != null ? _data.id : -1, _count) { }

		/// <summary>
		/// Missing keys fall back to id -1 and count 0, the same keys that Serialize writes.
		/// </summary>
		public Item(JsonObject _data) : this(
				JSONHelper.Get(_data, "n", -1), JSONHelper.Get(_data, "c", 0)) { }

		[Obsolete("Use Name instead")]
		public string name { get { return Name; } }

		/// <summary>
		/// Nothing is cached: each read indexes the database with _id, and the setter stores only
		/// the definition's id.
		/// </summary>
		public ItemData Data {
			get { return ItemDatabase.instance[_id]; }
			set {
				_id = value != null ? value.id : -1;
			}
		}

		public Sprite Icon {
			get {
				var d = Data;
				return d != null ? d.icon : null;
			}
		}

		public int id {
			get { return _id; }
			set { _id = value; }
		}

		public string Name { get { return Data == null ? "NULL (" + _id + ")" : Data.name; } }

		public ItemCategory Category { get { return Data == null ? ItemCategory.None : Data.Category; } }

		public bool IsWeightless { get { return Data != null && Data.Weightless; } }


		/// <summary>
		/// Equal when both resolve to the same definition, whatever their counts; a null argument
		/// also counts as equal when this item has no definition.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null && Data == null)
				return true;

			var item = obj as Item;

			return item != null && Data == item.Data;
		}

		/// <summary>
		/// The stricter check: same id and same count. Both arguments must be non-null.
		/// </summary>
		public static bool IsIdentical(Item _first, Item _second) {
			return _first.id == _second.id
				&& ((int)_first.Count) == ((int)_second.Count);
		}

		/// <summary>
		/// Two null references are equal; otherwise two items whose ids both resolve to no
		/// definition also compare equal.
		/// </summary>
		public static bool operator ==(Item f1, Item f2) {
			if (((object)f1) == null || (((object)f2) == null))
				return (((object)f1) == null && ((object)f2) == null);

			return f1.Data == f2.Data;
		}

		public static bool operator !=(Item f1, Item f2) { return !(f1 == f2); }

		/// <summary>
		/// Mutates and returns the left item instead of building a new one; on a definition
		/// mismatch it logs an error and returns the left item unchanged.
		/// </summary>
		public static Item operator +(Item _left, Item _right) {
			if (_left == _right) {
				_left.Count = (int)_left.Count + (int)_right.Count;

				return _left;
			} else
				Debug.LogError("Can't add " + _right.Name + " to " + _left.Name);

			return _left;
		}

		public static Item operator -(Item _left, Item _right) {
			if (_left == _right) {
				_left.Count = (int)_left.Count - (int)_right.Count;

				return _left;
			} else
				Debug.LogError("Can't remove " + _right.Name + " from " + _left.Name);

			return _left;
		}

		/// <summary>
		/// Changes the count in place with no definition check, so x + 5 also changes x.
		/// </summary>
		public static Item operator +(Item _i1, int _value) {
			_i1.Count = (int)_i1.Count + _value;

			return _i1;
		}

		public static Item operator -(Item _i1, int _value) {
			_i1.Count = (int)_i1.Count - _value;

			return _i1;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override string ToString() {
			if (Data != null)
				return Data.name + " x" + Count;

			return "??? x" + Count;
		}

		public Item Clone() {
			return new Item(this);
		}

		/// <summary>
		/// The boosted part is truncated toward zero: 10 with 0.25 gives 10 + 2 = 12, and 7 with
		/// 0.5 gives 7 + 3 = 10. A boost of zero or less returns the value unchanged.
		/// </summary>
		public static int BoostValue(int _value, float _boost) {
			if (_boost > 0)
				return _value + (int)(_value * _boost);

			return _value;
		}

		/// <summary>
		/// Cloning happens before the boost check, so with _clone set a copy is returned even when
		/// nothing is boosted.
		/// </summary>
		public static Item BoostItem(Item _item, float _boost, bool _clone) {
			if (_clone)
				_item = _item.Clone();

			if (_boost <= 0)
				return _item;

			_item.Count = BoostValue((int)_item.Count, _boost);

			return _item;
		}

		/// <summary>
		/// With _clone set and no boost the loop still runs, filling the new array with unboosted
		/// copies.
		/// </summary>
		public static Item[] BoostItems(Item[] _items, float _boost, bool _clone) {
			if (_items == null)
				return null;

			var array = _clone ? new Item[_items.Length] : _items;

			if (_items.Length == 0 || (_boost <= 0 && !_clone))
				return array;

			for (var i = 0; i < _items.Length; i++)
				array[i] = BoostItem(_items[i], _boost, _clone);

			return array;
		}

		/// <summary>
		/// With no boost the copied list is returned at once and still holds the original Item
		/// references.
		/// </summary>
		public static List<Item> BoostItems(List<Item> _items, float _boost, bool _clone) {
			if (_items == null)
				return null;

			var array = _clone ? new List<Item>(_items) : _items;

			if (_items.Count == 0 || _boost <= 0)
				return array;

			for (var i = 0; i < _items.Count; i++)
				array[i] = BoostItem(_items[i], _boost, _clone);

			return array;
		}


        public virtual JsonObject Serialize() {
			return new JsonObject { { "n", id }, { "c", (int)Count } };
        }

        public void OnBeforeSerialize() { }

        /// <summary>
        /// Only a legacy reference with a non-negative id replaces _id.
        /// </summary>
        public void OnAfterDeserialize() {
            if(data != null && data.id >= 0) {
                _id = data.id;
            }
        }

        #region statics
        /// <summary>
        /// Shortcuts to the database's experience and two currency definitions.
        /// </summary>
        public static ItemData Experience { get { return ItemDatabase.instance.exp; } }
		public static ItemData Coin { get { return ItemDatabase.instance.basicCurrency; } }
		public static ItemData Gem { get { return ItemDatabase.instance.bankCurrency; } }

		public static int ExperienceID { get { return ItemDatabase.instance.expId; } }
		public static int CoinID { get { return ItemDatabase.instance.basicCurrencyId; } }
		public static int GemID { get { return ItemDatabase.instance.bankCurrencyId; } }
		#endregion
	}

    /// <summary>
    /// Holds the definition directly and a float count; its operators work on copies, so they never
    /// change the caller's value.
    /// </summary>
    [Serializable]
    public struct ItemFloat {
		[Tooltip("Данные ресурса")]
        public ItemData Data;

		[Tooltip("Количество")]
        public float Count;

		/// <summary>
		/// The count is cast to int before it is stored as a float.
		/// </summary>
		public ItemFloat(Item _item) {
			Data = _item.Data;
			Count = (int)_item.Count;
		}

		public ItemFloat(ItemFloat _item) {
			Data = _item.Data;
			Count = _item.Count;
		}

		public ItemFloat(ItemData _data, float _count) {
			Data = _data;
			Count = _count;
		}

		public int id {
			get { return Data == null ? -1 : Data.id; }
		}

		public string name {
			get { return Data == null ? "NULL" : Data.name; }
		}

		public ItemCategory Category {
			get { return Data == null ? ItemCategory.None : Data.Category; }
		}

		public int maxCapacity { get { return Player.Current.Items.Size; } }

		public bool IsWeightless { get { return Data != null && Data.Weightless; } }

		public override bool Equals(object obj) {
			if (obj == null && Data == null)
				return true;

			var item = obj as ItemFloat?;

			return item != null && Data == item.Value.Data;
		}

		public static bool operator ==(ItemFloat f1, ItemFloat f2) {
			return f1.Data == f2.Data;
		}

		public static bool operator !=(ItemFloat f1, ItemFloat f2) { return !(f1 == f2); }

		public static ItemFloat operator +(ItemFloat _left, ItemFloat _right) {
			if (_left == _right) {
				_left.Count += _right.Count;

				return _left;
			} else
				Debug.LogError("Can't add " + _right.SaveName + " to " + _left.SaveName);

			return _left;
		}

		public static ItemFloat operator -(ItemFloat _left, ItemFloat _right) {
			if (_left == _right) {
				_left.Count -= _right.Count;

				return _left;
			} else
				Debug.LogError("Can't remove " + _right.SaveName + " from " + _left.SaveName);

			return _left;
		}

		public static ItemFloat operator +(ItemFloat _i1, float _value) {
			_i1.Count += _value;

			return _i1;
		}

		public static ItemFloat operator -(ItemFloat _i1, float _value) {
			_i1.Count -= _value;

			return _i1;
		}

		public static ItemFloat operator *(ItemFloat _i1, float _value) {
			_i1.Count *= _value;

			return _i1;
		}

		public static ItemFloat operator /(ItemFloat _i1, float _value) {
			_i1.Count /= _value;

			return _i1;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		/// <summary>
		/// The id as text; the error logs in the operators use it.
		/// </summary>
		public string SaveName { get { return id.ToString(); } }

		public ItemFloat Clone() {
			return new ItemFloat(this);
		}

		/// <summary>
		/// For a count of 2.5, Floor gives 2 and Ceil gives 3.
		/// </summary>
		public Item Floor() {
			return new Item(Data, Mathf.FloorToInt(Count));
		}

		public Item Ceil() {
			return new Item(Data, Mathf.CeilToInt(Count));
		}

		/// <summary>
		/// Mathf.RoundToInt sends halves to the even neighbour: 2.5 gives 2 and 3.5 gives 4.
		/// </summary>
		public Item Round() {
			return new Item(Data, Mathf.RoundToInt(Count));
		}
	}

    public static class ItemHelper {
		/// <summary>
		/// A null list gives an empty array. Each entry is scaled and then rounded, so 3 times 1.5
		/// becomes 4.5 and rounds to 4.
		/// </summary>
		public static Item[] Convert(this IList<ItemFloat> _original, float _multiplier = 1) {
            var res = new Item[_original != null ? _original.Count : 0];
			

			if (_original == null)
				return res;

			for(var i = _original.Count -1;i >= 0; i --) {
				res[i] = (_original[i] * _multiplier).Round();
			}
                

			return res;
		}
	}

	[Serializable]
	public class ItemLight {

		private Item asItem;

		public int id;

		public int Count;

		public ItemLight() { }

		/// <summary>
		/// The Item is built once; later changes to id or Count do not reach it, and the same
		/// instance is returned each time.
		/// </summary>
		public Item AsItem { get { return asItem ?? (asItem = new Item(id, Count)); } }

		public static implicit operator Item(ItemLight _item) {
			if (_item == null)
				return null;

			return _item.AsItem;
		}

		public ItemData Data { get { return ItemDatabase.instance[id]; } }

		/// <summary>
		/// Returns the cached instances, so changing a returned Item also changes what later calls
		/// to AsItem return.
		/// </summary>
		public static Item[] AsItems(IList<ItemLight> _items) {
			var res = new Item[_items.Count];

			for (var i = _items.Count - 1; i >= 0; i--)
				res[i] = _items[i].AsItem;

			return res;
		}

	}
}
