/*
 * Sets click restrictions on the map data of each target entity, keyed by the tutorial root. It
 * records every touched map per root in a shared static table. When that root raises OnStopEvent,
 * every recorded map has the root's restriction reset and the entry is dropped, so blocks do not
 * outlive the tutorial that set them.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionBlockEntity : TutorialAction
{
    public const string Name = "Entities/Block";

    public enum Mode { Block, Unblock, Clear }

    public Mode BlockMode = Mode.Block;

    /// <summary>
    /// Shared across all instances; one list per root collects every map this action touched.
    /// </summary>
    private static Dictionary<ITutorialStageController, List<ComponentMapObjectData>> Maps = new Dictionary<ITutorialStageController, List<ComponentMapObjectData>>();

    protected override void Begin()
    {
        // Removing before adding keeps exactly one subscription per root, however many block
        // actions run.
        Root.OnStopEvent -= OnStop;
        Root.OnStopEvent += OnStop;

        var maps = Maps.GetOrNew(Root);

        foreach (var ent in Owner.Targets)
        {
            var map = ent.GetData<ComponentMapObjectData>();
            if (map == null) continue;

            // A map touched by several actions is listed more than once, so it is simply reset
            // more than once on stop.
            maps.Add(map);

            switch (BlockMode)
            {
                case Mode.Block:
                    map.IsClickableSet((UnityEngine.Object) Root, false, 25);
                    break;
                case Mode.Unblock:
                    map.IsClickableSet((UnityEngine.Object) Root, true, 25);
                    break;
                case Mode.Clear:
                    map.IsClickableReset((UnityEngine.Object) Root);
                    break;
            }
        }

        Complete();
    }

    private static void OnStop(ITutorialStageController _tutorialStageController)
    {
        // One-shot handler: it unsubscribes itself, since the root's entry is removed below.
        _tutorialStageController.OnStopEvent -= OnStop;

        var maps = Maps.GetOrDefault(_tutorialStageController, null);
        if (maps != null)
        {
            foreach (var map in maps)
            {
                map.IsClickableReset((UnityEngine.Object) _tutorialStageController);
            }
            Maps.Remove(_tutorialStageController);
        }
    }
}
