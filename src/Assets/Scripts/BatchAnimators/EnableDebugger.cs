/*
 * Logs enable and disable events for this object's name, except the very first OnEnable.
 */
using UnityEngine;

public class EnableDebugger : MonoBehaviour {

    bool isFirstCall = true;

    void OnEnable() {
        if (isFirstCall) {
            isFirstCall = false;
            return;
        }

        Debug.Log("Enabled: " + name);
    }

    void OnDisable() {
        Debug.Log("Disabled: " + name);
    }
}
