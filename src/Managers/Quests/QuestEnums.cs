/*
 * Quest enums: the giver, task and reward kinds and the reward visibility are stored as bytes,
 * while state and complexity are plain ints.
 */
namespace Mimenia.SDK.Quests
{
	public enum QuestType : byte
	{
		Citizen, Helicopter, Boat, Railway
	}

	public enum QuestTaskType : byte
	{
		Items_Get, Items_Sell, Items_Use, Entity_Get
	}

	public enum QuestRewardType : byte
	{
		Items
	}

	public enum QuestRewardVisibility : byte
	{
		Normal, Hidden
	}

	public enum QuestState
	{
		Active, Complete
	}

	public enum QuestComplexity
	{
		Generated, Premade
	}
}
