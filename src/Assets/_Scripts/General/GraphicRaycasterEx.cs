/*
 * Lets OnRaycast listeners filter the UI raycast hits. When they remove every hit, the list is
 * replaced by a single hit on the game camera's object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class GraphicRaycasterEx : GraphicRaycaster {

   
    public static event System.Action<List<RaycastResult>, PointerEventData> OnRaycast;

   

    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
        base.Raycast(eventData, resultAppendList);

        var returnNull = false;

        if (resultAppendList.Count > 0) {
            OnRaycast.Execute( resultAppendList, eventData);
            // Only a list that listeners emptied counts here. When the base raycast found nothing,
            // the list stays empty and no camera hit is added.
            if (resultAppendList.Count == 0)
            {
                returnNull = true;
            }
        }

        if (!returnNull){
            return;
        }

        resultAppendList.Clear();
        resultAppendList.Add(new RaycastResult()
        {
            gameObject = GameCamera.instance.gameObject,
            module = this
        });
    }
}
