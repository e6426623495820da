/*
 * A map entity that can't be dragged and that plays a staged collect animation over the Present
 * components in its view when first selected. OnViewEnable refreshes the Presents array. Selecting
 * the object runs PlayCollectAnimation on the view, which puffs confetti at a random present and
 * then starts one TakePresent coroutine per present, spaced out in time. Each TakePresent opens
 * its present, executes an effect stack, scales it away and hides it.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EntityPlatform : EntityBase
{
    public Present[] Presents;

    protected override void Init()
    {
        base.Init();
        var map = this.GetData<ComponentMapObjectData>();
        if(map != null)
        {
            map.IsDraggable = false;
            map.OnSelectFirst += _isSelf => { CollectDrop(); return true; };
        }
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        // This is read again on every view enable, so Presents always matches the current view,
        // which the collect animation relies on.
        Presents = this.GetViewComponentsInChildren<Present>();
    }

    public void ShowPresents()
    {
    }

    public void CollectDrop()
    {
        ViewObject.StartCoroutine(PlayCollectAnimation());
    }

    IEnumerator PlayCollectAnimation()
    {
        // Each present gets its own empty effect stack, matched by index, so present i is paired
        // with stack i in the loop below.
        var customStacks = new PlayerItems.EffectStack[Presents.Length];
        for (int i = customStacks.Length - 1; i >= 0; i--)
        {
            customStacks[i] = new PlayerItems.EffectStack();
        }

        yield return new WaitForSeconds(0.4f);
        ClickerObjectBase.PlayPuff(Presents.GetRandom().transform.position, "Confetti");

        yield return new WaitForSeconds(0.3f);

        for (int i = 0; i < Presents.Length; i++)
        {
            ViewObject.StartCoroutine(TakePresent(Presents[i], customStacks[i]));
            // Presents start 0.2 s apart, so with three presents the last one begins 0.4 s after
            // the first. The coroutines then run side by side.
            yield return new WaitForSeconds(0.2f);
        }
    }

    IEnumerator TakePresent(Present _present, PlayerItems.EffectStack _stack)
    {
        

        yield return _present.OpenUp();

        // The stack runs only after the opening animation has finished.
        Player.Items.EffectDelayExecute(_stack);
        yield return new WaitForSeconds(1);

        // Runs a short squash-and-stretch sequence whose last keyframe is zero scale. The 0.5 s
        // wait that follows lets it play out before the present is puffed and hidden.
        TweenScaleMulti.Begin(_present.gameObject, 0.5f, _present.transform.localScale,
            Vector3.one, new Vector3(1.2f, 0.9f, 1.2f), new Vector3(1.15f, 0.95f, 1.15f), new Vector3(1.1f, 1.1f, 1.1f),
            Vector3.one, Vector3.zero
        );
        yield return new WaitForSeconds(0.5f);

        ClickerObjectBase.PlayPuff(_present.transform.position, "Puff");
        _present.gameObject.SetActive(false);
    }
}
