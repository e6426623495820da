/// <summary>
/// Completes once the festival has been started, keeping a WasStarted flag that the
/// CBQuestManager.OnFestivalStart handler sets and that is saved under "p", so OnStart can complete
/// a quest whose start was recorded before a reload; the handler is subscribed in OnQuestBegin and
/// removed in OnEnd, and Show focuses the festival object.
/// </summary>
public class QuestLogicFestStart : QuestLogic
{
	public const string Name = "Quests/FestivalStart";

	bool WasStarted;

	protected override void OnQuestBegin()
	{
		CBQuestManager.OnFestivalStart += OnFestStart;
	}

	protected override void OnStart()
	{
		if(WasStarted)
			Complete();
	}

	void OnFestStart()
	{
		WasStarted = true;
		onProgressUpdate.Execute();
		Complete();
	}

	protected override void OnEnd()
	{
		CBQuestManager.OnFestivalStart -= OnFestStart;
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this, Extensions.Localize("QuestFestStart"), WasStarted);
	}

	public override void Show()
	{
		ShowObject(Festival.Instance.gameObject);
	}

	public override JsonObject Serialize()
	{
		JsonObject obj = base.Serialize();
		obj["p"] = WasStarted;
		return obj;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		_data.Get("p", ref WasStarted);
	}
}
