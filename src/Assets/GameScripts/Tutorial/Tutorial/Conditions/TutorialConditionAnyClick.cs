/*
 * Completes the tutorial condition on the first click that GameCamera.OnClick reports, listening
 * only between Begin and End.
 */
#region Imports

using Beebyte.Obfuscator;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using UnityEngine;

#endregion

public class TutorialConditionAnyclick : TutorialCondition
{
    #region Constants

    [SkipRename]
    public const string Name = "Conditions/AnyClick";

    [SkipRename]
    public const string Description = "Срабатывает при любом клике";

    #endregion

    #region Methods

    protected override void Begin()
    {
        GameCamera.OnClick += OnClick;
    }

    /// <summary>
    /// The clicked transform is ignored, so any click at all satisfies the condition.
    /// </summary>
    void OnClick(Transform obj)
    {
        Complete();
    }

    protected override void End()
    {
        GameCamera.OnClick -= OnClick;
    }

    #endregion

}
