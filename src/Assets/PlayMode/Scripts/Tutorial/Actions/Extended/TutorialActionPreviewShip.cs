/*
 * Calls PreviewShip on the Steamship instance when one exists; the action completes immediately in
 * both cases.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialActionPreviewShip : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Misc/PreviewShip";

    protected override void Begin()
    {
        if (Steamship.instance == null)
        {
            Complete();
            return;
        }

        Steamship.instance.PreviewShip();
        Complete();
    }
}
