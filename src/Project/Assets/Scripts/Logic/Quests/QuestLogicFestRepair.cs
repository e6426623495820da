/// <summary>
/// Completes when the festival is repaired: either at start, if the player's quest state already
/// says so, or when CBQuestManager raises OnFestivalRepaired, which is subscribed at quest begin
/// and removed in OnEnd; Show focuses the camera on the festival object.
/// </summary>
public class QuestLogicFestRepair : QuestLogic
{
	public const string Name = "Quests/FestivalRepair";

	protected override void OnQuestBegin()
	{
		base.OnQuestBegin();
		CBQuestManager.OnFestivalRepaired += OnRepair;
	}

	protected override void OnStart()
	{
		if(Mimenia.SDK.Player.Current.Quests.FestivalIsRepaired)
			Complete();
	}

	void OnRepair()
	{
		onProgressUpdate.Execute();
		Complete();
	}

	protected override void OnEnd()
	{
		CBQuestManager.OnFestivalRepaired -= OnRepair;
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this, Extensions.Localize("QuestFestRepair"), Mimenia.SDK.Player.Current.Quests.FestivalIsRepaired);
	}

	public override void Show()
	{
		ShowObject(Festival.Instance.gameObject);
	}
}
