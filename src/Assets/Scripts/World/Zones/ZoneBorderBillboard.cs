/*
 * Dresses a zone border piece as a camera-facing sprite picked at random, and returns a random
 * size for it.
 */
using System;
using UnityEngine;

public class ZoneBorderBillboard : ZoneBorderElement
{
	[SerializeField]
	private Variant[] Variants;

	public override float Init(Side _side)
	{
		var variant = Variants.GetRandom();

		// Without RandomizeSide, the odd sides (BackRight, FrontLeft) flip the billboard and the
		// even sides keep it as is.
		var switchSide = variant.RandomizeSide ? Choose(true, false) : (int)_side % 2 != 0;
		Trans.localScale = Vector3.one;
		Trans.Translate(Vector3.one.RandomXZ(-0.2f, 0.2f));
		Renderer.sprite = variant.Sprite;
		Billboard.ApplyBillboardRotation(transform, Camera.main, switchSide, false, true);

		return UnityEngine.Random.Range(variant.SizeMin, variant.SizeMax);
	}

	[Serializable]
	private class Variant
	{
		public Sprite Sprite;
		public bool RandomizeSide = true;
		public float SizeMin = 0.8f;
		public float SizeMax = 2;
	}
}
