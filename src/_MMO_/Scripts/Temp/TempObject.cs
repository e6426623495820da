/*
 * In edit and play mode, removes this component when enabled on a root object.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TempObject : MonoBehaviour
{
	void OnEnable()
	{
        if(transform.parent == null) DestroyImmediate(this);
	}
}
