/*
 * Tracks an item-based objective in one of four modes and completes once the counted amount
 * reaches Item.Count. OnQuestBegin subscribes ItemCheck to the player's item updates, and also
 * subscribes OnClaim in Bring mode. OnStart completes at once if the goal is already met, and
 * OnQuestEnd removes both handlers. Collect and Spend keep their own running total, which is saved
 * and restored, while Store and Bring read the live inventory count instead. Show points the
 * player at producers, a shop entry or a quest target, depending on the mode.
 */
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;

public class QuestLogicCollect : QuestLogic
{
	public enum Kind
	{
		Collect,
		Store,
		Bring,
		Spend
	}



	public const string Name = "Quests/Collect";
	public const string Description = "Собрать указанное количество предметов. Разные варианты логики.";

	[Tooltip(@"Collect - Суммарно получить указанное количество предметов. Не обязательно иметь их на складе.
Store - Иметь на складе указанное количество предметов.
Bring - Набрать указанное количество предметов и отдать их квестодателю.Spend - Потратить указанное количество предметов")]
	public Kind QuestKind;
	[Tooltip("Требуемые предметы")]
	public Item Item;

	/// <summary>
	/// Accumulated amount, used only by Collect and Spend; Store and Bring ignore it and read the
	/// inventory count through GetProgress.
	/// </summary>
	private int progress;

	protected override string Autoname()
	{
		return "Collect: " + (Item != null && Item.Data != null ? Item.Data.name : "null");
	}

	protected override void OnQuestBegin()
	{
		base.OnQuestBegin();

		if (QuestKind == Kind.Bring)
			CBQuestManager.OnQuestClaimed += OnClaim;

		Player.Current.Items.ItemsUpdatedEvent += ItemCheck;
	}

	protected override void OnStart()
	{
		if (IsCompleted()) Complete();
	}

	protected override void OnQuestEnd()
	{
		CBQuestManager.OnQuestClaimed -= OnClaim;
		Player.Current.Items.ItemsUpdatedEvent -= ItemCheck;
	}

	/// <summary>
	/// In Bring mode, when the owning quest is claimed, removes the required items from the
	/// inventory and unsubscribes, so the removal happens once. The claim is matched by comparing
	/// it with the OwnerQuest of the root QuestActions.
	/// </summary>
	void OnClaim(QuestData _questData, List<Item> _items)
	{
		QuestActions questAction = Root as QuestActions;
		if (questAction != null && _questData == questAction.OwnerQuest)
		{
			Player.Current.Items.RemoveItem(Item.id, Item.Count, null, StatisticTag.Quest);
			CBQuestManager.OnQuestClaimed -= OnClaim;
		}
	}

	bool IsCompleted()
	{
		return GetProgress() >= Item.Count;
	}

	void ItemCheck(int _pId, int _pCount, StatisticTag pStatisticTag)
	{
		if (_pId != Item.id || _pCount == 0) return;

		// Spend flips the sign so that removals count as progress: spending 3 arrives as -3,
		// becomes 3 and adds 3. The other modes count only gains.
		if (QuestKind == Kind.Spend) _pCount = -_pCount;

		// A negative delta never lowers the counter.
		if (_pCount > 0) progress += _pCount;

		if (IsCompleted())
		{
			Complete();
		}

		onProgressUpdate.Execute();
	}

	int GetProgress()
	{
		switch (QuestKind)
		{
			case Kind.Collect:
			case Kind.Spend:
				return progress;
			default: return Player.Current.Items.ItemCount(Item.id);
		}
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this, Language.Get("Quest" + QuestKind) + ": " + Extensions.CapitalLocalize(Item.Name) + " x " + Item.Count, GetItemHint(Item.Data), Item.Data.icon, GetProgress(), (int)Item.Count);
	}

	public override void Show()
	{
		if (QuestKind != Kind.Spend)
		{
			List<Extensions.Producer> producers = Item.GetProducers(Extensions.ProducerType.Everything);
			if (producers.Count > 0)
			{
				GameObject spawnZone = null;
				List<GameObject> managed = new List<GameObject>(producers.Count);
				foreach (Extensions.Producer producer in producers)
				{
					// Any producer that is not a spawn zone takes priority; of the spawn zones,
					// only the last one seen is kept as the fallback.
					if (producer.Type != Extensions.ProducerType.SpawnZone)
						managed.Add(producer.Object);
					else
						spawnZone = producer.Object;
				}

				if (managed.Count > 0)
				{
					ShowObject(managed);
					return;
				}

				if (spawnZone)
				{
					ShowObject(spawnZone);
				}
			}
			else
			{
				List<EntityData> producerTypes = Item.GetProducerTypes();
				if (producerTypes.Count > 0)
				{
					ShopWindow.Show(producerTypes[0]);
					return;
				}
			}
		}
		else
		{
			// In Spend mode, searches every QuestManagerBasic subtype component on the player for
			// a quest involving the item and highlights its target. If none is found, it falls
			// back to the citizen quest target.
			ScriptInfo questInfo = ScriptInfo.Get(typeof(QuestManagerBasic));
			foreach (System.Type type in questInfo.Subtypes)
			{
				QuestManagerBasic qm = Player.Current.GetComponent(type) as QuestManagerBasic;
				if (qm == null) continue;
				QuestInfo qi = qm.FindQuest(Item.Data);
				if (qi != null)
				{
					var target = qm.GetTarget(qi);
					if (target != null)
					{
						ShowObject(target, false);
						return;
					}
				}
			}

			var citizen = Player.Current.CitizenQuests.GetTarget();
			if (citizen != null) ShowObject(citizen, false);
		}
	}

	public override JsonObject Serialize()
	{
		JsonObject data = base.Serialize();
		switch (QuestKind)
		{
			case Kind.Collect:
			case Kind.Spend:
				// Only the modes with an internal counter write "p"; Deserialize reads it back
				// with a default of 0.
				data["p"] = progress;
				break;
		}

		return data;
	}

	public override void Deserialize(JsonObject _data)
	{
		progress = _data.Get("p", 0);
	}
}
