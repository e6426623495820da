/*
 * Base tutorial step that guides the player to perform a job action on some or all of the owner's
 * target entities, with subclasses deciding through CheckComplete what counts as done. OnBegin
 * filters the targets to those still pending and builds a fixed chain of stages: tap prompt,
 * action prompt, wait, then fail handling that loops back. It also subscribes to window
 * open/close, recipe-drag and subclass job events. These events lead either to CheckConditions,
 * which completes the step, or to Fail, which counts progress and routes through the fail stages.
 * OnEnd restores the full target list and removes every subscription.
 */
#region Imports

using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

#endregion

public abstract class TutorialPrefabJobAction : TutorialPrefab, ISerializationCallbackReceiver
{
    #region Fields/Properties

    public static event Action<string> TutorialJobActionFail;

    public static event Action<string, int> TutorialJobActionSuccess;

    /// <summary>
    /// Window types whose events matter; a window counts only if it is of one of these types and
    /// IsRightTargeted accepts it.
    /// </summary>
    protected static TypeSerialized[] WindowsUsed = {typeof(UIFeedBase)};

    public ItemData Item;

    [Tooltip("Когда требуется нажать на объект.")]
    public StringLocale TextTap;

    [Tooltip("Когда требуется выполнить действие (сбор, покупка и т.д.)")]
    public StringLocale TextAction;

    [Tooltip("Когда игрок сделал что-то не то (не засадил все грядки, не поставил производство и т.д.)")]
    public StringLocale TextFail;

    [HideInInspector, SerializeField] private bool OneIsEnough = true;

    /// <summary>
    /// Zero or less means every pending target must be acted on; a positive value is how many must
    /// be finished (see requiredTargetCount).
    /// </summary>
    [Tooltip("Со скольки сущностями необходимо взаимодействовать игроку")]
    public int RequiredActions = -1;

    [HideInInspector]
    public GameObject SpeakerObject;

    [Header("Misc")]
    public bool UnblockOpenPart;

    public bool DoNotCloseWindow;

    /// <summary>
    /// Job data of the targets still pending, rebuilt by FilterTargets and checked by
    /// CheckConditions.
    /// </summary>
    List<ComponentJobQueueData> jobs;

    /// <summary>
    /// Stage markers captured while OnBegin builds the chain and used as StateChange destinations.
    /// </summary>
    TutorialStage waitStage, failStage, repeatStageLater;

    /// <summary>
    /// Copy of the owner's full target list taken at begin; FilterTargets and RestoreTargets
    /// rebuild Owner.Targets from it.
    /// </summary>
    List<EntityBase> inTargets;

    bool isEpicFail;

    /// <summary>
    /// Number of pending targets that may still remain when the step counts as done.
    /// </summary>
    int requiredTargetCount;

    #endregion

    #region Methods

    protected abstract bool CheckComplete(ComponentJobQueueData _job);

    protected abstract void Subscribe(Action _callThis);

    protected abstract void Unsubscribe();

