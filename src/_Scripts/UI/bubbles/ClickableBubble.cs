using System;
using UnityEngine.EventSystems;

/// <summary>
/// Bubble example, which can be clicked. If you need some more bubbles you can just reuse this code.
/// </summary>
public class ClickableBubble : BubbleGroup, IEventSystemHandler, IClickable
{
    public Action OnBubbleClick;

    /// <summary>
    /// Called through IClickable on tap and forwards to OnBubbleClick.
    /// </summary>
    public void OnTap()
    {
        OnBubbleClick.Execute();
    }
}
