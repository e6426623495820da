/*
 * Each LateUpdate, also in edit mode, places the object at its parent's position plus Offset and
 * applies a fixed billboard rotation.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FixedOffset : MonoBehaviour
{
	public Vector3 Offset;

	Transform trans;

	Quaternion billboardRoation;

	void OnEnable()
	{
		trans = transform;

		billboardRoation = Quaternion.Euler(30, -180 + 45, 0);
	}

	void LateUpdate()
	{
		trans.position = trans.parent.position + Offset;

		Billboard.ApplyBillboardRotation(trans, billboardRoation);
	}
}
