/*
 * Plays the window's show and hide states by name according to orientation: the base show and hide
 * states in landscape and the portrait states otherwise. Each starts 0.1 seconds into the state on
 * layer 0.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;

public class HeartPanel : WindowBase
{
	protected const string HIDE_PORTRET_TRIGGER = "HidePortret";
	protected const string SHOW_PORTRET_TRIGGER = "ShowPortret";
	
	protected override void PlayShowAnimation()
	{
		animator.PlayInFixedTime(GUIManager.isLandscape ? SHOW_TRIGGER : SHOW_PORTRET_TRIGGER, 0, 0.1f);
	}

	protected override void PlayHideAnimation()
	{
		animator.PlayInFixedTime(GUIManager.isLandscape ? HIDE_TRIGGER : HIDE_PORTRET_TRIGGER, 0, 0.1f);
	}
}
