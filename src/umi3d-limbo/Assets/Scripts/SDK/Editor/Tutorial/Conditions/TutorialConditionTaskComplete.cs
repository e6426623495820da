using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionTaskComplete : TutorialCondition
{
	public const string Name = "Conditions/TaskComplete";

	/// <summary>Id целевого таска. Если меньше 0, то ждёт ЛЮБОЙ таск.</summary>
	[Id(typeof(TaskDatabase))]
	public int TaskID = -1;

	protected override void Begin()
	{
		QuestManagerBasic.OnGlobalQuestComplete += OnQuestComplete;
	}

	protected override void End()
	{
		QuestManagerBasic.OnGlobalQuestComplete -= OnQuestComplete;
	}

	private void OnQuestComplete(QuestManagerBasic _taskManagerBasic, QuestInfo _questInfo)
	{
		//Если ждём любой таск, либо совпадают id тасков - сработает условие
		if (TaskID < 0 || _questInfo.OwnerID == TaskID)
		{
			Complete();
		}
	}
}
