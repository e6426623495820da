/*
 * Sets a mode switcher to mode 1 when its area reports unlocked and to mode 0 otherwise, listening
 * only while enabled.
 */
using UnityEngine;

public class EntityModeSwitcherArea : MonoBehaviour {
    public EntityModeSwitcher Switcher;
    public Area Area;

    private void OnEnable() {
        if (this.Area != null) {
            this.Area.OnUnlocked += OnUnlock;
        }
    }

    private void OnDisable() {
        if (this.Area != null) {
            this.Area.OnUnlocked -= OnUnlock;
        }
    }

    private void OnUnlock(bool _b) {
        Switcher.Mode = _b ? 1 : 0;
    }
}
