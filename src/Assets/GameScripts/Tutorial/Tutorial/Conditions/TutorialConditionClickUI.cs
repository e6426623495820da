/*
 * Completes when the player presses one UI button. Begin takes the first Button found under the
 * owner's UI targets, limits camera input to it and listens for its click. End removes the
 * listener, drops the camera permission and clears the field.
 */
#region Imports

using Beebyte.Obfuscator;
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class TutorialConditionClickUI : TutorialCondition
{
    #region Constants

    [SkipRename]
    public const string Name = "Conditions/UIClicked";

    [SkipRename]
    public const string Description = "Срабатывает при нажатии на определенный объект";

    #endregion // Сontants

    #region Fields/Properties

    Button UIElement;

    #endregion // Fields/Properties

    #region Methods

    protected override void Begin()
    {
        // Targets are scanned in order and the scan stops at the first one with a Button among its
        // children, so later targets are never checked.
        foreach (GameObject go in Owner.UITargets)
        {
            UIElement = go.GetComponentInChildren<Button>();
            if (UIElement != null)
            {
                break;
            }
        }
        // With no button the condition completes at once so the tutorial does not stall, and End
        // then skips the listener removal.
        if (UIElement == null)
        {
            Debug.LogError("Not buttons found for UIClicked!");
            Complete();
            return;
        }
        GameCamera.Allow(this, GameCamera.Restrictions.None, null, UIElement.gameObject);
        UIElement.onClick.AddListener(UIClicked);
    }

    protected override void End()
    {
        if (UIElement != null)
        {
            UIElement.onClick.RemoveListener(UIClicked);
        }
        GameCamera.Disallow(this);
        UIElement = null;
    }

    void UIClicked()
    {
        Complete();
    }

    #endregion //Methods
}
