/*
 * Quest load slot with an extra image that is shown whenever the loaded state is set true. Init
 * copies the current sprite into that image and hides it before the base setup, which may show it
 * again.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class FestivalItemPrefab : LoadItemPrefab
{
	[SerializeField]
	protected Image loadItemImage;

	public override bool LoadedItem
	{
		set
		{
			loadItemImage.enabled = value;
			base.LoadedItem = value;
		}
	}

	public override void Init(OtherQuestTask quest, Action refresh)
	{
		loadItemImage.sprite = image.sprite;
		loadItemImage.enabled = false;
		base.Init(quest, refresh);
	}
}
