/*
 * Sets or resets a clickability override, keyed by the root stage, on each target's
 * ComponentMapObjectData. A static dictionary records, for each root, which data objects received
 * an override. When that root raises OnStopEvent, ClearOnEnd resets all of them and then drops the
 * root's entry.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialActionSetClickable : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Entities/SetClickable";

    private static Dictionary<ITutorialStageController, List<ComponentMapObjectData>> users = new Dictionary<ITutorialStageController, List<ComponentMapObjectData>>();

    public ClickType IsClickable;

    public byte Priority = 5;

    protected override void Begin()
    {
        // Removing the handler before adding it keeps a single subscription per root, however many
        // of these actions run under it.
        Root.OnStopEvent -= ClearOnEnd;
        Root.OnStopEvent += ClearOnEnd;

        var usedData = users.GetOrNew(Root);

        foreach (var target in Targets)
        {
            var data = target.GetData<ComponentMapObjectData>();

            if (data == null) continue;

            switch (IsClickable)
            {
                case ClickType.No:
                case ClickType.Yes:
                    data.IsClickableSet((UnityEngine.Object)Root, IsClickable == ClickType.Yes, Priority);
                    usedData.AddOnce(data);
                    break;
                case ClickType.Reset:
                    data.IsClickableReset((UnityEngine.Object)Root);
                    // A reset entry is removed so that ClearOnEnd does not reset it a second time.
                    usedData.Remove(data);
                    break;
            }
        }

        Complete();
    }

    private static void ClearOnEnd(ITutorialStageController _tutorialStageController)
    {
        // Unsubscribes first, so a root that runs again is tracked only after a new Begin
        // subscribes it.
        _tutorialStageController.OnStopEvent -=  ClearOnEnd;

        List<ComponentMapObjectData> usedData;
        if(!users.TryGetValue(_tutorialStageController, out usedData)) return;

        foreach (var data in usedData)
        {
            data.IsClickableReset((UnityEngine.Object)_tutorialStageController);
        }

        users.Remove(_tutorialStageController);
    }

    public enum ClickType : byte
    {
        No,
        Yes,
        Reset
    }
}
