/*
 * Relays an animation event to OnAnimationEvent; with singleUse set, subscribers are dropped after
 * the first event.
 */
using Mimenia.SDK;
using UnityEngine;

public class AnimationEventPasser : MonoBehaviour
{
    [SerializeField]
    protected bool singleUse;
    public System.Action OnAnimationEvent;
    public void SendAnimationEvent()
    {
        OnAnimationEvent.Execute();
        if (singleUse)
            OnAnimationEvent = null;
    }
}
