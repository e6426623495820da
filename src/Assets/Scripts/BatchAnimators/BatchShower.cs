/*
 * Reveals a fixed set of objects one by one with a pop: enabling the component hides every target,
 * and Show runs a coroutine that re-activates them in array order. Each target gets a
 * squash-and-stretch scale tween and a "pop" sound. The coroutine waits Time seconds after every
 * PausePer targets. OnFinish is raised once the last target has been shown.
 */
using System;
using System.Collections;
using UnityEngine;

public class BatchShower : BatchAnimatorBase {
    public Action<BatchShower> OnFinish;
    public GameObject[] Targets;

    public float Time = 0.2f;
    public int PausePer = 5;

    public override GameObject[] GetTargets() {
        return Targets;
    }

    public override Coroutine Show() {
        return StartCoroutine(Shower());
    }

    /// <summary>
    /// Hides all targets up front so that Show can reveal them. A target that is null here would
    /// throw.
    /// </summary>
    private void OnEnable() {
        foreach(var target in Targets) {
            target.SetActive(false);
        }
    }

    /// <summary>
    /// Counter j tracks how many targets were shown since the last pause. With PausePer 5 and 12
    /// targets, the coroutine waits after the 5th and 10th. With PausePer at 0 or below, it waits
    /// after every target.
    /// </summary>
    IEnumerator Shower() {
        var waiter = new WaitForSeconds(Time);
        for(int i = 0, j = 0; i < Targets.Length; i++) {
            var target = Targets[i];
            Billboard bb = target.GetComponentInChildren<Billboard>();
            bool Is2DRoot;
            GameObject ScalingRoot;
            Vector3 baseScale;
            // A Billboard child marks a flat sprite root. It is scaled from its own absolute
            // scale, and the z keys stay at 1 so its depth is not tweened.
            if(bb != null) {
                Is2DRoot = true;
                ScalingRoot = bb.gameObject;
                baseScale = ScalingRoot.transform.localScale.Abs();
            } else {
                Is2DRoot = false;
                ScalingRoot = target.transform.gameObject;
                baseScale = Vector3.one;
            }
            target.SetActive(true);
            if(!Is2DRoot) {
                TweenScaleMulti.Begin(ScalingRoot, 0.3f, Vector3.one,
                new[] { Vector3.one * 0.2f, new Vector3(1.1f, 0.8f, 1.1f), new Vector3(0.95f, 1.1f, 0.95f), Vector3.one });
            } else {
                TweenScaleMulti.Begin(ScalingRoot, 0.3f, baseScale,
                new[] { new Vector3(0.2f, 0.2f, 1), new Vector3(1.1f, 0.8f, 1), new Vector3(0.95f, 1.1f, 1), Vector3.one });
            }
            AudioController.Play("pop", target.transform.position);
            if(++j >= PausePer) { j = 0;
                yield return waiter;
            }
        }
        OnFinish.Execute(this);
    }
    /// <summary>
    /// Unity calls this when the component is reset in the editor. It fills Targets with the direct
    /// children in hierarchy order.
    /// </summary>
    void Reset() {
        Targets = new GameObject[transform.childCount];
        for(int i = transform.childCount - 1; i >= 0 ;i--) { 
            Targets[i] = transform.GetChild(i).gameObject;
        }
    }
}