    /// <summary>
    /// Windows that do not implement ITargetedWindow are always accepted; targeted windows are
    /// accepted only when their targets pass the Contains check against Owner.Targets.
    /// </summary>
    bool IsRightTargeted(WindowBase _wnd)
    {
        var iWnd = _wnd as ITargetedWindow;
        if (iWnd == null || iWnd.GetTargets().Contains(Owner.Targets))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false as soon as any open window of a WindowsUsed type passes IsRightTargeted, and
    /// true when none does, so true means no relevant window is open.
    /// </summary>
    protected virtual bool CheckFailed()
    {
        for (int j = WindowsUsed.Length - 1; j >= 0; j--)
        {
            List<WindowBase> windows = GUIManager.Instance.GetWindows(WindowsUsed[j]);
            foreach (WindowBase window in windows)
            {
                if (!window.IsOpened)
                {
                    continue;
                }
                if (IsRightTargeted(window))
                {
                    return false;
                }
            }
        }
        return true;
    }

    [SkipRename]
    protected sealed override void OnBegin()
    {
        inTargets = new List<EntityBase>(Owner.Targets);
        FilterTargets();
        // Example: 5 pending targets with RequiredActions 2 gives max(0, 5 - 2) = 3, so Fail
        // succeeds once 3 or fewer remain pending; RequiredActions 0 gives 0, so all must be done.
        requiredTargetCount = RequiredActions <= 0 ? 0 : Mathf.Max(0, Owner.Targets.Count - RequiredActions);
        // If filtering leaves no more pending targets than may remain, the step completes at once
        // without building stages.
        if (Owner.Targets.Count <= requiredTargetCount)
        {
            Complete();
            return;
        }
        // Subscribe runs before the stages are built, so a subclass change made there, such as to
        // Item, is already in place when Item is read below.
        Subscribe(CheckConditionsNR);

        // If a relevant window is already open, the tap prompt is skipped and the chain jumps to
        // the action prompt.
        AddStage<TutorialActionExecute>().Action = () =>
        {
            if (!CheckFailed())
            {
                StateChange(repeatStageLater);
            }
        };
        if (UnblockOpenPart)
        {
            AddStage<TutorialActionExecute>().Action = () =>
            {
                GameCamera.Allow(this, GameCamera.Restrictions.Everything);
            };
        }
        AddDialog(TextTap, !UnblockOpenPart, _position: UITutorialInterface.TutorialPosition.Top, _speaker: SpeakerObject);
        AddStage<TutorialActionCameraZoom>().Zoom = GameCamera.ZoomLevel.Close;
        AddStage<TutorialActionExecute>().Action = FollowAll;
        ShowTapArrow();
        // repeatStage is the last stage ShowTapArrow added; an epic fail returns here to show the
        // tap hint again.
        TutorialStage repeatStage = LastStage();
        AddPause();
        if (UnblockOpenPart)
        {
            AddStage<TutorialActionExecute>().Action = () =>
            {
                GameCamera.Disallow(this);
            };
        }

        AddDialog(TextAction, true, _position: UITutorialInterface.TutorialPosition.TopRight, _speaker: SpeakerObject);
        // repeatStageLater is the action prompt, the re-entry point used while a relevant window
        // is open.
        repeatStageLater = LastStage();
        AddStage<TutorialActionSelectReceipe>().Data = Item;
        AddStage<TutorialActionArrow>().ArrowMode = TutorialActionArrow.Mode.UI2Entity;
        // The chain idles here while the player works; CheckWindow evaluates progress only while
        // this stage is current.
        waitStage = AddStage<TutorialActionPause>();
        AddStage<TutorialActionPause>();

        // Fail handling starts here: clear highlights, hide the arrow, optionally close relevant
        // windows, show the fail text, then refilter and loop back.
        var failStageCnt = AddStage<TutorialActionClearTarget>();
        failStageCnt.ClearUIs = true;
        failStageCnt.ClearEntities = true;
        failStage = failStageCnt;

        AddStage<TutorialActionArrow>().ArrowMode = TutorialActionArrow.Mode.Hide;
        if (!DoNotCloseWindow)
        {
            AddStage<TutorialActionExecute>().Action = () =>
            {
                var wnds = GUIElement<WindowBase>.Opened;
                for (int j = WindowsUsed.Length - 1; j >= 0; j--)
                {
                    if (wnds.Count == 0)
                    {
                        break;
                    }
                    Type type = WindowsUsed[j];
                    for (int i = wnds.Count - 1; i >= 0; i--)
                    {
                        if (type.IsInstanceOfType(wnds[i]))
                        {
                            if (IsRightTargeted(wnds[i]))
                            {
                                wnds[i].Close(false);
                            }
                        }
                    }
                }
            };
        }
        AddDialog(TextFail, true, _position: UITutorialInterface.TutorialPosition.Top, _speaker: SpeakerObject);
        // Refilters first so that finished targets drop out before the camera follows the next
        // one.
        AddStage<TutorialActionExecute>().Action = () =>
        {
            FilterTargets();
            FollowAll();
            StateChange(isEpicFail ? repeatStage : repeatStageLater);
        };

        // Camera input is limited to the original targets under the waitStage key, and OnEnd must
        // disallow with that same key.
        GameCamera.Allow(waitStage, GameCamera.Restrictions.None, inTargets);
        GUIElement<WindowBase>.OnOpened += CheckWindow;
        GUIElement<WindowBase>.OnClosed += CheckWindow;
        UIEventManager.onReciepeDragEnd += OnReciepeDragEnd;
    }

    protected virtual void ShowTapArrow()
    {
        AddStage<TutorialActionArrow>().Set(TutorialActionArrow.Mode.FirstEntity, Vector2.up, 0);
    }

    /// <summary>
    /// Keeps the camera's current zoom targets and adds the first still-pending target; it does
    /// nothing when both are empty.
    /// </summary>
    void FollowAll()
    {
        var targets = new List<Transform>(GameCamera.CurrentZoomTargets.Count + 1);
        targets.AddRange(GameCamera.CurrentZoomTargets);
        if (Owner.Targets.Count > 0)
        {
            targets.Add(Owner.Targets[0].ViewObjectTransform);
        }
        if (targets.Count > 0)
        {
            GameCamera.instance.Follow(targets);
        }
    }

    /// <summary>
    /// When a relevant window opens or closes outside the wait stage, the chain jumps to the action
    /// prompt if such a window is still open and to the fail stage otherwise.
    /// </summary>
    void CheckWindow(WindowBase _windowBase)
    {
        if (!WindowsUsed.Contains(t => t.Type.IsInstanceOfType(_windowBase)))
        {
            return;
        }
        if (!IsRightTargeted(_windowBase))
        {
            return;
        }
        if (!CheckWindow())
        {
            StateChange(!CheckFailed() ? repeatStageLater : failStage);
        }
    }

    void OnReciepeDragEnd()
    {
        // The check runs through CallTimeout instead of directly inside the drag-end event.
        this.CallTimeout(() =>
        {
            CheckWindow();
        });
    }

    /// <summary>
    /// Returns false when not waiting or already complete, which tells the caller to redirect;
    /// otherwise it checks progress and returns true whether or not that check passed.
    /// </summary>
    bool CheckWindow()
    {
        if (currentStage != waitStage || IsComplete)
        {
            return false;
        }
        if (!CheckConditions())
        {
            // Passes true (epic) when a relevant window is still open.
            Fail(!CheckFailed());
        }
        return true;
    }

    /// <summary>
    /// Refilters first, so a partial result can still succeed: if the remaining pending count is
    /// within requiredTargetCount, the success event reports that count and the step completes.
    /// </summary>
    void Fail(bool _isEpic)
    {
        FilterTargets();
        if (Owner.Targets.Count <= requiredTargetCount)
        {
            TutorialJobActionSuccess.Execute(instanceName, Owner.Targets.Count);
            Complete();
            return;
        }
        // isEpicFail decides whether the last fail stage returns to repeatStage or to
        // repeatStageLater.
        isEpicFail = _isEpic || CheckFailed();
        TutorialJobActionFail.Execute(instanceName);
        if (_isEpic)
        {
            GUIManager.Instance.CloseAllWindows(false);
        }
        StateChange(failStage);
    }

    [SkipRename]
    protected sealed override void OnEnd()
    {
        UIEventManager.onReciepeDragEnd -= OnReciepeDragEnd;
        GUIElement<WindowBase>.OnOpened -= CheckWindow;
        GUIElement<WindowBase>.OnClosed -= CheckWindow;
        GameCamera.Disallow(waitStage);
        UITutorialInterface.Hide(true);
        FloatingGUI.Hide(Root);
        // RestoreTargets copies from inTargets, so it must run before that field is cleared; it
        // undoes the filtering so that later steps see the full target list.
        RestoreTargets();
        inTargets = null;
        Unsubscribe();
        jobs = null;
        if (!DoNotCloseWindow)
        {
            GUIManager.Instance.CloseAllWindows(false);
        }
    }

    void FilterTargets()
    {
        jobs = new List<ComponentJobQueueData>(inTargets.Count);
        Owner.Targets.Clear();
        Owner.Targets.AddRange(inTargets);
        // Runs backwards so each RemoveAt index still matches inTargets, since Owner.Targets
        // starts as an exact copy. Targets with no job data or whose job already counts as
        // complete are dropped, and jobs ends up in reverse target order.
        for (int i = inTargets.Count - 1; i >= 0; i--)
        {
            ComponentJobQueueData job = inTargets[i].GetData<ComponentJobQueueData>();
            if (job == null || CheckComplete(job))
            {
                Owner.Targets.RemoveAt(i);
                continue;
            }
            jobs.Add(job);
        }
    }

    void RestoreTargets()
    {
        Owner.Targets.Clear();
        Owner.Targets.AddRange(inTargets);
    }

    void CheckConditionsNR()
    {
        CheckConditions();
    }

    bool CheckConditions()
    {
        bool notComplete = false;
        // An empty jobs list counts as all complete.
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            if (!CheckComplete(jobs[i]))
            {
                notComplete = true;
                break;
            }
        }
        if (!notComplete)
        {
            if (!DoNotCloseWindow)
            {
                GUIManager.Instance.CloseAllWindows(false);
            }
            Complete();
        }
        return !notComplete;
    }

    public void OnBeforeSerialize()
    {
    }

    /// <summary>
    /// When OneIsEnough is set, RequiredActions is forced to 1 and the flag is cleared, so the
    /// forced value stays until it is edited.
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (OneIsEnough)
        {
            RequiredActions = 1;
            OneIsEnough = false;
        }
    }

    #endregion

}
