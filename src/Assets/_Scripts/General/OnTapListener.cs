/*
 * Forwards OnTap from IClickable to the onTap delegate when one is set.
 */
using UnityEngine.EventSystems;

public class OnTapListener : UnityEngine.MonoBehaviour, IEventSystemHandler, IClickable {

    public delegate void EventHandler();

    public EventHandler onTap;

    public void OnTap() {

        if (onTap != null) {
            onTap();
        }
    }
}
