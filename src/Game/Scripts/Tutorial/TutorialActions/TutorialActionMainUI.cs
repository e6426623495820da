/*
 * Raises the show/hide request for the main UI if anything listens. When hiding, it also closes
 * the storage window, then completes.
 */
using Mimenia.SDK.Tutorial;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;

public class TutorialActionMainUI : TutorialAction {
    public new const string Name = "Windows/ShowHideMainUI";

    public bool Show;

    protected override void Begin() {
        if (UIEventManager.needShowMainUI != null)
            UIEventManager.needShowMainUI.Invoke(Show);
        if (!Show) {
        	GUIManager.Instance.GetWindow<UINewStorage>().Close(false);
        }
        Complete();
    }
}
