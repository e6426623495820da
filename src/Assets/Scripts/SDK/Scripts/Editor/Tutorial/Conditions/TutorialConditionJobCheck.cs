/*
 * Watches the job-queue data of the owner's targets and completes when enough of them match the
 * GotJob and GotDrop filters. Begin collects the data, subscribes to production events only when
 * GotJob is not Any and to drop updates only when GotDrop is not Any, then checks once at once.
 * Each event leads to the parameterless CheckConditions, which counts matching queues and
 * completes on one match or on all, as OneIsEnough says. End unsubscribes and clears the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialConditionJobCheck : TutorialCondition
{
	public const string Name = "Conditions/JobCheck";
	public CheckType GotJob = CheckType.Yes;
	public CheckType GotDrop = CheckType.Any;
	///<summary>Выполнять, если хотя бы 1. false - все должны удовлетворять условиям.</summary>
	public bool OneIsEnough = true;
	private List<ComponentJobQueueData> targetedJobs;

	protected override void Begin()
	{
		// Targets without ComponentJobQueueData are skipped, so the list can be shorter than
		// Owner.Targets.
		targetedJobs = new List<ComponentJobQueueData>(Owner.Targets.Count);
		foreach (EntityBase TargetedEntity in Owner.Targets)
		{
			ComponentJobQueueData c = TargetedEntity.GetData<ComponentJobQueueData>();
			if (c != null)
			{
				targetedJobs.Add(c);
			}
		}

		//Подписываемся к событиям.
		foreach (ComponentJobQueueData targetedJob in targetedJobs)
		{
			if (GotJob != CheckType.Any)
			{
				targetedJob.OnProduceBegin += CheckConditions;
				targetedJob.OnProduceFinish += CheckConditions;
			}
			if (GotDrop != CheckType.Any)
			{
				targetedJob.OnDropUpdate += CheckConditions;
			}
		}

		//Если по какой-то причине они все довыполнятись, то...
		CheckConditions();
	}

	private void CheckConditions()
	{
		// With OneIsEnough false and no target carrying queue data, got and the list count are
		// both 0, so the condition completes at once.
		int got = 0;
		foreach (ComponentJobQueueData targetedJob in targetedJobs)
		{
			// A queue counts only if it passes both filters, and Any skips a filter: with GotJob
			// Yes and GotDrop Any, a queue that has a job counts whatever its drop state.
			if (GotJob != CheckType.Any && targetedJob.GotJob() != ToBool(GotJob))
			{
				continue;
			}
			if (GotDrop != CheckType.Any && targetedJob.GotDrop() != ToBool(GotDrop))
			{
				continue;
			}
			got++;
		}

		//Выполняем, если хватает одного подходящего, либо если подходят все.
		if (OneIsEnough)
		{
			if (got > 0) Complete();
		}
		else if(got == targetedJobs.Count) Complete();
	}

	private bool ToBool(CheckType _check)
	{
		return _check == CheckType.Yes;
	}

	protected override void End()
	{
		if (targetedJobs != null)
		{
			foreach (ComponentJobQueueData targetedJob in targetedJobs)
			{
				targetedJob.OnProduceBegin -= CheckConditions;
				targetedJob.OnProduceFinish -= CheckConditions;
				targetedJob.OnDropUpdate -= CheckConditions;
			}
			// Clearing the list lets a repeated End skip the loop.
			targetedJobs = null;
		}
	}

	/// <summary>
	/// These overloads match the event signatures and only forward to the parameterless check.
	/// </summary>
	private void CheckConditions(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		CheckConditions();
	}

	private void CheckConditions(ComponentJobQueueData _componentJobQueueData)
	{
		CheckConditions();
	}

	public enum CheckType : byte
	{
		No,
		Yes,
		Any
	}
}
