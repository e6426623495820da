/*
 * Sample drop target that offers its own GameObject as the target and supplies no animator or
 * trigger name.
 */
using UnityEngine;
using Mimenia.SDK.GUI;

public class DropTargetSample : MonoBehaviour, IDropTarget
{
    public GameObject GetTarget()
    {
        return gameObject;
    }

    public Animator GetAnimator()
    {
        return null;
    }

    public string GetAnimatorDropTriggerName()
    {
        return null;
    }
}
