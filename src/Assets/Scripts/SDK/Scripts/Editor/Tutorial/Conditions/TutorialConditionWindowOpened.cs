/*
 * Completes when a window of the Target type is open, or when any window opens if Target is null.
 * An already open target window completes Begin at once; otherwise Check runs on each opened
 * window.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionWindowOpened : TutorialCondition
{
	public const string Name = "Conditions/WindowOpen";
	[TypeSerialisedFilter(typeof(WindowBase), false)]
	public TypeSerialized Target;

	protected override void Begin()
	{
		if (Target != null)
		{
			WindowBase Current = GUIManager.Instance.GetWindow(Target);
			if (Current != null && Current.IsOpened)
			{
				Complete();
			}
			else
			{
				GUIManager.OnWindowOpened += Check;
			}
		}
		else
		{
			GUIManager.OnWindowOpened += Check;
		}
	}

	protected override void End()
	{
		GUIManager.OnWindowOpened -= Check;
	}

	private void Check(WindowBase _windowBase)
	{
		//Если мы должны засчитывать любое окно или это именно наше окно...
		if (Target == null || (TypeSerialized)_windowBase.GetType() == Target)
		{
			Complete();
		}
	}
}
