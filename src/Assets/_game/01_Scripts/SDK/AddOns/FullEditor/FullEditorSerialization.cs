/*
 * Extension helpers that convert between lists and JsonArray values. ToJsonArray and FromJsonArray
 * move raw elements in and out, casting each stored element back to T. Serialize and the
 * Deserialize family handle types that write themselves to a JsonObject and rebuild from one
 * through a parameterless constructor. The keyed overloads read an array from a JsonObject by key,
 * falling back to null. The array versions turn a null array into an empty result rather than
 * returning null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Mimenia.SDK {
	public static class _ISerializeableHelpers
	{
		static public JsonArray ToJsonArray<T> (this IList<T> _list)
		{
			if ( _list == null ) {
				return new JsonArray(0);
			}

			JsonArray encoded = new JsonArray (_list.Count);

			foreach ( T element in _list ) {
				encoded.Add (element);
			}

			return encoded;
		}	
		
		static public T[] FromJsonArray<T> (this JsonArray _list)
		{
			if ( _list == null ) {
				return new T[]{};
			}

			T[] encoded = new T[_list.Count];

			for ( int index = _list.Count - 1; index >= 0; --index ) {
				encoded [index] = _list [index].Cast (default(T));
			}

			return encoded;
		}

		static public JsonArray Serialize<T> (this IList<T> _list) where T : ISerializable<JsonObject>
		{
			if ( _list == null ) {
				return new JsonArray(0);
			}

			JsonArray encoded = new JsonArray (_list.Count);

			foreach ( T element in _list ) {
				// Null elements are skipped, so the result can be shorter than the list: a list of
				// three with one null gives two entries.
				if ( element != null ) {
					encoded.Add (element.Serialize ());
				}
			}

			return encoded;			
		}

		static public TOriginalType[] Deserialize<TOriginalType> (this JsonArray _array) where TOriginalType : ISerializable<JsonObject>, new()
		{
			if ( _array == null ) {
				return new TOriginalType[]{};
			}

			TOriginalType[] pets = new TOriginalType[_array.Count];

			for ( int i = 0; i < _array.Count; ++i ) {
				TOriginalType petData = new TOriginalType ();
				// Every entry must be a JsonObject for this cast.
				petData.Deserialize ((JsonObject)_array [i]);
				pets [i] = petData;
			}

			return pets;
		}
		static public TOriginalType[] Deserialize<TOriginalType> (this JsonObject _object, string _key)
			where TOriginalType : ISerializable<JsonObject>, new() {
			JsonArray array = JSONHelper.Get (_object, _key, (JsonArray)null);
			return Deserialize<TOriginalType> (array);
		}

		static public List<TOriginalType> DeserializeAsList<TOriginalType> (this JsonArray _array) where TOriginalType : ISerializable<JsonObject>, new()
		{
			if ( _array == null ) {
				return new List<TOriginalType> (0);
			}

			List<TOriginalType> pets = new List<TOriginalType> (_array.Count);

			// The foreach casts each entry to JsonObject as it iterates, so the same rule as the
			// array version holds.
			foreach ( JsonObject dictionary in _array ) {
				TOriginalType petData = new TOriginalType ();
				petData.Deserialize (dictionary);
				pets.Add (petData);
			}

			return pets;
		}
		static public List<TOriginalType> DeserializeAsList<TOriginalType> (this JsonObject _object, string _key)
			where TOriginalType : ISerializable<JsonObject>, new() {
			JsonArray array = JSONHelper.Get (_object, _key, (JsonArray)null);
			return DeserializeAsList<TOriginalType> (array);
		}
	}
}
