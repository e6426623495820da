/*
 * Helicopter view of a delivery. It plays a helicopter sound while alive, and Spawn closes the box
 * animation before showing the delivery's targets and destroying the delivery.
 */
using UnityEngine;
using Mimenia.SDK.Entities;

public class EntityBuilderDeliveryView : MonoBehaviour, IEntityView
{

    [SerializeField]
    TentGenerator box;
    [SerializeField]
    Transform heli;

    private AudioObject audio;

    private EntityBuilderDelivery target;

    public void Init(EntityBase _base, EntityData _data)
    {
        target = _base as EntityBuilderDelivery;
        // Any non-delivery entity gets no sound.
        if (target == null) return;
        audio = AudioController.Play("helicopter", heli, 0.8f);
        if (audio != null)
            audio.FadeIn(0.5f);
    }

    void OnDestroy()
    {
        target = null;
        if (audio != null)
        {
            audio.Stop();
            audio = null;
        }
    }

    public void Spawn()
    {
        box.AnimateClose(SpawnEnd, target.Parent.ViewObject.ChildNode);
    }

    void SpawnEnd()
    {
        // OnDestroy clears target, so a callback that arrives after the view is gone does nothing.
        if (target == null) return;
        target.Spawn();
        target.Destroy();
    }

    public void Complete()
    {
        if (audio != null)
        {
            // The sound fades out over 1.5 seconds instead of stopping at once.
            audio.Stop(1.5f);
            audio = null;
        }
    }
}
