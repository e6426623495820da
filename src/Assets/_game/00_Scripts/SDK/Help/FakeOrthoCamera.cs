/*
 * On awake, sets the attached camera to orthographic transparency sorting with no depth texture,
 * then removes this component when in play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FakeOrthoCamera : MonoBehaviour
{
	private void Awake ()
	{
		Camera cam = GetComponent <Camera> ();

		if ( cam != null ) {
			cam.transparencySortMode = TransparencySortMode.Orthographic;
			cam.depthTextureMode = DepthTextureMode.None;
		}

		if ( Application.isPlaying ) {
			Destroy (this);
		}
	}
}
