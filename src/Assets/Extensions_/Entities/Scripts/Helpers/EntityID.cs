/*
 * Packs an entity ID and an IsDefault flag into one ushort through two PackedLayoutPosition_USHORT
 * layouts. Static helpers read, write and compare each part on a raw value. The struct form holds
 * the two parts unpacked, and GetValue repacks them.
 */
using UnityEngine;

public struct EntityID
{
	public ushort ID;
	public bool IsDefault;
	
	public EntityID(ushort _id, bool _isDefault)
	{
		ID = _id;
		IsDefault = _isDefault;
	}
	public EntityID(ushort _value)
	{
		ID = _ID.Get(_value);
		IsDefault = _IsDefault.Get(_value) != 0;
	}
	
	public static ushort SetID(ushort _value, ushort _type)
	{
		return _ID.Set(_value, _type);
	}
	public static ushort SetDefault(ushort _value, bool _isDefault)
	{
		return _IsDefault.Set(_value, _isDefault);
	}
	
	public static ushort GetID(ushort _value)
	{
		return _ID.Get(_value);
	}
	public static bool GetDefault(ushort _value)
	{
		return _IsDefault.Get(_value) > 0;
	}
	
	public ushort GetValue()
	{
		return GetValue(ID, IsDefault);
	}
	public static ushort GetValue(ushort _id, bool _isDefault)
	{
		// Starts from zero so that only the two written parts are set in the result.
		ushort _value = 0;
		_value = _ID.Set(_value, _id);
		_value = _IsDefault.Set(_value, _isDefault);
		return _value;
	}
	
	public static bool IsSameID(ushort _value1, ushort _value2)
	{
		return _ID.Compare(_value1, _value2);
	}
	public static bool IsSameDefault(ushort _value1, ushort _value2)
	{
		return _IsDefault.Compare(_value1, _value2);
	}
	
	public override string ToString()
	{
		return AsText(GetValue());
	}
	/// <summary>
	/// Builds the string by prepending each low bit, so 5 gives "1", then "01", then "101". The
	/// do-while makes 0 return "0" rather than an empty string.
	/// </summary>
	public static string AsBinary(ushort _value)
	{
		string s = string.Empty;
		do
		{
			s = (_value & 0x01) + s;
			_value >>= 1;
		}
		while (_value > 0);
		return s;
	}
	public static string AsText(ushort _value)
	{
		return "Packed ID: " + _value + ". ID: " + GetID(_value) + ". IsDefault: " + (GetDefault(_value) ? "true" : "false");
	}
	
	public const ushort Max = 65535;
	
	private static PackedLayoutPosition_USHORT _IsDefault = new PackedLayoutPosition_USHORT(1, 0);
	private static PackedLayoutPosition_USHORT _ID = new PackedLayoutPosition_USHORT(15, 1);
}
