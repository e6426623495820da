/*
 * The contract for a tutorial stage controller: start and stop events, a root controller, entity
 * and UI targets, condition checks, an IsWeak flag, stage switching and link refresh.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public interface ITutorialStageController
{
    event Action<ITutorialStageController> OnStartEvent;
    event Action<ITutorialStageController> OnStopEvent;

    ITutorialStageController Root { get; }
    List<EntityBase> Targets { get; }
    List<GameObject> UITargets { get; }
    List<Func<bool>> Conditions { get; }
    bool IsWeak { get; set; }
    TutorialStage currentStage { get; }

    void TryContinue();
    void StateChange(TutorialStage _stage);
    List<ITutorialStage> GetStages();
    void RefreshLinks();
}
