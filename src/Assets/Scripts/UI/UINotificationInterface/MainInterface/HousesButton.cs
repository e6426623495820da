/*
 * Drop target for a building dragged from the map. When the pointer enters, it captures
 * UIMainInterface's dragged object and waits for the mouse button to be released. On release it
 * calls PointerUp with that object's entity. Subclasses override PointerUp to act on the entity,
 * and every path ends by hiding the house button. imWork is a static flag that is true while the
 * pointer is over a button.
 */
using System.Collections;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.EventSystems;


public class HousesButton : MonoBehaviour, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
{
    private EnhancedButton button;

    private Transform draggedObj;

    private Canvas myCanvas;

    public static bool imWork = false;

    private void Awake()
    {
        button = GetComponent<EnhancedButton>();
        myCanvas = UIMainInterface.MainInterface.myCanvas;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        draggedObj = UIMainInterface.MainInterface.draggedObject;

        if (button)
        {
            button.OnHover(true, eventData);
        }

        imWork = true;

        StartCoroutine(WaitMouseUP());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Exit events that fire while the mouse is still inside the rect in canvas space are
        // ignored, so the captured object is kept.
        if (RectTransformUtility.RectangleContainsScreenPoint(transform as RectTransform, Input.mousePosition, myCanvas.worldCamera))
        {
            return;
        }

        if (button)
        {
            button.OnHover(false, eventData);
        }

        draggedObj = null;
        imWork = false;
    }

    /// <summary>
    /// Polls the left mouse button each frame and calls OnPointerUp once the button is released.
    /// </summary>
    IEnumerator WaitMouseUP()
    {
        while (Input.GetMouseButton(0))
        {
            yield return null;
        }

        OnPointerUp();
    }

    public void OnPointerUp(PointerEventData eventData = null)
    {
        imWork = false;

        if (draggedObj == null)
        {
            UIMainInterface.MainInterface.ShowHouseButton(false);
            return;
        }

        EntityView entView = draggedObj.GetComponent<EntityView>();
        if (entView == null)
        {
            UIMainInterface.MainInterface.ShowHouseButton(false);
            return;
        }

        EntityBase entity = entView.Entity;

        PointerUp(entity);
    }

    public virtual void PointerUp(EntityBase entity)
    {
        UIMainInterface.MainInterface.ShowHouseButton(false);
    }
}
