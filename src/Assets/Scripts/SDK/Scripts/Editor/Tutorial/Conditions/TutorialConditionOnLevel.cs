using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionOnLevel : TutorialCondition
{
	public const string Name = "Conditions/OnLevel";

	/// <summary>
	/// Дожидаться окна? (umi only)
	/// </summary>
	public bool WaitForWindow = false;

	/// <summary>
	/// Необходимый уровень, на котором завершится.
	/// </summary>
	public int Level = 1;

	/// <summary>
	/// Если включено, то дожидается анимации.
	/// </summary>
	public bool WaitForAnimation = true;

	protected override void Begin()
	{
		// Level already reached completes here, and nothing is subscribed.
		OnLvlUp(Player.Current);
		if (IsComplete)
		{
			return;
		}

		// Only one wait mode is subscribed, in priority order: window, animation, level-up.
		if (WaitForWindow)
		{
			GUIElement<Mimenia.SDK.GUI.WindowBase>.OnClosed += WindowBase_OnClosed;
		}
		else if(WaitForAnimation)
		{
			Mimenia.SDK.GUI.UIItemCountSlider.OnAnimationEnd += AnimWait;
		}
		else
		{
			Player.OnLevelUp += OnLvlUp;
		}
		
	}

	private void WindowBase_OnClosed(Mimenia.SDK.GUI.WindowBase window)
	{
		// Only the closing of the level-up window counts, not any window.
		if (Player.Active.IsCurrent() && Player.Active.level >= Level && window is UILevelUpInterface)
		{
			Complete();
		}
	}

	protected override void End()
	{
		GUIElement<Mimenia.SDK.GUI.WindowBase>.OnClosed -= WindowBase_OnClosed;
		if (WaitForAnimation)
		{
			Mimenia.SDK.GUI.UIItemCountSlider.OnAnimationEnd -= AnimWait;
		}
		else
		{
			Player.OnLevelUp -= OnLvlUp;
		}
	}

	private void OnLvlUp(Player _player)
	{
		if (_player.IsCurrent() && _player.level >= Level)
		{
			//Юмовские функции к которым ТУТ обращаться - не очень :) Они вызываются уже в самом конце, после появления окна, так что это не совсем то.
			if (!WaitForWindow || UIMainInterface.MainInterface.LvlUpWindowCompleted)
			{
				Complete();
			}
		}
	}

	private void AnimWait(Item _item)
	{
		// Only the slider animation for the experience item counts.
		if (_item.id == ItemDatabase.instance.expId && Player.Current.level >= Level)
		{
			Complete();
		}
	}
}
