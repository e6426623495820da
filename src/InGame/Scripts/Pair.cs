/*
 * Serializable value pairs that share the empty _Pair base: a generic Pair<T>, a FloatPair whose
 * Random picks a value between its ends through UnityEngine.Random.Range, and an IntPair that also
 * has a zeroing parameterless constructor.
 */
using System;
using UnityEngine;

public class _Pair{
	
}

[Serializable]
public class Pair<T> : _Pair {
	public T Left;
	public T Right;

	public Pair(T _left, T _right) {
		Left = _left;
		Right = _right;
	}
}

[Serializable]
public class FloatPair : _Pair {
	public float Left;
	public float Right;

	public FloatPair(float _left, float _right) {
		Left = _left;
		Right = _right;
	}

	public float Random(){
		return UnityEngine.Random.Range (Left, Right);
	}
}


[Serializable]
public class IntPair : _Pair {
	public int Left;
	public int Right;

	public IntPair(){
		this.Left = 0;
		this.Right = 0;
	}

	public IntPair(int _left, int _right) {
		Left = _left;
		Right = _right;
	}
}
