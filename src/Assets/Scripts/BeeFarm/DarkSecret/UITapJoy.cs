/*
 * Reward window that shows a gem count and grants it when the window closes. Show queues a
 * callback that adds that many bank-currency items, and both buttons only close the window.
 * OnClose runs the queued callback, then clears it along with the button listeners added in
 * OnOpen.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UITapJoy : WindowBase
{
	public Text count;

	public Button GetRewardButton;

	public Button CloseButton;

	private Action addGems;

	private void AddGems(int balance)
	{
		Player.Current.Items.AddItem(ItemDatabase.instance.bankCurrencyId, balance, base.gameObject, StatisticTag.TAPJOY);
	}

	public void Show(int countGems)
	{
		count.text = countGems.ToString();
		addGems += delegate
		{
			AddGems(countGems);
		};
		this.Open();
	}

	public override void OnOpen()
	{
		GetRewardButton.onClick.AddListener(delegate
		{
			this.Close(false);
		});
		CloseButton.onClick.AddListener(delegate
		{
			this.Close(false);
		});
		base.OnOpen();
	}

	public override void OnClose()
	{
		addGems.Execute();
		CloseButton.onClick.RemoveAllListeners();
		GetRewardButton.onClick.RemoveAllListeners();
		addGems = null;
		base.OnClose();
	}
}
