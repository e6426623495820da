/*
 * A tutorial step that opens the quest window with the orders of its quest root and completes when
 * that window closes. It allows the camera's UI restriction for its own duration and drops that
 * allowance and its close handler in End.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class QuestActionQuestWindow : TutorialAction
{
    public const string Name = "Windows/ShowQuestWindow";

    private QuestsInterface UI;

    protected override void Begin()
    {
        var root = Root as QuestActions;
        // Only a quest-actions root has orders to show; from any other root the step warns and
        // finishes immediately.
        if (root == null)
        {
            Debug.LogWarning("Cannot open quest window from normal tutorial.");
            Complete();
            return;
        }

        UI = GUIManager.Instance.GetWindow<QuestsInterface>();
        GameCamera.Allow(this, GameCamera.Restrictions.UI);

        UI.OnThisClosed += OnUIClose;

        QuestsInterface.Show(root.Orders, false);
    }

    protected override void End()
    {
        GameCamera.Disallow(this);
        if (UI != null)
        {
            UI.OnThisClosed -= OnUIClose;
        }
    }

    void OnUIClose()
    {
        Complete();
    }
}
