/*
 * Sets the attached camera's field of view to a landscape or a portrait value each time the GUI
 * manager reports a dimension change, and once whenever the component is enabled.
 */
using Mimenia.SDK.GUI;
using UnityEngine;

public class CameraPortrait : MonoBehaviour {
    private Camera cam;

    public float
        LandscapeFOV = 5;
    public float
        PortraitFOV = 12;

    private void Awake () {
        cam = GetComponent <Camera> ();
    }

    private void OnEnable () {
        GUIManager.OnDimentionChangeGlobal += CheckDimension;

        CheckDimension ();
    }

    private void OnDisable () {
        GUIManager.OnDimentionChangeGlobal -= CheckDimension;
    }

    private void CheckDimension () {
        if ( cam == null ) {
            return;
        }

        cam.fieldOfView = GUIManager.isLandscape ? LandscapeFOV : PortraitFOV;
    }
}
