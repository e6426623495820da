/*
 * Base for quest steps built on tutorial conditions. While enabled, each instance listens to the
 * global tutorial start and stop events and reacts only to those of its own Root. On start it
 * hooks the owner's stop event and initialises its objectives. Progress is saved as JSON with a
 * skip flag. The generic subclass adds an Objective under "o", which is generated fresh unless it
 * was loaded or regeneration is forced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;

public abstract class QuestLogic : TutorialCondition
{
	public static event Action<QuestLogic> OnGlobalProgressUpdate;

	protected Action onProgressUpdate;

	private bool abandoned;

	public bool IsSkipped { get; private set; }
	protected bool IsLoaded { get; private set; }

	public QuestActions OwnerActions
	{
		get { return Root as QuestActions; }
	}

	protected QuestLogic()
	{
		// Built once per instance, so calling onProgressUpdate raises the global event with this
		// quest.
		onProgressUpdate = () => OnGlobalProgressUpdate.Execute(this);
	}

	protected virtual void OnEnable()
	{
		TutorialBase.OnGlobalStartEvent += QuestBegin;
		TutorialBase.OnGlobalStopEvent += QuestEnd;
	}

	protected virtual void OnDisable()
	{
		TutorialBase.OnGlobalStartEvent -= QuestBegin;
		TutorialBase.OnGlobalStopEvent -= QuestEnd;
	}

	private void QuestBegin(TutorialBase _tutorial)
	{
		// Starts of other tutorials are ignored; the cast lets the tutorial be compared with Root.
		if ((ITutorialStageController)_tutorial != Root) return;
		// Each quest start adds this subscription, and OwnerEnd removes it when the owner stops.
		Owner.OnStopEvent += OwnerEnd;
		OnQuestBegin();
	}

	private void QuestEnd(TutorialBase _tutorial)
	{
		if ((ITutorialStageController)_tutorial == Root) OnQuestEnd();
	}

	private void OwnerEnd(ITutorialStageController _owner)
	{
		_owner.OnStopEvent -= OwnerEnd;
		OnOwnerEnd();
	}

	protected virtual void OnQuestBegin()
	{
		InitObjectives();
	}

	protected virtual void OnQuestEnd()
	{
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnEnd()
	{
	}

	protected virtual void OnOwnerEnd()
	{
	}

	protected override void Begin()
	{
		// A skipped quest, for example one loaded with "s" true, completes at once instead of
		// starting.
		if (IsSkipped)
			Complete();
		else
			OnStart();
	}

	protected override void End()
	{
		OnEnd();
	}

	public virtual void InitObjectives(bool _forced = false)
	{
		abandoned = false;
	}

	protected void Abandon()
	{
		abandoned = true;
	}

	public virtual bool ShouldAbandon()
	{
		return abandoned;
	}

	public virtual string GetObjectivesCorrect()
	{
		return null;
	}

	public virtual Item[] GetBonusReward()
	{
		return null;
	}

	public abstract QuestActions.Objective GetObjectivesInfo();

	public abstract void Show();

	public void Skip()
	{
		IsSkipped = true;
		onProgressUpdate.Execute();
		Complete();
	}

	public void CopyObjectiveTo(QuestLogic _target)
	{
		// Copies by a serialize and deserialize round trip, so the target also gets the skip flag
		// and is marked loaded.
		_target.Deserialize(Serialize());
	}

	protected void ShowObject(Transform _target, bool _zoomIn = true)
	{
		if (_target != null)
			GameCamera.instance.ShowObject(_target, Root, _zoomIn);
	}

	protected void ShowObject(GameObject _target, bool _zoomIn = true)
	{
		if (_target != null)
			ShowObject(_target.transform, _zoomIn);
	}

	protected void ShowObject(List<GameObject> _targets, bool _zoomIn = true)
	{
		ShowObject(GameCamera.instance.FindNearest(_targets), _zoomIn);
	}

	protected void ShowObject(EntityBase _target, bool _zoomIn = true)
	{
		if (_target != null)
			ShowObject(_target.ViewObjectTransform, _zoomIn);
	}

	protected void ShowObject(List<EntityBase> _targets, bool _zoomIn = true)
	{
		ShowObject(GameCamera.instance.FindNearest(_targets), _zoomIn);
	}

	protected void ShowObject(EntityData _type, bool _zoomIn)
	{
		List<EntityBase> entities = Player.Current.Entities.GetEntities(_type);
		// When the player has no entity of that type, the shop opens on it instead.
		if (entities.Count > 0)
			ShowObject(entities, _zoomIn);
		else
			ShopWindow.Show(_type);
	}

	protected string GetItemHint(ItemData _item)
	{
		return _item != null ? Language.Get(_item.name + "_info") : null;
	}

	public virtual JsonObject Serialize()
	{
		JsonObject data = new JsonObject();
		// Only a true flag is written, and Deserialize reads a missing "s" as false.
		if (IsSkipped)
			data["s"] = true;
		return data;
	}

	public virtual void Deserialize(JsonObject _data)
	{
		// IsLoaded makes InitObjectives keep the loaded objective instead of generating a new one.
		IsLoaded = true;
		IsSkipped = _data.Get("s", false);
	}
}

public abstract class QuestLogic<TObjective> : QuestLogic where TObjective : Objective, new()
{
	public TObjective Obj;

	public override void InitObjectives(bool _forced = false)
	{
		base.InitObjectives(_forced);
		if (Obj == null)
			Obj = new TObjective();
		// After Deserialize, InitObjectives() keeps the saved objective, while
		// InitObjectives(true) regenerates it.
		if (_forced || !IsLoaded)
			OnGenerate();
	}

	protected virtual void OnGenerate()
	{
		Obj.OnGenerate();
	}

	public override JsonObject Serialize()
	{
		JsonObject data = base.Serialize();
		if (Obj != null)
			data["o"] = Obj.Serialize();
		return data;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		if (Obj == null)
			Obj = new TObjective();
		// A missing "o" leaves a fresh default objective in place.
		JsonObject objective = _data.Get<JsonObject>("o");
		if (objective != null)
			Obj.Deserialize(objective);
	}
}
