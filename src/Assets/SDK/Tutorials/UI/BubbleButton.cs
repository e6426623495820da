/*
 * Turns a pointer click or tap into one action: the assigned onClick callback, or else the
 * enclosing MapObject's OnTap.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class BubbleButton : Bubble, IPointerClickHandler, IClickable
{
    public System.Action onClick;

    public void OnTap()
    {
        if(onClick != null)
            onClick();
        else
        {
            // GetComponentInParent also checks this object itself.
            var _mapObject = GetComponentInParent<MapObject>();
            if(_mapObject != null)
                _mapObject.SendMessage("OnTap");
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnTap();
    }
}
