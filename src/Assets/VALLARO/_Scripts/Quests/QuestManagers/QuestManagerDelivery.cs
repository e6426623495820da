using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

public class QuestManagerDelivery : QuestManagerBasic
{
	public const string NameShort = "del_q";
	public const string NameFull = "DeliveryQuests";

	public override string GetNameShort()
	{
		return NameShort;
	}

	public override string GetNameFull()
	{
		return NameFull;
	}

	public override QuestType GetQuestType()
	{
		return QuestType.Helicopter;
	}

	/// <summary>
	/// Ignores the quest argument: every delivery quest targets the one EntityDelivery found on the
	/// player.
	/// </summary>
	public override EntityBase GetTarget(QuestInfo _quest = null)
	{
		return Player.Entities.GetEntity<EntityDelivery>();
	}
}
