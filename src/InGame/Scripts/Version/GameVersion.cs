/*
 * Two-part game version parsed from text such as "1.25" or "1,25", ordered by Major and then
 * Minor, and comparable with a float. Current parses the bundle version lazily and parses it again
 * while the cached value is 0.0, which IsDefined treats as unset. Equals relies on the
 * version-to-version ==.
 */
using System;
using UnityEngine;
using Mimenia.SDK;

[Serializable]
public struct GameVersion {
	public int Major;
	public int Minor;
	static GameVersion _current;

	public GameVersion(int _major, int _minor) {
		Major = _major;
		Minor = _minor;
	}

	public GameVersion(string _line) {
		var _versionStrings = _line.Split(new char[]{'.', ','});
		Major = int.Parse(_versionStrings.Get(0, "1"));
		Minor = int.Parse(_versionStrings.Get(1, "0"));
	}

	public static GameVersion Current{
		get{
			if (!_current.IsDefined())
				_current = new GameVersion(Mimenia.SDK.Config.CurrentBundle.version);
			return _current;
		}
	}

	public bool IsDefined() {
		return Major + Minor > 0;
	}

	public override string ToString() {
		return Major + "." + Minor;
	}

	public static bool operator ==(GameVersion _ver, float _number) {
		// Minor becomes a fraction by dividing it by the next power of ten above it: Minor 25
		// gives 25 / 100 = 0.25, so 1.25 matches 1.25f within 0.001, and Minor 5 gives 0.5.
		float _fraction = _ver.Minor > 0 ? _ver.Minor / Mathf.Pow(10f, Mathf.Floor(Mathf.Log10(_ver.Minor) + 1)) : 0f;
		return Math.Abs(_ver.Major + _fraction - _number) < 0.001;
	}

	public static bool operator !=(GameVersion _ver, float _number) {
		return !(_ver == _number);
	}

	public override bool Equals (object obj) {
		if (obj is GameVersion)
			return this == (GameVersion)obj;
		return base.Equals (obj);
	}

	public override int GetHashCode ()
	{
		return base.GetHashCode ();
	}

	public static bool operator == (GameVersion _lhs, GameVersion _rhs){
		return _lhs.Major == _rhs.Major && _lhs.Minor == _rhs.Minor;
	}

	public static bool operator != (GameVersion _lhs, GameVersion _rhs){
		return !(_lhs == _rhs);
	}

	public static bool operator >= (GameVersion _lhs, GameVersion _rhs){
		return _lhs > _rhs || _lhs == _rhs;
	}

	public static bool operator <= (GameVersion _lhs, GameVersion _rhs){
		return _lhs < _rhs || _lhs == _rhs;
	}

	public static bool operator > (GameVersion _lhs, GameVersion _rhs){
		// Greater when Major is greater, or when Major is equal and Minor is greater; < and the
		// inclusive operators are built on this.
		return _rhs.Major == _lhs.Major && _lhs.Minor > _rhs.Minor || _lhs.Major > _rhs.Major;
	}

	public static bool operator < (GameVersion _lhs, GameVersion _rhs){
		return _rhs > _lhs;
	}
}
