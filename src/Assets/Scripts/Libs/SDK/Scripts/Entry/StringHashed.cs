/*
 * Wraps a serialized string and computes Animator.StringToHash lazily, caching the result until
 * the value differs from the one last hashed. Implicit conversions let it stand in for a plain
 * string.
 */
using System;
using UnityEngine;

// a string kept with its Animator hash
[Serializable]
public class StringHashed
{
	[SerializeField]
	private string value;
	private int hash;
	private string hashed;

	public StringHashed(string _value)
	{
		value = _value;
	}

	public string Value
	{
		get { return value; }
	}

	public int Hash
	{
		get
		{
			// Comparing with the last hashed string, rather than using a flag, also catches a
			// value that changed through deserialization.
			if (hashed != value)
			{
				hashed = value;
				hash = Animator.StringToHash(value ?? string.Empty);
			}
			return hash;
		}
	}

	public bool IsDefined
	{
		get { return !string.IsNullOrEmpty(value); }
	}

	public static implicit operator string(StringHashed _string)
	{
		return _string != null ? _string.value : null;
	}

	public static implicit operator StringHashed(string _string)
	{
		return new StringHashed(_string);
	}

	public override string ToString()
	{
		return value;
	}
}
