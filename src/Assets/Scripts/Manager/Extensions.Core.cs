/*
 * Extension and helper methods grouped by region. They cover null-tolerant delegate calls and
 * combining boolean handlers, coroutine helpers for delays and for keeping one routine running,
 * defensive list and dictionary access, vector randomising and conversion, object and texture
 * helpers, localisation shortcuts, and reflection and value casting. Get, First, Last, GetClamped
 * and GetOrDefault return a default instead of throwing on null or out-of-range input. Shuffle,
 * AddOnce, GetOrNew and Request need a non-null collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static partial class Extensions
{
	/// <summary>
	/// How Combine joins the handler results: All needs every handler to return true, Any needs at
	/// least one.
	/// </summary>
	public enum FuncMode { All, Any }

	#region Delegates

	public static void Execute(this Action _action)
	{
		if (_action != null) _action();
	}

	public static void Execute<T1>(this Action<T1> _action, T1 _arg1)
	{
		if (_action != null) _action(_arg1);
	}

	public static void Execute<T1, T2>(this Action<T1, T2> _action, T1 _arg1, T2 _arg2)
	{
		if (_action != null) _action(_arg1, _arg2);
	}

	public static void Execute<T1, T2, T3>(this Action<T1, T2, T3> _action, T1 _arg1, T2 _arg2, T3 _arg3)
	{
		if (_action != null) _action(_arg1, _arg2, _arg3);
	}

	public static void Execute<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> _action, T1 _arg1, T2 _arg2, T3 _arg3, T4 _arg4)
	{
		if (_action != null) _action(_arg1, _arg2, _arg3, _arg4);
	}

	// true when every handler agrees (or there is none)
	public static bool Execute<T1>(this Func<T1, bool> _func, T1 _arg1)
	{
		return Execute(_func, _arg1, FuncMode.All, true);
	}

	public static bool Execute<T1, T2>(this Func<T1, T2, bool> _func, T1 _arg1, T2 _arg2)
	{
		return Execute(_func, _arg1, _arg2, FuncMode.All, true);
	}

	public static bool Execute<T1, T2, T3>(this Func<T1, T2, T3, bool> _func, T1 _arg1, T2 _arg2, T3 _arg3)
	{
		return Combine(_func, FuncMode.All, true, _f => ((Func<T1, T2, T3, bool>)_f)(_arg1, _arg2, _arg3));
	}

	public static bool Execute<T>(this Func<T, bool> _func, T _arg, FuncMode _mode, bool _default)
	{
		return Combine(_func, _mode, _default, _f => ((Func<T, bool>)_f)(_arg));
	}

	public static bool Execute<T1, T2>(this Func<T1, T2, bool> _func, T1 _arg1, T2 _arg2, FuncMode _mode, bool _default)
	{
		return Combine(_func, _mode, _default, _f => ((Func<T1, T2, bool>)_f)(_arg1, _arg2));
	}

	// every handler is called; All: all returned true, Any: at least one did
	private static bool Combine(Delegate _func, FuncMode _mode, bool _default, Func<Delegate, bool> _call)
	{
		// _default applies only to a null delegate, because a non-null delegate's invocation list
		// has at least one handler.
		if (_func == null) return _default;
		bool _all = true;
		bool _any = false;
		foreach (Delegate _handler in _func.GetInvocationList())
		{
			// For example, handlers returning true, false and true leave _all false and _any true.
			bool _result = _call(_handler);
			_all &= _result;
			_any |= _result;
		}
		return _mode == FuncMode.All ? _all : _any;
	}

	// the errors of the handlers that failed, or null
	public static string TryExecute<T1, T2>(this Action<T1, T2> _action, T1 _arg1, T2 _arg2)
	{
		if (_action == null) return null;
		string _errors = null;
		foreach (Delegate _handler in _action.GetInvocationList())
		{
			try
			{
				((Action<T1, T2>)_handler)(_arg1, _arg2);
			}
			catch (Exception _exception)
			{
				// Appending to null starts the string, so the first error needs no special case,
				// and a failing handler does not stop the later ones.
				_errors += _exception + "\n";
			}
		}
		return _errors;
	}

	#endregion

	#region Coroutines

	public static Coroutine CallTimeout(this MonoBehaviour _owner, Action _action, float _seconds = 0f)
	{
		// The delay runs on the owner, so it is lost if the owner's GameObject is deactivated or
		// destroyed first; WaitForSeconds follows scaled time.
		return _owner.StartCoroutine(CallTimeoutRoutine(_action, _seconds));
	}

	private static IEnumerator CallTimeoutRoutine(Action _action, float _seconds)
	{
		yield return new WaitForSeconds(_seconds);
		_action.Execute();
	}

	public static Coroutine CallTimeoutByClock(this MonoBehaviour _owner, Action _action, float _seconds)
	{
		// Seconds are rounded up to whole units of Clocks.time, so 2.1 becomes 3 added to the
		// current time; the routine checks once per frame.
		return _owner.StartCoroutine(CallTimeoutByClockRoutine(_action, Clocks.time + (long)Math.Ceiling(_seconds)));
	}

	private static IEnumerator CallTimeoutByClockRoutine(Action _action, long _time)
	{
		while (Clocks.time < _time) yield return null;
		_action.Execute();
	}

	public static Coroutine StartCoroutine(this MonoBehaviour _owner, IEnumerator _routine, ref Coroutine _holder)
	{
		// Stops the routine already held in _holder before it starts and stores the new one, so at
		// most one runs per holder.
		StopCoroutine(_owner, ref _holder);
		return _holder = _owner.StartCoroutine(_routine);
	}

	public static void StopCoroutine(this MonoBehaviour _owner, ref Coroutine _holder)
	{
		if (_holder != null && _owner != null) _owner.StopCoroutine(_holder);
		// The holder is cleared even when _owner is gone, so it never keeps a stale handle.
		_holder = null;
	}

	public static Coroutine StartCoroutineSafe(this MonoBehaviour _owner, IEnumerator _routine)
	{
		// Returns null without trying to start when the owner is missing, inactive or disabled.
		return _owner != null && _owner.isActiveAndEnabled ? _owner.StartCoroutine(_routine) : null;
	}

	#endregion

	#region Collections

	public static T GetRandom<T>(this IList<T> _list, T _default = default(T))
	{
		// Random.Range with int bounds excludes the upper bound, so any index from 0 to Count-1
		// can be picked.
		return _list != null && _list.Count > 0 ? _list[Random.Range(0, _list.Count)] : _default;
	}

	public static IList<T> Shuffle<T>(this IList<T> _list)
	{
		// Fisher–Yates shuffle in place: each position from the end swaps with a random position
		// at or before it, since i + 1 makes the range include i. The same list is returned.
		for (int i = _list.Count - 1; i > 0; --i)
		{
			int j = Random.Range(0, i + 1);
			T _swap = _list[i];
			_list[i] = _list[j];
			_list[j] = _swap;
		}
		return _list;
	}

	public static T First<T>(this IList<T> _list, T _default = default(T))
	{
		return _list != null && _list.Count > 0 ? _list[0] : _default;
	}

	public static T Last<T>(this IList<T> _list, T _default = default(T))
	{
		return _list != null && _list.Count > 0 ? _list[_list.Count - 1] : _default;
	}

	public static T Get<T>(this IList<T> _list, int _index, T _default = default(T))
	{
		return _list != null && _index >= 0 && _index < _list.Count ? _list[_index] : _default;
	}

	public static T Get<T>(this T[,] _array, int _x, int _y)
	{
		// Out-of-bounds coordinates return default(T) instead of throwing; dimension 0 is x.
		return _array != null && _x >= 0 && _y >= 0 && _x < _array.GetLength(0) && _y < _array.GetLength(1) ? _array[_x, _y] : default(T);
	}

	public static T GetClamped<T>(this IList<T> _list, int _index)
	{
		// Indices outside the list snap to the nearest end: -5 gives the first element and Count +
		// 2 the last.
		return _list != null && _list.Count > 0 ? _list[Mathf.Clamp(_index, 0, _list.Count - 1)] : default(T);
	}

	public static bool IsInRange(this ICollection _collection, int _index)
	{
		return _collection != null && _index >= 0 && _index < _collection.Count;
	}

	public static void AddOnce<T>(this List<T> _list, T _item)
	{
		// Uses a linear Contains check, so each call costs time proportional to the list length.
		if (!_list.Contains(_item)) _list.Add(_item);
	}

	public static int CountSafe(this ICollection _collection)
	{
		return _collection != null ? _collection.Count : 0;
	}

	public static bool Contains<T>(this IEnumerable<T> _items, Predicate<T> _match)
	{
		// _items must not be null; the loop stops at the first match.
		foreach (T _item in _items)
		{
			if (_match(_item)) return true;
		}
		return false;
	}

	public static bool Contains<T>(this T[] _array, T _item)
	{
		return Array.IndexOf(_array, _item) >= 0;
	}

	// true when the lists share an element
	public static bool Contains<T>(this IList<T> _list, IEnumerable<T> _items)
	{
		foreach (T _item in _items)
		{
			if (_list.Contains(_item)) return true;
		}
		return false;
	}

	public static int IndexOf<T>(this IList<T> _list, Predicate<T> _match)
	{
		for (int i = 0; i < _list.Count; ++i)
		{
			if (_match(_list[i])) return i;
		}
		return -1;
	}

	public static int IndexOf<T>(this T[] _array, T _item)
	{
		return Array.IndexOf(_array, _item);
	}

	public static V GetOrDefault<K, V>(this IDictionary<K, V> _dictionary, K _key, V _default = default(V))
	{
		V _value;
		// A null key returns the default without reaching TryGetValue, which throws on a null key
		// for Dictionary.
		return _dictionary != null && _key != null && _dictionary.TryGetValue(_key, out _value) ? _value : _default;
	}

	public static V GetOrNew<K, V>(this IDictionary<K, V> _dictionary, K _key) where V : new()
	{
		V _value;
		// On a miss, creates, stores and returns a new V, so later calls get that same instance.
		if (!_dictionary.TryGetValue(_key, out _value)) _dictionary.Add(_key, _value = new V());
		return _value;
	}

	public static void Replace<K, V>(this IDictionary<K, V> _dictionary, K _key, V _value)
	{
		// Indexer assignment adds or overwrites, whereas Add throws on an existing key.
		_dictionary[_key] = _value;
	}

	public static V Request<K, V>(this IDictionary<K, V> _dictionary, K _key, V _default)
	{
		V _value;
		// On a miss, stores the given _default; an existing value is kept and _default is ignored.
		if (!_dictionary.TryGetValue(_key, out _value)) _dictionary.Add(_key, _value = _default);
		return _value;
	}

	#endregion

	#region Vectors

	public static Vector3 Lerp(Vector3[] _keys, float _t)
	{
		// A piecewise linear path through the keys, with _t clamped to 0..1; the array must not be
		// empty. For example, 3 keys and _t = 0.75 give position 1.5, index 1 and a blend of 0.5
		// between keys 1 and 2. At _t = 1 the index is capped at Length - 2, so the blend is 1 on
		// the last segment.
		if (_keys.Length == 1) return _keys[0];
		float _position = Mathf.Clamp01(_t) * (_keys.Length - 1);
		int _index = Mathf.Min((int)_position, _keys.Length - 2);
		return Vector3.Lerp(_keys[_index], _keys[_index + 1], _position - _index);
	}

	public static Vector3 Sign(this Vector3 _vector)
	{
		// Mathf.Sign returns 1 for 0, so zero components become 1.
		return new Vector3(Mathf.Sign(_vector.x), Mathf.Sign(_vector.y), Mathf.Sign(_vector.z));
	}

	public static Vector3 RandomXZ(this Vector3 _scale, float _min, float _max)
	{
		// Scales x and z by independent random factors between _min and _max; y is always 0.
		return new Vector3(_scale.x * Random.Range(_min, _max), 0f, _scale.z * Random.Range(_min, _max));
	}

	// a size given as x and z
	public static Vector3 RandomXZ(this Vector2 _scale, float _min, float _max)
	{
		return new Vector3(_scale.x * Random.Range(_min, _max), 0f, _scale.y * Random.Range(_min, _max));
	}

	public static Vector2 RandomXY(this Vector2 _scale, float _min, float _max)
	{
		return new Vector2(_scale.x * Random.Range(_min, _max), _scale.y * Random.Range(_min, _max));
	}

	public static Vector3 RandomXYZ(this Vector3 _scale, float _min, float _max)
	{
		return new Vector3(_scale.x * Random.Range(_min, _max), _scale.y * Random.Range(_min, _max), _scale.z * Random.Range(_min, _max));
	}

	public static Vector2 xz(this Vector3 _vector)
	{
		return new Vector2(_vector.x, _vector.z);
	}

	public static Vector3 SetY(this Vector3 _vector, float _y)
	{
		return new Vector3(_vector.x, _y, _vector.z);
	}

	public static Vector3 Ceil(this Vector3 _vector)
	{
		return new Vector3(Mathf.Ceil(_vector.x), Mathf.Ceil(_vector.y), Mathf.Ceil(_vector.z));
	}

	public static Vector3 CeilXZ(this Vector3 _vector)
	{
		return new Vector3(Mathf.Ceil(_vector.x), _vector.y, Mathf.Ceil(_vector.z));
	}

	public static Vector3 Abs(this Vector3 _vector)
	{
		return new Vector3(Mathf.Abs(_vector.x), Mathf.Abs(_vector.y), Mathf.Abs(_vector.z));
	}

	public static bool IsInside(this Vector3 _point, Bounds _bounds)
	{
		return _bounds.Contains(_point);
	}

	public static Vector3 GetRandomPoint(this Bounds _bounds)
	{
		Vector3 _min = _bounds.min;
		Vector3 _max = _bounds.max;
		// Each axis is drawn independently between the bounds' min and max.
		return new Vector3(Random.Range(_min.x, _max.x), Random.Range(_min.y, _max.y), Random.Range(_min.z, _max.z));
	}

	public static Vector3 GetPoint(this BoxCollider _collider)
	{
		// Random factors from -0.5 to 0.5 scale the size to give a point inside the box in local
		// space, which is then transformed to world space.
		return _collider.transform.TransformPoint(_collider.center + Vector3.Scale(_collider.size, Vector3.one.RandomXYZ(-0.5f, 0.5f)));
	}

	public static Ray MouseRay(this Camera _camera)
	{
		return _camera.ScreenPointToRay(UnityEngine.Input.mousePosition);
	}

	public static JsonObject SerializeXZ(this Vector3 _vector)
	{
		// Only x and z are written; DeserializeAsVector3 reads them back with y set to 0 and any
		// missing key read as 0.
		return new JsonObject { { "x", _vector.x }, { "z", _vector.z } };
	}

	public static Vector3 DeserializeAsVector3(this JsonObject _data)
	{
		return new Vector3(_data.Get("x", 0f), 0f, _data.Get("z", 0f));
	}

	#endregion

	#region Objects

	public static GameObject FindChildGameObject(this GameObject _object, string _name)
	{
		// Depth-first search: each child is checked, then its subtree, before the next child. The
		// first match is returned, and _object's own name is not checked.
		for (int i = 0; i < _object.transform.childCount; ++i)
		{
			Transform _child = _object.transform.GetChild(i);
			if (_child.name == _name) return _child.gameObject;
			GameObject _found = _child.gameObject.FindChildGameObject(_name);
			if (_found != null) return _found;
		}
		return null;
	}

	public static Texture2D GetReadableCopy(this Texture2D _texture)
	{
		// Blits the source into a temporary render target and reads the pixels back from it.
		RenderTexture _buffer = RenderTexture.GetTemporary(_texture.width, _texture.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
		RenderTexture _previous = RenderTexture.active;
		Graphics.Blit(_texture, _buffer);
		RenderTexture.active = _buffer;
		// The copy uses Texture2D's default format and mipmap settings.
		Texture2D _copy = new Texture2D(_texture.width, _texture.height);
		_copy.ReadPixels(new Rect(0, 0, _texture.width, _texture.height), 0, 0);
		_copy.Apply();
		// Restores the previous active target before releasing the temporary one.
		RenderTexture.active = _previous;
		RenderTexture.ReleaseTemporary(_buffer);
		return _copy;
	}

	public static void SetDirtySafe(this Object _object)
	{
		EditorTools.SetDirtySafe(_object);
	}

	public static void AddObjectToAsset(this Object _object, Object _asset)
	{
		EditorTools.AddObjectToAsset(_object, _asset);
	}

	#endregion

	#region Texts

	public static string Localize(this string _key)
	{
		return Language.Get(_key);
	}

	public static string CapitalLocalize(this string _key)
	{
		string _text = Language.Get(_key);
		// Uppercases only the first character of the localised text; null or empty text is
		// returned unchanged.
		return string.IsNullOrEmpty(_text) ? _text : char.ToUpper(_text[0]) + _text.Substring(1);
	}

	public static string SecToTime(this int _seconds)
	{
		return Clocks.SecToTime(_seconds);
	}

	#endregion

	#region Types

	// Any passes everything, Yes only true, No only false
	public static bool Check(this TriLogic _logic, bool _value)
	{
		// For example, No with false gives false == false, which is true.
		return _logic == TriLogic.Any || _value == (_logic == TriLogic.Yes);
	}

	// the value as T (numbers and strings are converted), or the default when it can't be
	public static T Cast<T>(this object _value, T _default = default(T))
	{
		// An exact type match returns without conversion; null falls back to _default, including
		// when T is nullable.
		if (_value is T) return (T)_value;
		if (_value == null) return _default;
		try
		{
			Type _type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			// Strings go through Enum.Parse, which accepts names or numeric text. Other values are
			// converted to long and mapped with Enum.ToObject, so a number with no named member
			// still yields an enum value.
			if (_type.IsEnum)
				return (T)(_value is string ? Enum.Parse(_type, (string)_value) : Enum.ToObject(_type, Convert.ToInt64(_value, CultureInfo.InvariantCulture)));
			// Uses the invariant culture, so "1.5" converts the same way on any locale; any
			// failure returns _default.
			return (T)Convert.ChangeType(_value, _type, CultureInfo.InvariantCulture);
		}
		catch (Exception)
		{
			return _default;
		}
	}

	public static bool CheckFlag<T>(this T _value, T _flag) where T : struct, Enum
	{
		// HasFlag is true when all bits of _flag are set, so a zero flag always gives true.
		return _value.HasFlag(_flag);
	}

	public static T[] GetCustomAttributes<T>(this Type _type, bool _inherit) where T : Attribute
	{
		return Array.ConvertAll(_type.GetCustomAttributes(typeof(T), _inherit), _attribute => (T)_attribute);
	}

	public static T GetStaticFieldValue<T>(this Type _type, string _name, BindingFlags _flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy)
	{
		FieldInfo _field = _type.GetField(_name, _flags);
		// By default the lookup includes inherited statics through FlattenHierarchy. A missing
		// field gives default(T), and a field of another type throws on the cast.
		return _field != null ? (T)_field.GetValue(null) : default(T);
	}

	public static T GetFieldValue<T>(this object _object, string _name, BindingFlags _flags)
	{
		// Walks up the base types because GetField on a derived type doesn't return private fields
		// declared in a base class; the most derived type that declares the name wins.
		for (Type _type = _object.GetType(); _type != null; _type = _type.BaseType)
		{
			FieldInfo _field = _type.GetField(_name, _flags);
			if (_field != null) return (T)_field.GetValue(_object);
		}
		return default(T);
	}

	#endregion
}
