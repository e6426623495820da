/*
 * Describes one bit field inside a packed 16-bit or 32-bit integer, so several small values and
 * flags can share one number. The constructor precomputes the field's largest value and a mask of
 * its bits. Set returns a new packed number with only this field replaced, and Get reads the field
 * back. The structs hold no packed data, so callers keep the number and reassign it from Set.
 */
using System;
using UnityEngine;

public struct PackedLayoutPosition_USHORT
{
	private readonly int maxValue;
	private readonly byte bitOffset;
	private readonly UInt16 maskSelect;
    //брать неск одинковых дробей = удобнее вычислять
    //https://ru.wikipedia.org/wiki/Битовая_маска

    /// <summary>
    /// (0;5) (5;5) (10;6) (-;)
    /// </summary>
    public PackedLayoutPosition_USHORT(byte _bitSize, byte _bitOffset)
    {
        // A width of 5 gives 2^5 - 1 = 31.
        maxValue = (1 << _bitSize) - 1;
        bitOffset = _bitOffset;
        // Inverting the shifted all-ones value leaves width ones at the bottom, which are then
        // moved to the offset: width 5 at offset 5 gives 0x03E0. The shift runs in int, so the
        // cast drops the higher bits.
        maskSelect = (UInt16)(~((UInt16.MaxValue << _bitSize)) << bitOffset);
    }

    /// <summary>
    /// pack = Set(pack, value)
    /// </summary>
    public UInt16 Set(UInt16 _pack, UInt16 _value)
    {
        if (_value > maxValue)
            throw new ArgumentOutOfRangeException("_value", "Maximum value is " + maxValue);
        // Clearing the field first removes the old value and keeps the other fields' bits.
        return (UInt16)((_pack & ~maskSelect) | (_value << bitOffset));
    }

    public UInt16 Set(UInt16 _pack, bool _value)
    {
        return Set(_pack, (UInt16)(_value ? 1 : 0));
    }

    public UInt16 Get(UInt16 _pack)
    {
        return (UInt16)((_pack & maskSelect) >> bitOffset);
    }

    public bool Compare(UInt16 _pack1, UInt16 _pack2)
    {
        // Only this field is compared, so bits outside it can differ.
        return Get(_pack1) == Get(_pack2);
    }
}
public struct PackedLayoutPosition_UINT
{
    private readonly int maxValue;
    private readonly byte bitOffset;
    private readonly UInt32 maskSelect;

    /// <summary>
    /// (0;5) (5;5) (10;6) (-;)
    /// </summary>
    public PackedLayoutPosition_UINT(byte _bitSize, byte _bitOffset)
    {
        maxValue = (1 << _bitSize) - 1;
        bitOffset = _bitOffset;
        // Same mask as the 16-bit form, but in 32-bit unsigned arithmetic, so no cast is needed.
        maskSelect = (~(UInt32.MaxValue << _bitSize)) << bitOffset;
    }

    /// <summary>
    /// pack = Set(pack, value)
    /// </summary>
    public UInt32 Set(UInt32 _pack, UInt32 _value)
    {
        if (_value > maxValue)
            throw new ArgumentOutOfRangeException("_value", "Maximum value is " + maxValue);
        return (_pack & ~maskSelect) | (_value << bitOffset);
    }

    public UInt32 Set(UInt32 _pack, bool _value)
    {
        return Set(_pack, (UInt32)(_value ? 1 : 0));
    }

    public UInt32 Get(UInt32 _pack)
    {
        return (_pack & maskSelect) >> bitOffset;
    }

    public bool Compare(UInt32 _pack1, UInt32 _pack2)
    {
        return Get(_pack1) == Get(_pack2);
    }
}
