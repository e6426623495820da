/*
 * Window behaviour flags. Each value is a distinct bit, so they combine: Popup plus Secondary is
 * 17.
 */
namespace Mimenia.SDK.GUI
{
    [System.Flags]
    public enum WindowSettings
    {
        Popup = 1,
        HideDarkBack = 2,
        UseTransparentBack = 4,
        UseVignetteBack = 8,
        Secondary = 16,
        HideMainUI = 32,
        DoNotAttachToEntity = 64,
        VisualQuestsOpen = 128,
    }
}
