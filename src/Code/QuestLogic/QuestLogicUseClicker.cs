/*
 * Counts clicks on clicker groups whose index is listed in ClickerTypes and completes at Count,
 * saving progress under "p". OnQuestBegin hooks ClickerManager.OnClicked and, when showArrow is
 * set, schedules an arrow toward the nearest clicker five seconds later. Each counted click hides
 * the arrow and schedules it again. Show highlights existing clickers or, if there are none,
 * starts the manager's appear timer for the first listed type.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class QuestLogicUseClicker : QuestLogic
{
	public const string Name = "Quests/UseClicker";
	public const string Description = "Использовать кликеры указанных типов нужное число раз";

	public List<int> ClickerTypes = new List<int>();
	public Sprite Icon;
	public int Count = 10;
	public StringLocale ClickerName = "Clickers";
	public StringLocale ClickerHint = string.Empty;
	public bool showArrow = false;
	
	int progress;

	public override string GetObjectivesCorrect()
	{
		return ClickerTypes.Count == 0 ? "No clicker types specified!" : null;
	}

	protected override void OnQuestBegin()
	{
		base.OnQuestBegin();

		ClickerManager.OnClicked += OnClick;

		if (showArrow)
			StartCoroutine(ShowArrow());
	}

	IEnumerator ShowArrow()
	{
		yield return new WaitForSeconds(5);

		List<GameObject> clickers = ClickerManager.Instance.GetGroupEntities(ClickerTypes, true);
		if (clickers.Count > 0)
		{
			// The arrow is attached to Root and points at the nearest clicker found, raised one
			// unit on the y axis.
			FloatingGUI.ArrowShow(Root, GameCamera.instance.FindNearest(clickers).transform, new Vector3(0, 1, 0), 0);
		}
	}

	protected override void OnStart()
	{
		if (progress >= Count)
		{
			Complete();
		}
	}

	protected override void OnEnd()
	{
		ClickerManager.OnClicked -= OnClick;
	}

	bool OnClick(ClickerManager.ClickerGroup _clickerGroup, object _element, GameObject _gameObject)
	{
		// Clicks on other groups are ignored, but the handler still returns true, exactly as it
		// does for counted clicks.
		if(ClickerTypes.IndexOf(_clickerGroup.index) < 0) return true;

		if (++progress >= Count)
		{
			Complete();
			StopCoroutine(ShowArrow());
		}

		FloatingGUI.Hide(Root);
		StartCoroutine(ShowArrow());

		onProgressUpdate.Execute();
		return true;
	}

	public override JsonObject Serialize()
	{
		JsonObject data = base.Serialize();
		data["p"] = progress;
		return data;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		progress = _data.Get("p", 0);
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		// Uses the configured hint when its tag is set. Otherwise it takes the hint from the first
		// item dropped by the first clicker type, and leaves it null when that type drops nothing.
		string hint = string.IsNullOrEmpty(ClickerHint.Tag) ? null : ClickerHint;
		if (hint == null)
		{
			Item[] drop = ToolsDropper.GetAllDropItems(ClickerTypes.Get(0));
			if (drop != null && drop.Length > 0)
			{
				hint = GetItemHint(drop[0].Data);
			}
		}
		return new QuestActions.Objective(this, Language.Get("QuestUseClicker") + ": " + ClickerName.Tag.CapitalLocalize() + " x " + Count, hint, Icon,
			progress, Count);
	}

	public override void Show()
	{
		if (ClickerManager.Instance == null) return;

		List<GameObject> clickers = ClickerManager.Instance.GetGroupEntities(ClickerTypes, true);
		// Queries with the flag set first, and repeats without it only when that returns nothing.
		if (clickers.Count == 0)
		{
			clickers = ClickerManager.Instance.GetGroupEntities(ClickerTypes, false);
		}

		if (clickers.Count > 0)
		{
			ShowObject(clickers);
		}
		else
		{
			// Reached only when no clicker entities exist at all; this path uses only the first
			// listed type.
			ClickerManager.PrefabGroup prefab = ClickerManager.Instance.temps.Find(x => x.Index == ClickerTypes[0]);
			ClickerManager.Instance.StartCoroutine(ClickerManager.Instance.ShowAppearTimer(prefab));
		}
	}
}
