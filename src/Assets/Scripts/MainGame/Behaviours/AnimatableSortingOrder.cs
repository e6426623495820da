/*
 * In each LateUpdate, copies the float sortingLayer, truncated to an int, into the Renderer's
 * sortingOrder, so a value changed by animation takes effect that frame.
 */
using UnityEngine;

public class AnimatableSortingOrder : MonoBehaviour
{
    public float sortingLayer;

    void LateUpdate()
    {
        var rendererComponent = GetComponent<Renderer>();
        if (rendererComponent != null)
            rendererComponent.sortingOrder = (int)sortingLayer;
    }
}
