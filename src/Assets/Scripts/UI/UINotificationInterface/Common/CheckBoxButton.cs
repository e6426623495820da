/*
 * Toggles a check mark on click; the checked state is only the check image's enabled flag, and
 * every set raises OnActiveChanged, even when the value is unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CheckBoxButton : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    Image checkImage;

    public event Action OnActiveChanged = null;

    public bool Active
    {
        set {
            checkImage.enabled = value;
            if (OnActiveChanged != null)
                OnActiveChanged();
        }
        get {
            return checkImage.enabled;
        }
    }


    public void OnPointerClick(PointerEventData data)
    {
        Active = !Active;
    }

}
