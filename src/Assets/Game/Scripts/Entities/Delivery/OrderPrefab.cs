/*
 * Exposes two sprite renderers as boolean flags, so setting Active or Ready simply shows or hides
 * the matching marker sprite.
 */
using UnityEngine;

public class OrderPrefab : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer active;
    [SerializeField]
    public SpriteRenderer ready;

    public bool Active
    {
        get { return active.enabled; }
        set { active.enabled = value; }
    }

    public bool Ready
    {
        get { return ready.enabled; }
        set { ready.enabled = value; }
    }
}
