/*
 * Runs its stages one after another, with stageIndex pointing at the running stage. Begin copies
 * Stages into sourceStages before the OnBegin hook runs, so stages that subclasses add while
 * playing (for example through AddDialog or AddPause) exist only for that run: End destroys them
 * and restores the copied list. TryContinue ends the current stage and moves to the next one. Past
 * the last stage it asks OnStageChangedLast whether to repeat the hook, pause, or complete the
 * branch. StateChange jumps straight to a given stage instead.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialPrefab : TutorialBranch<TutorialStage>
{
    public const string Name = "Branch/Linear";

    private bool paused = false;

    private List<TutorialStage> sourceStages = null;

    /// <summary>
    /// Builds the name from the root. For a quest action list it gives "&lt;quest id&gt;_&lt;act
    /// index, or -1 without orders&gt;_&lt;autoname&gt;". For a tutorial root it takes the first
    /// four characters of the root's name plus the autoname. Any other root falls back to name.
    /// </summary>
    protected string instanceName
    {
        get
        {
            var act = Root as QuestActions;
            if (act != null)
              return act.OwnerQuest.id + "_" + ((act.Orders != null) ? act.Orders.Acts.IndexOf(act) : -1) + "_" + Autoname();
            var tut = Root as Mimenia.SDK.Tutorial.TutorialBase;
            if (tut != null) return tut.name.Substring(0, 4) + "_" + Autoname();
            return name;
        }
    }

    public override event Action<ITutorialStageController> OnStartEvent;
    public override event Action<ITutorialStageController> OnStopEvent;

    protected TutorialAction AddDialog(StringLocale _string, bool _hideNextButton, UITutorialInterface.TutorialPosition _position = UITutorialInterface.TutorialPosition.TopLeft, bool _doNotWait = false, GameObject _speaker = null)
    {
        // An unassigned string adds a weak dialog-close stage instead of a dialog.
        if (!_StringLocale.IsAssigned(_string))
        {
            var close = AddStage<TutorialStageDialogClose>();
            close.Weak = true;
            return close;
        }

        var stage = AddStage<TutorialStageDialog>();
        stage.SpeakerObject = _speaker;
        stage.Text = _string;
        stage.HideNextButton = _hideNextButton;
        stage.Position = _position;
        stage.DoNotWait = _doNotWait;
        stage.CloseOnAnyClick = false;

        return stage;
    }

    protected void AddPause()
    {
        AddStage<TutorialActionPause>();
    }

    public override int GetCost()
    {
        // While playing, the cost is based on the list copied at Begin, because the live list may
        // hold added stages. If that list is empty the cost falls back to 2. Example: not playing
        // with 0 stages gives 2.
        return IsPlaying ? (sourceStages != null && sourceStages.Count > 0 ? base.GetCost() : 2) : Stages.Count > 0 ? base.GetCost() : 2;
    }

    protected sealed override void Begin()
    {
        sourceStages = new List<TutorialStage>(Stages);

        OnStartEvent.Execute(this);

        OnBegin();

        // With no stages and ContinueOnEmpty false, no stage starts and the branch stays playing
        // until something else calls TryContinue or Complete.
        if (Stages.Count == 0 && ContinueOnEmpty())
        {
            TryContinue();
        } else {
            paused = false;
            stageIndex = 0;
            if (currentStage != null) currentStage.StageBegin();
        }
    }

    protected virtual bool ContinueOnEmpty()
    {
        return true;
    }

    protected sealed override void End()
    {
        if(currentStage != null) currentStage.StageEnd();

        GameCamera.Disallow(this);
        GameCamera.Unblock(this);

        OnEnd();

        OnStopEvent.Execute(this);

        // The base setter stores IndexOf(null), so stageIndex becomes -1 here, not 0.
        currentStage = null;

        if (sourceStages != null)
        {
            // Walks backwards, destroying only the stages added during the run, then restores the
            // original order from the copy.
            for (var i = Stages.Count - 1; i >= 0; i--)
            {
                if(sourceStages.Contains(Stages[i])) continue;
                Stages[i].Destroy();
            }
            Stages.Clear();
            Stages.AddRange(sourceStages);

            sourceStages = null;
        }
    }

    protected virtual void OnBegin()
    {}

    protected virtual void OnEnd()
    {}

    /// <summary>
    /// Continue completes the branch, Repeat calls OnStageChangedLast again, and Stop pauses the
    /// branch until the next TryContinue.
    /// </summary>
    protected enum StateRes
    {
        Continue,
        Repeat,
        Stop
    }

    /// <summary>
    /// The hook may add stages. In that case stageIndex is below Count afterwards, and the newly
    /// added stage starts next.
    /// </summary>
    protected virtual StateRes OnStageChangedLast()
    {
        return StateRes.Continue;
    }

    protected virtual void OnStageChanged(TutorialStage _completeStage)
    {}

    /// <summary>
    /// Assigning currentStage sets stageIndex through IndexOf. Every stage after the new index is
    /// then reset so that it runs again. A null stage, or one not in the list, yields index -1:
    /// this resets all stages and completes the branch.
    /// </summary>
    public override void StateChange(TutorialStage _newStage)
    {
        if (currentStage != null)
        {
            currentStage.StageEnd();
            OnStageChanged(currentStage);
        }

        currentStage = _newStage;

        for (int i = stageIndex + 1; i < Stages.Count; i++)
        {
            Stages[i].ResetComplete();
        }

        if (currentStage != null)
        {
            currentStage.StageBegin();
        }
        else
        {
            currentStage = null;
            Complete();
        }
    }

    public override void TryContinue()
    {
        // When paused, the branch does not advance. It resumes at the current index. Example:
        // after Stop, stageIndex equals Count, so the next call completes the branch unless stages
        // were appended in the meantime.
        if (!paused)
        {
            // ReferenceEquals skips Unity's overloaded null test, so a destroyed stage still at
            // the current index is ended too.
            if (!ReferenceEquals(currentStage, null))
            {
                currentStage.StageEnd();
                OnStageChanged(currentStage);
                stageIndex++;
            }

            if (stageIndex == Stages.Count)
            {
                StateRes res;
                do
                {
                    res = OnStageChangedLast();
                } while (res == StateRes.Repeat);

                if (res == StateRes.Stop)
                {
                    paused = true;
                    return;
                }
            }
        }
        paused = false;
        if (stageIndex >= 0 && stageIndex < Stages.Count)
        {
            currentStage = Stages[stageIndex];
            // A stage that is already complete is skipped by recursing, which advances stageIndex
            // again.
            if (currentStage.IsComplete)
            {
                TryContinue();
            } else {
                currentStage.StageBegin();
            }
        }
        else
        {
            currentStage = null;
            Complete();
        }
    }
}
