/*
 * Tutorial step that walks the player through speeding up a target's running job. OnBegin chooses
 * the job, picks a starting StageType and hooks job, entity-destroy and speed-up button events.
 * Each event sets stage and calls UpdateStage, which hides the previous hints and shows the
 * prompts for the current stage. The step completes when the job finishes with nothing to open,
 * when a builder target is destroyed with a false flag, or at once when no job is found. OnEnd
 * removes all hooks.
 */
#region Imports

using System;
using Beebyte.Obfuscator;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;

#endregion

public class TutorialPrefabSpeedup : TutorialPrefab
{
    #region Nested Types

    /// <summary>
    /// Select means tap the entity, DoSpeedup means press the speed-up button, and OpenUp means the
    /// job is idle or finished.
    /// </summary>
    enum StageType
    {
        Select,
        DoSpeedup,
        OpenUp
    }

    #endregion

    #region Constants

    [SkipRename]
    public const string Name = "Entities/SpeedUp";

    #endregion

    #region Fields/Properties

    public bool OpenTents = true;

    public StringLocale TextNoJobs;

    public StringLocale TextTap;

    public StringLocale TextSpeedup;

    [Header("Misc")]
    public bool UnblockOpenPart;

    public bool InstantComplete;

    public bool FreeSpeedup;

    [HideInInspector]
    public GameObject SpeakerObject;

    StageType stage;

    ComponentJobQueueData job;

    #endregion

    #region Methods

    protected override void OnBegin()
    {
        job = null;
        // Takes the first target whose job has work; if none has, job is left as the last target's
        // data, which may be null or idle. Example: targets A (idle job) then B (no job data)
        // leave job null, so the step completes.
        foreach (EntityBase entity in Owner.Targets)
        {
            job = entity.GetData<ComponentJobQueueData>();
            if (job != null && job.GotJob())
            {
                break;
            }
        }
        if (job == null)
        {
            Debug.LogError("No targets or targets does not have Job component");
            Complete();
            return;
        }
        // Makes speed-up cost zero while the step runs; OnEnd removes the hook either way, which
        // has no effect if it was never added.
        if (FreeSpeedup)
        {
            GamePricing.TimePriceCalculate += TimePriceCalculate;
        }
        // If the speed-up button already shows this job, the step starts at DoSpeedup.
        if (!UISpeedUpButton.GotTarget(job))
        {
            stage = job.GotJob() ? StageType.Select : StageType.OpenUp;
        }
        else
        {
            stage = StageType.DoSpeedup;
        }

        job.OnProduceFinish += OnFinish;
        // Only builder entities get the destroy hook; OnEnd removes it for any entity, which has
        // no effect otherwise.
        if (job.Entity is EntityBuilder)
        {
            job.Entity.OnThisEntityDestroy += OnComplete;
        }
        // These handlers are assigned, not added, so they replace any other handler on the button;
        // OnEnd resets both to null.
        UISpeedUpButton.OnShow = () =>
        {
            if (UISpeedUpButton.GotTarget(job))
            {
                stage = StageType.DoSpeedup;
                UpdateStage();
            }
        };
        UISpeedUpButton.OnHide = () =>
        {
            stage = job.GotJob() ? StageType.Select : StageType.OpenUp;
            UpdateStage();
        };
        AddPause();
        UpdateStage();
        // InstantComplete calls DoCurrentJob right after the first stage is shown.
        if (InstantComplete)
        {
            job.DoCurrentJob();
        }
    }

    /// <summary>
    /// Price hook that overwrites whatever price was computed with 0.
    /// </summary>
    void TimePriceCalculate(ref int _price)
    {
        _price = 0;
    }

    void UpdateStage()
    {
        if (IsComplete)
        {
            return;
        }
        if (job == null)
        {
            Complete();
            return;
        }
        // Clears the previous stage's bubble and tutorial text before showing the current one.
        BubbleDialog.Hide(Root);
        UITutorialInterface.Hide(true);

        switch (stage)
        {
            case StageType.Select:
                // UnblockOpenPart lifts all camera restrictions; otherwise only the job's entity
                // can be interacted with.
                if (UnblockOpenPart)
                {
                    GameCamera.Allow(this, GameCamera.Restrictions.Everything);
                }
                else
                {
                    GameCamera.Allow(this, GameCamera.Restrictions.None, job.Entity);
                }
                FloatingGUI.ArrowShow(Root, job.Entity.ViewObjectTransform, Vector3.up);
                if (TextTap.IsAssigned())
                {
                    EntityBase target = BubbleDialog.GetTarget(Owner.Targets.First(), SpeakerObject);
                    UITutorialInterface.Show(TextTap, null, UITutorialInterface.TutorialPosition.TopLeft, TriLogic.Any, target);
                }
                GameCamera.instance.Show(job.Entity.ViewObjectWorldPosition);
                break;
            case StageType.DoSpeedup:
                // Only the speed-up button stays clickable in this stage.
                UITargets.Clear();
                UITargets.Add(UISpeedUpButton.Current.gameObject);
                GameCamera.Allow(this, GameCamera.Restrictions.None, uiTargets: UITargets);
                FloatingGUI.ArrowShow(Root, UISpeedUpButton.Current.transform, Vector3.up);
                if (TextSpeedup.IsAssigned())
                {
                    // Falls back to SpeakerObject when no bubble target is found.
                    UnityEngine.Object target = (UnityEngine.Object)BubbleDialog.GetTarget(Owner.Targets.First(), SpeakerObject) ?? SpeakerObject;
                    UITutorialInterface.Show(TextSpeedup, null, UITutorialInterface.TutorialPosition.TopRight, TriLogic.Any, target);
                }
                break;
            case StageType.OpenUp:
                GameCamera.Allow(this, GameCamera.Restrictions.None, job.Entity);
                // Only builder entities with OpenTents get an extra prompt; any other entity in
                // this stage completes the step.
                if (job.Entity is EntityBuilder && OpenTents)
                {
                    if (TextNoJobs.IsAssigned())
                    {
                        UITutorialInterface.Show(TextNoJobs, null, UITutorialInterface.TutorialPosition.TopLeft, TriLogic.Any, SpeakerObject);
                    }
                    GUIManager.Instance.CloseAllWindows(false);
                    FloatingGUI.ArrowShow(Root, job.Entity.ViewObjectTransform, Vector3.up);
                    GameCamera.instance.Show(job.Entity.ViewObjectWorldPosition);
                }
                else
                {
                    Complete();
                }
                break;
        }
    }

    [SkipRename]
    protected override void OnEnd()
    {
        GamePricing.TimePriceCalculate -= TimePriceCalculate;
        UITutorialInterface.Hide(true);
        BubbleDialog.Hide(Root);
        UISpeedUpButton.OnShow = null;
        UISpeedUpButton.OnHide = null;
        FloatingGUI.Hide(Root);
        if (job != null)
        {
            job.OnProduceFinish -= OnFinish;
            job.Entity.OnThisEntityDestroy -= OnComplete;
        }
        GameCamera.Disallow(this);
    }

    void OnFinish(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        stage = StageType.OpenUp;
        UpdateStage();
    }

    /// <summary>
    /// Completes only when the flag is false.
    /// </summary>
    void OnComplete(bool _b)
    {
        if (!_b)
        {
            Complete();
        }
    }

    #endregion
}
