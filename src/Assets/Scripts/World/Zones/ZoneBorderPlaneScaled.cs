/*
 * Places this RectTransform at the min corner and sizes it to the X and Z span between the
 * corners; Y is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZoneBorderPlaneScaled : ZoneBorderPlane
{
	public Image Img;

	public override void SetSize(Vector3 _min, Vector3 _max)
	{
		var t = (RectTransform)transform;
		t.position = _min;
		var size = _max - _min;
		t.sizeDelta = new Vector2(size.x, size.z);
	}
}
