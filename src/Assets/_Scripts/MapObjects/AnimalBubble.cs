/*
 * Shows a bubble over the animals of a yard, one at a time, when an animal's job has a drop to
 * collect or has no current job. Check loops forever over a copy of the yard's units and waits
 * until the shared nextPlayGlobal time. It then plays Show with either the collector image or the
 * recipe's first component icon and raises OnYardNotification. While a bubble is shown, the
 * matching drops-claimed or produce-begin handler is subscribed so the bubble hides once that job
 * is handled. Disabling stops the loop, and enabling restarts it once Init has set the yard.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

public class AnimalBubble : Bubble {
    public SpriteRenderer image;
    public Transform MyTransform;
    public Transform AnimationTransform;
    public Animation MyAnimation;

    public static event System.Action<EntityBase> OnYardNotification;

    /// <summary>
    /// Minimum gap between two shows, in Clocks.time units, which Check waits out as seconds.
    /// </summary>
    private const int minSkipGlobal = 10;

    private EntityYard _yard;
    private ComponentJobQueueData _job;
    WaitForSeconds delay = new WaitForSeconds(3);
    WaitForSeconds pause = new WaitForSeconds(10);
    /// <summary>
    /// A value of -1 means unset, and the first Check run replaces it with a time 2, 3 or 4 ahead.
    /// </summary>
    private long nextPlayGlobal = -1;

    public void Init(EntityYard yard) {
        _yard = yard;
        StartCoroutine(Check());
    }

    private IEnumerator Check() {

        if (nextPlayGlobal < 0) {
            nextPlayGlobal = (Clocks.time + Random.Range(2,5));
        }

        while (true) {

            // Copied so the loop stays valid if the yard's units change during the yields.
            var animals  = new List<EntityAnimal>(_yard.Units);
            var noPlay = true;
            _job = null;
            if (animals.Count == 0) {
                MyAnimation.Play("Idle");
            }
            foreach (var animal in animals) {

                // Drops any handler left from the previous animal before deciding anew. Removing a
                // handler that is not subscribed does nothing.
                ComponentJobQueueData.OnGlobalDropsClaimed -= ComponentJobQueueDataOnOnGlobalDropsClaimed;
                ComponentJobQueueData.OnGlobalProduceBegin -= ComponentJobQueueDataOnOnGlobalProduceBegin;

                if (Clocks.time < nextPlayGlobal) {
                    // For example, with nextPlayGlobal 105 and a time of 101, this waits 4
                    // seconds.
                    yield return new WaitForSeconds(nextPlayGlobal - Clocks.time);
                }

                if (animal.BubbleNode != null)
                {
                    MyTransform.position = animal.BubbleNode.position;
                    _job = animal.GetData<ComponentJobQueueData>();
                    var reciepe = _job.Settings.RecipeList[0];

                    if (reciepe.Level > Player.Current.level) {
                        // Skips this animal entirely, including the Hide check below.
                        continue;
                    }

                    // A drop waiting to be collected takes precedence over an idle job.
                    if (_job.GotDrop()) {

                        OnYardNotification.Execute(_yard);
                        AudioController.Play(_yard.UnitType.soundOnPurchase, _yard.ViewObjectTransform);
                        ComponentJobQueueData.OnGlobalDropsClaimed += ComponentJobQueueDataOnOnGlobalDropsClaimed;
                        image.sprite = _job.Settings.CollectorImage;
                        MyAnimation.Play("Show");
                        nextPlayGlobal = Clocks.time + minSkipGlobal;
                        noPlay = false;
                        yield return delay;

                    } else if (_job.GetCurrentJob() == null) {

                        OnYardNotification.Execute(_yard);
                        AudioController.Play(_yard.UnitType.soundOnPurchase, _yard.ViewObjectTransform);

                        var components = reciepe.Components;
                        // A recipe with no components shows its result item's icon instead.
                        image.sprite = components.Count == 0 ? reciepe.Item.Data.icon : components[0].Data.icon;
                        MyAnimation.Play("Show");
                        nextPlayGlobal = Clocks.time + minSkipGlobal;
                        ComponentJobQueueData.OnGlobalProduceBegin += ComponentJobQueueDataOnOnGlobalProduceBegin;
                        noPlay = false;
                        yield return delay;
                    }
                }

                // An x scale above 0.5 is treated as the bubble still being visible, so it is
                // hidden and the loop pauses 10 seconds.
                if (AnimationTransform.localScale.x > 0.5f)
                {
                    MyAnimation.Play("Hide");
                    yield return pause;
                }
            }

            if (noPlay) {
               // Runs when no bubble was shown in this pass, including an empty yard, so the
               // endless loop always yields before it rescans.
               yield return pause;
            }
        }
    }

    private void OnDisable() {
        StopAllCoroutines();
    }

    private void OnEnable() {
        if (_yard != null) {
            StartCoroutine(Check());
        }
    }

    void OnDestroy() {
        ComponentJobQueueData.OnGlobalProduceBegin -= ComponentJobQueueDataOnOnGlobalProduceBegin;
        ComponentJobQueueData.OnGlobalDropsClaimed -= ComponentJobQueueDataOnOnGlobalDropsClaimed;
    }

    private void ComponentJobQueueDataOnOnGlobalProduceBegin(ComponentJobQueueData componentJobQueueData, EntityJob entityJob)
    {
        // Reacts only to the job whose bubble is shown now, then unsubscribes so the handler runs
        // once.
        if (_job != null && _job.Equals(componentJobQueueData))
        {
            if (AnimationTransform.localScale.x > 0.5f)
            {
                MyAnimation.Play("Hide");
            }
            ComponentJobQueueData.OnGlobalProduceBegin -= ComponentJobQueueDataOnOnGlobalProduceBegin;
        }
    }

    private void ComponentJobQueueDataOnOnGlobalDropsClaimed(ComponentJobQueueData componentJobQueueData) {
        if (_job != null && _job.Equals(componentJobQueueData)) {
            if (AnimationTransform.localScale.x > 0.5f)
            {
                MyAnimation.Play("Hide");
            }
            ComponentJobQueueData.OnGlobalDropsClaimed -= ComponentJobQueueDataOnOnGlobalDropsClaimed;
        }
    }
}

/// <summary>
/// Creates one animal bubble per yard entity when its view becomes visible, using the yards list to
/// avoid duplicates. An entry is dropped when the yard is hidden, and the list is cleared before
/// each player load.
/// </summary>
public static class AnimalBubbleCreator {

    [RuntimeInitializeOnLoadMethod]
    private static void Init() {
        EntityBase.OnEntityVisibility += EntityYardOnOnEntityVisibility;
        Player.OnBeforeLoad += PlayerOnOnBeforeLoad;
    }

    private static System.Collections.Generic.List<EntityBase> yards = new System.Collections.Generic.List<EntityBase>();

    private static void EntityYardOnOnEntityVisibility(EntityView entityView, bool b) {
        if (entityView.Entity.EntityData.Category != EntityCategory.Yard) {
            return;
        }

        if (b) {
            Create(entityView.Entity);
        } else {
            yards.Remove(entityView.Entity);
        }
    }

    private static void PlayerOnOnBeforeLoad(Player player, bool b) {
        yards.Clear();
    }

    private static void Create(EntityBase entityBase) {
        // Yards already tracked, yards without a view object, and entities that are not EntityYard
        // are skipped.
        if (yards.Contains(entityBase) || entityBase.ViewObject == null || !(entityBase is EntityYard)) {
            return;
        }

        Bubbles.ShowCustom(entityBase.BubbleNode, Bubbles.BAnimal((EntityYard) entityBase));
        yards.Add(entityBase);
    }
}
