/*
 * Bubble base with an owning group; rotation is a no-op here.
 */
using UnityEngine;

public class Bubble : MonoBehaviour
{
    [HideInInspector]
    public BubbleGroup Owner;

    public virtual void SetRotation(float _angleDegrees)
    {
    }
}
