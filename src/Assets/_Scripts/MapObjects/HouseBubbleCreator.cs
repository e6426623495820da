/*
 * Drives the "ind" bubble over producer entities from producer events, for the current player
 * only. When a producer is ready, one drop bubble per distinct item ID is shown above it. When it
 * starts or is collected, its bubbles are cleared unless drops remain. When it is idle with no job
 * and no drop, the ind bubble is replaced after one second by a Zzz bubble, except on houses and
 * farm fields.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

public static class HouseBubbleCreator {

    [RuntimeInitializeOnLoadMethod]
    private static void Init() {
        EntityProducer.OnReady += ShowBubble;
        EntityProducer.OnIdle += OnIdle;
        EntityProducer.OnCollect += OnStart;
        EntityProducer.OnStart += OnStart;
    }

    private static void OnStart(EntityProducer _entityProducer) {

        if (!_entityProducer.Player.IsCurrent()) {
            return;
        }

        if (!_entityProducer.jobs.GotDrop()) {
            if (_entityProducer.ViewObject == null) {
                return;
            }

            // Runs only when no drop remains, so bubbles for uncollected drops stay visible.
            Bubbles.HideAll(_entityProducer.BubbleNode,true);
        }
    }

    private static void OnIdle(EntityProducer _entityProducer) {

        if (_entityProducer.ViewObject == null || !_entityProducer.Player.IsCurrent()) {
            return;
        }
        if (_entityProducer.jobs.GotJob() || _entityProducer.jobs.GotDrop()) {
            return;
        }
        var bubbleNode = Bubbles.GetBubbleNodeMono(_entityProducer.BubbleNode);
        // Cancels a pending earlier timeout on the same node, so only the latest idle event
        // changes the bubble.
        bubbleNode.StopAllCoroutines();
        bubbleNode.StartCoroutine(Timeout(ChangeBubble, _entityProducer));
    }

    private static IEnumerator Timeout<T>(System.Action<T> _action, T _argument) {
        yield return new WaitForSeconds(1f);
        _action.Execute(_argument);
    }

    private static void ChangeBubble(EntityProducer _entityProducer) {
        Bubbles.Hide(_entityProducer.BubbleNode, "ind");

        // Houses and farm fields lose their ind bubble but get no Zzz bubble.
        if (!(_entityProducer is EntityHouse) && !(_entityProducer is EntityFarmField)) {
            Bubbles.ShowCustom(_entityProducer.BubbleNode, "ind",Bubbles.BZzz());
        }

    }

    private static void HideBubble(EntityProducer _entityProducer) {
        Bubbles.Hide(_entityProducer.BubbleNode,"ind");
    }

    private static void ShowBubble(EntityProducer _house) {

        if (!_house.Player.IsCurrent()) {
            return;
        }

        // Farm-category producers never get drop bubbles here.
        if (_house.EntityData.Category == EntityCategory.Farm) {
            return;
        }

        var bubbleNode = _house.BubbleNode;
        if (bubbleNode == null) {
            return;
        }

        if (_house.ViewObject != null) {
            // Node routines are stopped only while the producer has a view object, which also
            // cancels a pending idle timeout.
            Bubbles.StopNodeRoutines(bubbleNode);
        }

        var dropsToSell = _house.GetDrop();

        if (dropsToSell.Length == 0) {
            return;
        }

        var bubbleList = new List<Bubble>(dropsToSell.Length);
        var list = new List<int>(dropsToSell.Length);

        // Removes duplicate items: drops with IDs 3, 3 and 7 give two bubbles.
        foreach (var items in dropsToSell) {
            if (list.Contains(items.ID)) {
                continue;
            }

            list.Add(items.ID);
            bubbleList.Add(Bubbles.BDrop(items.AsItem.icon));

        }

        // Raises the bubbles by 1.2 times the map height; for example, a MapSize.y of 2 gives an
        // offset of 2.4.
        Bubbles.ShowCustom(_house.BubbleNode, "ind", new Vector3(0, _house.GetData<ComponentMapObjectData>().MapSize.y, 0)*1.2f, 2, bubbleList.ToArray());
    }
}
