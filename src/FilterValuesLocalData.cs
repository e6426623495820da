/*
 * Keeps a filter's named values in a dictionary and flattens them into Unity-serializable lists,
 * one list per value type. ValueNameList puts the global settings' names first and this object's
 * ValueNames after. GetValues, SetValues and serialization all walk it in that order, so positions
 * line up with names. OnBeforeSerialize stores each non-default value in its type's list, with a
 * Reference giving its type, key and index. OnAfterDeserialize reads those References back into
 * the dictionary.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;


public class FilterValuesLocalData : FilterLocalData, ISerializationCallbackReceiver {
	[SerializeField] private List<int> ints;
	[SerializeField] private List<string> strings;
	[SerializeField] private List<bool> bools;
	[SerializeField] private List<float> floats;
	[SerializeField] private List<UnityEngine.Object> objects;
	/// <summary>
	/// Indexed like ValueNameList; a slot stays unset when its value is still the default.
	/// </summary>
	[SerializeField] private Reference[] refs;
	
	private List<FilterValuesGlobalData.ValueSetting>[] _valueNameList;
	public List<FilterValuesGlobalData.ValueSetting>[] ValueNameList {
		get {
			// Built once and cached: it captures the global and local list objects on first
			// access, so a later reassignment of ValueNames or Globals is not picked up.
			if (_valueNameList == null) {
				_valueNameList = new List<FilterValuesGlobalData.ValueSetting>[]{((FilterValuesGlobalData)Globals).ValueNames, ValueNames};
			}
			return _valueNameList;
		}
	}

	public List<FilterValuesGlobalData.ValueSetting> ValueNames = new List<FilterValuesGlobalData.ValueSetting>();
	private Dictionary<string, object> ValuesDict = new Dictionary<string, object>();

	public FilterValuesLocalData() {}

	public T GetValue<T>(string _key, T _default = default(T)) {
		if (ValuesDict.ContainsKey(_key)) {
			return ValuesDict[_key].Cast(_default);
		} else {
			return _default;
		}
	}

	public void SetValue<T>(string _key, T _value) {
		ValuesDict.Replace(_key, _value);
	}

	public void RemoveValue(string _key) {
		ValuesDict.Remove(_key);
	}

	public List<object> GetValues() {
		List<object> list = new List<object>();
		foreach (List<FilterValuesGlobalData.ValueSetting> valueNames_percontroller in ValueNameList) {
			foreach (FilterValuesGlobalData.ValueSetting valueNameSetting in valueNames_percontroller) {
				list.Add(GetValue<object>(valueNameSetting.Name, valueNameSetting.Default));
			}
		}
		return list;
	}

	/// <summary>
	/// Assigns by position: _list must hold at least one entry per name across both lists, in
	/// GetValues order, and a name repeated anywhere makes Add throw.
	/// </summary>
	public void SetValues(List<object> _list) {
		ValuesDict.Clear();
		int n = 0;
		foreach (List<FilterValuesGlobalData.ValueSetting> valueNames_percontroller in ValueNameList) {
			foreach (FilterValuesGlobalData.ValueSetting valueNameSetting in valueNames_percontroller) {
				ValuesDict.Add(valueNameSetting.Name, _list[n++]);
			}
		}
	}

	[Serializable]
	class Reference {
		public FilterValuesGlobalData.ValueType Type;
		public string Key;
		/// <summary>
		/// A byte, so it can address at most index 255 of a typed list.
		/// </summary>
		public byte Pos;
		public Reference(FilterValuesGlobalData.ValueType _type, string _key, int _pos) {
			Type = _type;
			Key = _key;
			Pos = (byte)_pos;
		}
	}

	private System.Collections.IList GetList(FilterValuesGlobalData.ValueType _type) {
		System.Collections.IList list = null;

		switch (_type) {
			case FilterValuesGlobalData.ValueType.Bool : { list = bools; break;}
			case FilterValuesGlobalData.ValueType.Int : { list = ints; break;}
			case FilterValuesGlobalData.ValueType.Float : { list = floats; break;}
			case FilterValuesGlobalData.ValueType.String : { list = strings; break;}
			default: { list = objects; break;}
		}
		return list;
	}

	private void Serialize() {
		(ints ?? (ints = new List<int>())).Clear();
		(strings ?? (strings = new List<string>())).Clear();
		(objects ?? (objects = new List<UnityEngine.Object>())).Clear();
		(bools ?? (bools = new List<bool>())).Clear();
		(floats ?? (floats = new List<float>())).Clear();

		FilterValuesGlobalData tmpData = (FilterValuesGlobalData)Globals;
		refs = new Reference[tmpData.ValueNames.Count + ValueNames.Count];
		// Example: globals [a:Int, b:String] and local [c:Int], with only a and c set, give ints
		// [a, c], refs[0] = (Int, a, 0), refs[1] unset and refs[2] = (Int, c, 1).
		int i = -1;
		foreach (List<FilterValuesGlobalData.ValueSetting> valueNames_percontroller in ValueNameList) {
			foreach (FilterValuesGlobalData.ValueSetting valueNameSetting in valueNames_percontroller) {
				i++;
				object defaultValue = valueNameSetting.Default;
				object value = GetValue(valueNameSetting.Name, defaultValue);
				// Object comparison is by reference: an absent key returns this very default
				// instance, so the value is skipped and not stored.
				if (value == defaultValue) {
					continue;
				}
				System.Collections.IList list = GetList(valueNameSetting.Type);
				if (list == null) {
					continue;
				}
				refs[i] = new Reference(valueNameSetting.Type, valueNameSetting.Name, list.Count);
				list.Add(value);
			}
		}
	}

	private void Deserialize() {
		if (refs == null || refs.Length == 0) {
			return;
		}
		ValuesDict = new Dictionary<string, object>(refs.Length);
		for (int i = refs.Length -1; i >= 0; --i) {
			Reference tmpRef = refs[i];
			// Unity restores an unset refs slot as a Reference with no Key, which is skipped here.
			if (string.IsNullOrEmpty(tmpRef.Key)) {
				continue;
			}
			System.Collections.IList list = GetList(tmpRef.Type);
			// Guards against a Pos past the end of the restored list.
			if (list != null && list.Count > tmpRef.Pos) {
				ValuesDict.Add(tmpRef.Key, list[tmpRef.Pos]);
			}
		}
		// References only live between passes; the next OnBeforeSerialize rebuilds them from the
		// dictionary.
		refs = null;
	}

	public void OnBeforeSerialize() {
		Serialize();
	}

	public void OnAfterDeserialize() {
		Deserialize();
	}
}
