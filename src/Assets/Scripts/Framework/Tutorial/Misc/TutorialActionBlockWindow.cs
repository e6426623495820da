/*
 * Blocks the listed window types from opening, showing BlockText instead. The restriction lives in
 * static fields, so only one block set is active at a time: each Begin first unhooks the windows
 * of the previous set. An empty Types list clears the block. The hooks are also removed when the
 * tutorial that set them ends.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionBlockWindow : TutorialAction
{
	public const string Name = "Windows/Block";

    [TypeSerialisedFilter(typeof(WindowBase), false)]
    public TypeSerialized[] Types;
    public StringLocale BlockText;

	/// <summary>
	/// The static constructor subscribes to tutorial end once for the whole type.
	/// </summary>
	static TutorialActionBlockWindow()
    {
        Tutorials.OnEnd += TutorialsOnOnEnd;
    }

    private static WindowBase[] wnds;

    protected override void Begin()
    {
        if (wnds != null)
        {
            foreach (var win in wnds)
            {
                win.CanOpen -= CanOpen;
            }
        }

        if (Types.Length > 0)
        {
            // The root is stored so that only its own end lifts the block.
            BlockOwner = Root;
            BlockMessage = BlockText;
            wnds = new WindowBase[Types.Length];
            for (var i = Types.Length - 1; i >= 0; i--)
            {
                wnds[i] = GUIManager.Instance.GetWindow(Types[i]);
                wnds[i].CanOpen += CanOpen;
            }
        } else {
            BlockOwner = null;
            BlockMessage = null;
            wnds = null;
        }

        Complete();
    }

    private static ITutorialStageController BlockOwner;
    private static StringLocale BlockMessage;

    /// <summary>
    /// Every guarded window refuses to open and shows the stored block message.
    /// </summary>
    private static bool CanOpen()
    {
        SoaringText.instance.Init(BlockMessage);
        return false;
    }

    private static void TutorialsOnOnEnd(Tutorial _tutorial, int _i)
    {
        // Only the tutorial that owns the block unhooks the windows.
        if (BlockOwner != null && ReferenceEquals(BlockOwner, _tutorial) && wnds != null)
        {
            foreach (var win in wnds)
            {
                win.CanOpen -= CanOpen;
            }
        }
    }
}
