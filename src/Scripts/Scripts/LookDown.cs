/*
 * While the roulette rolls, zeroes this object's rotation late each frame, also in edit mode.
 */
using UnityEngine;
[ExecuteInEditMode]
public class LookDown : MonoBehaviour 
{
	void LateUpdate()
	{
		if(UIRoulette.rolling)
		{
			transform.rotation = Quaternion.Euler(Vector3.zero);
		}
	}

	public static void Apply(Transform _transform)
	{
		_transform.rotation = Quaternion.Euler(Vector3.zero);
	}
}
