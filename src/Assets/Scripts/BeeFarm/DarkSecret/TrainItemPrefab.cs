/*
 * Train wagon slot for a quest task that closes its door animation when the task is loaded.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class TrainItemPrefab : LoadItemPrefab
{
	[SerializeField]
	protected Animator doorAnimation;

	[SerializeField]
	protected Image loadItemImage;

	private bool isLoaded;

	public override void Init(OtherQuestTask quest, Action refresh)
	{
		base.Init(quest, refresh);
		loadItemImage.sprite = image.sprite;
		loadItemImage.enabled = false;
	}

	public void ResetPrefab()
	{
		isLoaded = false;
	}

	public override bool LoadedItem
	{
		set
		{
			// The first true value plays Close and sets isLoaded. Later true values jump straight
			// to SetClose until ResetPrefab clears the flag.
			if (value)
			{
				if (!isLoaded)
				{
					doorAnimation.CrossFade("Close", 0f);
					isLoaded = true;
				}
				else
				{
					doorAnimation.CrossFade("SetClose", 0f);
				}
			}
			base.LoadedItem = value;
		}
	}
}
