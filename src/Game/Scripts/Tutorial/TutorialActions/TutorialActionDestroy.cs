/*
 * Removes tutorial targets from the scene, either instantly or after a squash-and-shrink
 * animation. Begin snapshots both target lists, so DestroyTargets later acts on the targets
 * present at the start. With animation, Begin collects the transforms to animate: entities first,
 * and UI objects only when FirstTargetOnly is off or no entity qualified. A coroutine on the
 * player then starts a KillIt tween per target, spaced 0.1 s apart, waits 0.4 s more, destroys the
 * targets and completes. WaitForAnimation decides whether Begin completes immediately or leaves
 * completion to that coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialActionDestroy : TutorialAction {
    public new const string Name = "Entities/Destroy";

    public bool WaitForAnimation;
    public bool UsePuffEffect;

    public bool FirstTargetOnly = true;
    public bool UseAnimation = true;

    private EntityBase[] startTargets;
    private GameObject[] startUITarget;

    protected override void Begin() {
        startTargets = Owner.Targets.ToArray();
        startUITarget = Owner.UITargets.ToArray();

        if (!UseAnimation)
        {
            DestroyTargets();
            Complete();
        }
        else
        {
            var list = new List<Transform>(Owner.Targets.Count + Owner.UITargets.Count);

            foreach (var t in Owner.Targets)
            {
                // Targets that are null or have no view object are skipped, so the first live one
                // counts as "first".
                if (t == null || t.ViewObject == null)
                    continue;
                list.Add(t.ViewObjectTransform);

                if (FirstTargetOnly)
                    break;
            }
            if (!FirstTargetOnly || list.Count == 0)
            {
                foreach (var t in Owner.UITargets)
                {
                    // Screen-space RectTransform objects are never animated or destroyed here.
                    if (t == null || t.transform is RectTransform)
                        continue;
                    list.Add(t.transform);
                    if (FirstTargetOnly)
                        break;
                }
            }

            if (list.Count >= 0)
            {
                // The routine is started on Player.Current, not on this action.
                Player.Current.StartCoroutine(routine(list));
                if (!WaitForAnimation)
                    Complete();
            }
            else
                Complete();
        }
    }

    private IEnumerator routine(List<Transform> _targets)
    {
        yield return null;
        foreach (var target in _targets)
        {
            StartCoroutine(KillIt(target));
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.4f);
        DestroyTargets();
        Complete();
    }

    private IEnumerator KillIt(Transform _target)
    {
        yield return null;
        // The sign of the x scale is kept, so mirrored objects stay mirrored through the tween.
        var xRot = _target.localScale.x > 0 ? 1f : -1f;

        var pos = _target.position;

        // Scale keyframes over 0.5 s: normal, a squash, a settle, a stretch, normal again, then
        // zero.
        TweenScaleMulti.Begin(_target.gameObject, 0.5f, _target.localScale, new[] { new Vector3(xRot, 1, 1), new Vector3(xRot * 1.2f, 0.9f, 1.2f), new Vector3(xRot * 1.15f, 0.95f, 1.15f), new Vector3(xRot * 1.1f, 1.1f, 1.1f), new Vector3(xRot, 1, 1), Vector3.zero });

        if (UsePuffEffect)
        {
            yield return new WaitForSeconds(.5f);
            ClickerObjectBase.PlayPuff(pos);
        }
    }

    private void DestroyTargets()
    {
        // With FirstTargetOnly, destroying one entity skips the UI targets entirely. This matches
        // the collection in Begin, which only falls back to UI objects when no entity was found.
        var skipUITargets = false;
        foreach (var t in startTargets)
        {
            if (t == null) continue;
            t.Destroy();
            if (FirstTargetOnly)
            {
                skipUITargets = true;
                break;
            }
        }
        if (!skipUITargets)
        {
            foreach (var t in startUITarget)
            {
                if (t == null || t.transform is RectTransform)
                    continue;
                Object.Destroy(t);
                if (FirstTargetOnly)
                    break;
            }
        }
        // The snapshots are cleared after destruction, so the destroyed objects are no longer
        // held.
        startTargets = null;
        startUITarget = null;
    }
}
