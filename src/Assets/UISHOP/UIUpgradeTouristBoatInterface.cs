/*
 * Boat upgrade window. Show opens it with the needed items and a callback, lists each item in a
 * buy entry, and can show the current and next boat capacity. Pressing upgrade runs the callback
 * and then closes, and closing clears the item list.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using System;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tools;

public class UIUpgradeTouristBoatInterface : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button upgradeButton;
    [SerializeField] private GUIList needsPrefab;
    [SerializeField] private Text currentLevel;
    [SerializeField] private Text nextLevel;
    private IList<Item> needs;
	private System.Action onUpgrade;

    protected override void Awake()
    {
        closeButton.onClick.AddListener(CloseWindow);
		upgradeButton.onClick.AddListener(()=> { if (onUpgrade != null) onUpgrade.Invoke ();Upgrade(); });

        base.Awake();
    }

    public override void OnClose()
    {
        needsPrefab.Clear();
    }

    private void CloseWindow()
    {
        Close();
    }

	private void Upgrade()
	{
        Close();
    }

    /// <summary>
    /// Entry i gets item i, with Init itself as its callback; needs must be set before this runs.
    /// </summary>
    protected void Init()
    {
		int i = 0;
		foreach (Item item in needs)
		{
			(needsPrefab.getElement(i) as BuyItemPrefab).Init(item, Init, StatisticTag.UPGRADE_BOAT, this.gameObject);

			i++;
		}
    }
	public void Set(IList<Item> needs,System.Action onUpgrade, int currentLevelBoat = -1)
	{
        Open();

		this.needs = needs;
		this.onUpgrade = onUpgrade;

		// -1, the default that Show always uses, hides both capacity labels; level 3 would show
		// current 3 and next 4.
		currentLevel.enabled = currentLevelBoat>-1;
		nextLevel.enabled = currentLevelBoat>-1;


		if(currentLevelBoat>-1)
		{
            currentLevel.text = string.Format(Language.Get("current_boat_capacity"), currentLevelBoat);
            nextLevel.text = string.Format(Language.Get("upgrade_boat_to"), currentLevelBoat+1);
		}
		Init();
    }

	public static void Show(IList<Item> items,System.Action onUpgrade)
	{
		GUIManager.Instance.GetWindow<UIUpgradeTouristBoatInterface>().Set(items,onUpgrade);
	}
}
