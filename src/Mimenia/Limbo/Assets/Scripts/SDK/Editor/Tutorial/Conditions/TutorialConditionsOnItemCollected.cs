/*
 * Completes once the current player holds at least Count of ItemData, tested by whether that many
 * could be removed. Begin subscribes to the global item update, then checks the present inventory.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.UI;

public class TutorialConditionsOnItemCollected : TutorialCondition
{
	public const string Name = "Conditions/ItemCollected";

	/// <summary>
	/// Предмет, который нужно получить
	/// </summary>
	public ItemData ItemData;

	/// <summary>Кол-во, необходимое для выполнения условия.</summary>
	[Tooltip("Необходимое минимальное количество айтмов данного вида для продолжения")]
	public int Count = 1;

	protected override void Begin()
	{
		PlayerItems.ItemUpdatedEventEndGlobal += PlayerItems_ItemUpdatedEventEndGlobal;
		if (Player.Current.Items.CanRemoveItem(new Item(ItemData, Count)))
		{
			Complete();
		}
	}

	private void PlayerItems_ItemUpdatedEventEndGlobal(Player _player, int pId, int pCount, GameObject _object, DisplayType _type, bool _isFirstTime)
	{
		// The event's own player argument is unused; the test reads Player.Active and
		// Player.Current.
		if (Player.Active.IsCurrent() && Player.Current.Items.CanRemoveItem(new Item(ItemData, Count)))
		{
			Complete();
		}
	}

	protected override void End()
	{
		PlayerItems.ItemUpdatedEventEndGlobal -= PlayerItems_ItemUpdatedEventEndGlobal;
	}
}
