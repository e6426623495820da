/*
 * A quest objective that completes when one area is unlocked. The area is kept only as AreaIndex.
 * In Auto mode, SelectArea picks the cheapest locked area whose level is below the player's,
 * unless the quest was loaded; that index is saved under "i" and restored. In Manual mode the
 * inspector index is used. OnQuestBegin subscribes CheckUnlocked to the global unlock event and
 * OnEnd removes it. OnStart completes at once if the area is already unlocked.
 */
using Mimenia.SDK.Items;
using System;
using UnityEngine;

/// <summary>
/// Student should unlock some area.
/// </summary>
public class QuestLogicBuyArea : QuestLogic
{
	public enum SelectionKind
	{
		[Tooltip("Выбор зоны покупки вручную")]
		Manual,
		[Tooltip("Выбирает самую дешевую ещё не купленную зону")]
		Auto
	}
	public new const string Name = "Quests/BuyArea";
	public new const string Description = "Купить определённую территорию";

	public SelectionKind Kind;
	public int AreaIndex = -1;

	public Mimenia.SDK.Items.ItemFloat[] RewardPerCoin = new Mimenia.SDK.Items.ItemFloat[0];

	private Area Target
	{
		get { return AreaManager.instance[AreaIndex]; }
		set { AreaIndex = value != null ? value.Index : -1; }
	}

	public override Item[] GetBonusReward()
	{
		// The bonus is RewardPerCoin converted by the target's BasicPrice. It is null when no
		// rates are set or there is no target.
		return RewardPerCoin.Length == 0 || Target == null ? null : RewardPerCoin.Convert(Target.BasicPrice);
	}

	protected override void OnQuestBegin()
	{
		base.OnQuestBegin();
		SelectArea();
		Area.OnGlobalUnlocked += CheckUnlocked;
	}

	public override void InitObjectives(bool _forced = false)
	{
		// An existing target is kept unless forced, so a restored or already picked area is not
		// replaced.
		if (Target != null && !_forced)
			return;

		SelectArea();
	}

	private void SelectArea()
	{
		// Loaded quests skip selection so the deserialized index stands.
		if (Kind == SelectionKind.Auto && !IsLoaded)
		{
			Area _area = null;
			// Starting at int.MaxValue lets the first eligible area win. Ties keep the earlier
			// area because the comparison is strict. If none qualifies, Target becomes null (index
			// -1) and ShouldAbandon returns true.
			int _price = int.MaxValue;
			foreach (Area area in AreaManager.instance.Areas)
			{
				if (area.Unlocked || area.Level >= Mimenia.SDK.Player.Current.level)
					continue;
				if (area.BasicPrice < _price)
				{
					_price = area.BasicPrice;
					_area = area;
				}
			}
			Target = _area;
		}
	}

	public override bool ShouldAbandon()
	{
		return Target == null;
	}

	protected override void OnStart()
	{
		if (CheckComplete())
			Complete();
	}

	protected override void OnEnd()
	{
		Area.OnGlobalUnlocked -= CheckUnlocked;
	}

	private void CheckUnlocked(Area _area, bool _b)
	{
		if (_area.Index == AreaIndex && _b)
		{
			onProgressUpdate.Execute();
			Complete();
		}
	}

	private bool CheckComplete()
	{
		return AreaManager.GetUnlocked(AreaIndex);
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(
			this,
			Language.Get("QuestBuyArea") + ": " + (Target != null ? Target.name.CapitalLocalize() : "???"),
			Language.Get("QuestBuyArea_hint"),
			Icons.area.GetSprite(),
			CheckComplete()
			);
	}

	public override void Show()
	{
		if (Target != null)
		{
			ShowObject(Target.gameObject);
		}
	}

	public override JsonObject Serialize()
	{
		JsonObject _result = base.Serialize();
		// Only an Auto choice is written, because a Manual index comes from the setup itself.
		if (Kind == SelectionKind.Manual)
			return _result;
		_result["i"] = AreaIndex;
		return _result;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		if (Kind == SelectionKind.Auto)
			AreaIndex = _data.Get("i", -1);
	}
}
