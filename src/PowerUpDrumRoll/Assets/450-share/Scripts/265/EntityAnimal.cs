/*
 * An entity kept in a yard: while its view is shown, its YardUnit walks along the yard's path.
 * StartWalking runs both when Yard is set and when the view enables, and does nothing until the
 * unit and the yard both exist. A tap goes through OnSelect: it is ignored while a job runs, it
 * collects every drop when drops exist, and otherwise it pays the first recipe's components, with
 * Feed queuing that recipe once the payment succeeds.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using UnityEngine;

[EntityFriendKeepBehaviour]
[RequireComponent(typeof(ComponentMapObject), typeof(ComponentJobQueue))]
public class EntityAnimal : EntityBase
{
	[System.NonSerialized]
	public YardUnit unit;

	private EntityYard yard;

	public EntityYard Yard
	{
		get { return yard; }
		set
		{
			yard = value;
			StartWalking();
		}
	}

	protected override void Init()
	{
		base.Init();

		var map = GetData<ComponentMapObjectData>();
		map.IsDraggable = false;
		map.IsDynamic = true;
		map.OnSelectFirst += OnSelect;
	}

	// a tap collects the produce, or feeds a hungry animal with its recipe's components
	private bool OnSelect(bool _isSelf)
	{
		var jobs = GetData<ComponentJobQueueData>();
		if (!_isSelf || jobs.GotJob())
			return false;
		if (jobs.GotDrop())
			return jobs.ClaimDropAll();

		Payment.Pay(jobs.Settings.RecipeList[0].Components, StatisticTag.RECIPE, Feed, null, ViewGameObject);
		return true;
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();

		unit = ViewObject.GetComponentInChildren<YardUnit>(true);
		StartWalking();
	}

	protected override void OnViewDisable()
	{
		base.OnViewDisable();

		unit = null;
	}

	private void StartWalking()
	{
		if (unit == null || yard == null)
			return;

		var path = yard.GetPath();
		// A missing or empty path is passed to MoveAround as null.
		unit.MoveAround(path != null && !path.IsEmtpy() ? path : null);
	}

	public void Feed()
	{
		var jobs = GetData<ComponentJobQueueData>();
		var recipes = jobs.Settings.RecipeList;
		if (recipes.Count > 0)
			jobs.AddJob(recipes[0]);
	}
}
