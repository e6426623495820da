/*
 * Completes when a specific scene entity implementing EntityDatabase.IUnlockable reports that it
 * has been repaired. InitObjectives resolves that entity from Target and abandons the quest when
 * the entity is missing or lacks the interface. OnStart then completes immediately if the entity
 * is already repaired, or else subscribes to OnRepaired, which OnEnd removes. GetObjectivesCorrect
 * validates the configured Target.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using UnityEngine;
using Mimenia.SDK.Plugins;

public class QuestLogicRepairEntity : QuestLogic
{
	public const string Name = "Quests/RepairEntity";
	public const string Description = "Восстановить сущность, имеющую интерфейс EntityDatabase.IUnlockable";

	public EntityData Target;
	EntityDatabase.IUnlockable ExistingTarget;

	protected override string Autoname()
	{
		return base.Autoname() + (Target != null ? ": " + Target.name : string.Empty);
	}

	public override void InitObjectives(bool _forced = false)
	{
		base.InitObjectives(_forced);
		EntityBase ent = Player.Current.Entities.GetEntity(Target);
		ExistingTarget = ent as EntityDatabase.IUnlockable;
		if (ExistingTarget == null)
		{
			if (ent == null)
				Debug.LogWarning("Entity " + Target.name + " not found in scene!");
			else
				Debug.LogWarning("Entity " + Target.name + " does not implement interface EntityDatabase.IUnlockable");
			Abandon();
		}
	}

	/// <summary>
	/// Returns an error message for an invalid setup, or null when Target is set and its behaviour
	/// type implements the interface.
	/// </summary>
	public override string GetObjectivesCorrect()
	{
		if (Target == null)
		{
			return "Target is not specified";
		}
		if (!typeof(EntityDatabase.IUnlockable).IsAssignableFrom(Target.GetBehaviour()))
		{
			return "Target does not implement interface EntityDatabase.IUnlockable";
		}
		return null;
	}

	protected override void OnStart()
	{
		// Precondition: InitObjectives must have resolved ExistingTarget before OnStart runs.
		if (ExistingTarget.IsRepaired)
		{
			Complete();
			return;
		}
		ExistingTarget.OnRepaired += CheckRepaired;
	}

	protected override void OnEnd()
	{
		ExistingTarget.OnRepaired -= CheckRepaired;
	}

	void CheckRepaired()
	{
		Complete();
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this, Language.Get("QuestRepairEntity", Extensions.CapitalLocalize(Target.name)), null, Target.icon, ExistingTarget.IsRepaired);
	}

	public override void Show()
	{
		ShowObject(ExistingTarget as EntityBase, false);
	}
}
