/*
 * Compares the number of active quests matching TaskID, or all of them when TaskID is negative,
 * with value by checkType. Begin completes on the first QuestManagerBasic of the current player
 * that passes; otherwise it re-checks each manager raising OnGlobalUpdate, ignoring other players.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionTasksActive : TutorialCondition
{
	public const string Name = "Conditions/TasksActive";
	[SerializeField] private int value = 0;
	[SerializeField, Id(typeof(TaskDatabase))] private int TaskID = -1;
	[SerializeField] private Kind checkType = Kind.Equal;

	protected override void Begin()
	{
		var list = Player.Current.GetComponents<QuestManagerBasic>();
		foreach(QuestManagerBasic taskManager in list)
		{
			if (CheckComplete(taskManager))
			{
				Complete();
				return;
			}
		}
		QuestManagerBasic.OnGlobalUpdate += TasksChanged;
	}

	protected override void End()
	{
		QuestManagerBasic.OnGlobalUpdate -= TasksChanged;
	}

	private void TasksChanged(QuestManagerBasic _questManagerBasic)
	{
		if (_questManagerBasic.Player.IsCurrent() && CheckComplete(_questManagerBasic))
		{
			Complete();
		}
	}

	private bool CheckComplete(QuestManagerBasic _questManagerBasic)
	{
		// Counts per manager, not summed: with value 2 and MoreEqual, two managers holding one
		// match each both fail.
		int val = _questManagerBasic.ActiveQuests.FindAll(SelectCondition).Count;
		switch (checkType)
		{
			case Kind.Equal:
				return val == value;
			case Kind.Less:
				return val < value;
			case Kind.LessEqual:
				return val <= value;
			case Kind.More:
				return val > value;
			case Kind.MoreEqual:
				return val >= value;
		}
		return false;
	}

	private bool SelectCondition(QuestInfo _questInfo)
	{
		return TaskID < 0 || _questInfo.OwnerID == TaskID;
	}

	private enum Kind : int
	{
		Less = 0,
		More,
		Equal,
		LessEqual,
		MoreEqual
	}
}
