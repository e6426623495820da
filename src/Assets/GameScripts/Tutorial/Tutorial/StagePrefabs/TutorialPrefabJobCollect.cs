/*
 * Job-action step whose goal is collecting finished drops from the targets. A target counts as
 * done once its job has no drop left, and each global drops-claimed event triggers the base class
 * check.
 */
#region Imports

using System;
using Beebyte.Obfuscator;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

#endregion

public class TutorialPrefabJobCollect : TutorialPrefabJobAction
{
    #region Constants

    [SkipRename]
    public const string Name = "Entities/JobCollectDrop";

    #endregion

    #region Fields/Properties

    Action checkEvent;

    #endregion

    #region Methods

    protected override void Subscribe(Action _callThis)
    {
        // Item is cleared before the base OnBegin hands it to the recipe-selection stage, so that
        // stage receives no item.
        Item = null;
        checkEvent = _callThis;
        ComponentJobQueueData.OnGlobalDropsClaimed += Callback;
    }

    protected override void Unsubscribe()
    {
        ComponentJobQueueData.OnGlobalDropsClaimed -= Callback;
    }

    void Callback(ComponentJobQueueData _componentJobQueueData)
    {
        checkEvent();
    }

    protected override bool CheckComplete(ComponentJobQueueData _job)
    {
        return !_job.GotDrop();
    }

    /// <summary>
    /// Points the arrow at the target's bubble node when that node holds any child, and at the
    /// entity otherwise; shows no arrow when First yields null.
    /// </summary>
    protected override void ShowTapArrow()
    {
        AddStage<TutorialActionExecute>().Action = () =>
        {
            FloatingGUI.Hide(Root);
            EntityBase target = Owner.Targets.First();
            if (target == null)
            {
                return;
            }
            if (target.BubbleNode.childCount > 0)
            {
                FloatingGUI.ArrowShow(Root, target.BubbleNode, Vector2.up);
            }
            else
            {
                FloatingGUI.ArrowShow(Root, target, Vector2.up);
            }
        };
    }

    #endregion

}
