/*
 * A tutorial step that puts the owning quest's reward into the quest menu and finishes after it is
 * claimed. Begin hands the reward over and listens for the claim event. When the reward holds
 * experience, it also listens for the slider animation's end. Unless CollectMode is Manual, it
 * tries to finish as soon as every objective is done, rechecking on each progress update. The
 * claim, animation and window-close handlers lead to CompleteTimout, which delays before Complete.
 * End unsubscribes all handlers and stops the coroutines.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using static Mimenia.SDK.Player;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class QuestActionPutReward : TutorialAction
{
	public const string Name = "Quests/PUT_REWARD";
	public const string Description = "Выкладывает награду за квест в меню где игрок вручную должен её забрать. После действия игрока квест продолжается с этого момента.";

	[Tooltip("Если FALSE, то окно квеста автоматически откроется при выполенни всех условий и заставит игрока забрать награду.")]
	public QuestActions.AutoCollectMode CollectMode;

	private QuestActions quest;
	private bool gotExp;

	protected override void Begin()
	{
		quest = Root as QuestActions;
		// Outside a quest there are no orders to reward, so the step completes at once.
		if (quest == null || quest.Orders == null)
		{
			Debug.LogWarning("Can be used in quests only!");
			Complete();
			return;
		}

		// gotExp makes CompleteTimout wait 5 seconds and makes CheckAnim react only to the
		// experience item's animation.
		gotExp = quest.GetReward().Find(t => t.id == ItemDatabase.instance.expId) != null;
		Current.Quests.PutReward(quest.Orders);
		CBQuestManager.OnQuestClaimed += Waiting;
		if (gotExp)
		{
			UIItemCountSlider.OnAnimationEnd += CheckAnim;
		}

		if (CollectMode == QuestActions.AutoCollectMode.Manual)
			return;
		
		if (TryComplete())
			return;

		CBQuestManager.OnQuestUpdateProgress += CheckProgress;
	}

	private void CheckProgress(QuestActions _questActions, QuestLogic _questLogic)
	{
		if (_questActions == quest)
			TryComplete();
	}

	private bool TryComplete()
	{
		foreach (var obj in quest.GetObjectives())
		{
			if (!obj.IsComplete)
				return false;
		}
		// If the reward does not fit the inventory, nothing happens until a later progress update
		// retries.
		if (!Current.Items.CanAddItems(quest.GetReward(), ProcessMethod.Deliver))
			return false;

		if (CollectMode == QuestActions.AutoCollectMode.AutoOpen)
		{
			GUIManager.Instance.GetWindow<QuestsInterface>().OnThisClosed += OnQuestClosed;
			QuestsInterface.Show(quest.Orders, true);
		}
		else
		{
			OnQuestClosed();
		}

		return true;
	}

	private void OnQuestClosed()
	{
		GUIManager.Instance.GetWindow<QuestsInterface>().OnThisClosed -= OnQuestClosed;

		// If the orders are incomplete and GetReward returns true, nothing is scheduled here; the
		// claim or animation handlers finish the step.
		if (!quest.Orders.IsComplete && Current.Quests.GetReward(quest.Orders))
			return;

		StartCoroutine(CompleteTimout());
	}

	protected override void End()
	{
		StopAllCoroutines();
		GUIManager.OnWindowClosed -= GuiManagerOnOnWindowClosed;
		UIItemCountSlider.OnAnimationEnd -= CheckAnim;
		CBQuestManager.OnQuestClaimed -= Waiting;
		CBQuestManager.OnQuestUpdateProgress -= CheckProgress;
	}

	void Waiting(QuestData _quest, System.Collections.Generic.List<Item> _Items)
	{
		if (quest.OwnerQuest == _quest)
			StartCoroutine(CompleteTimout());
	}

	System.Collections.IEnumerator CompleteTimout()
	{
		if (gotExp)
		{
			// This 5 second wait is a fallback in case CheckAnim never fires. CheckAnim stops it
			// and restarts the coroutine with gotExp false.
			yield return new WaitForSeconds(5f);
			gotExp = false;
			if (!IsComplete)
				Complete();
			yield break;
		}

		yield return new WaitForSeconds(0.1f);
		// After 0.1 s the step completes only if no window is open; otherwise the check reruns
		// after the next window closes.
		if (!GUIManager.Instance.AnyWindowsOpened(true, false))
		{
			Complete();
		}
		else
		{
			GUIManager.OnWindowClosed += GuiManagerOnOnWindowClosed;
		}
	}

	private void CheckAnim(Item _item)
	{
		if (gotExp && _item.id != ItemDatabase.instance.expId)
			return;

		// Animations are ignored while this quest's reward is still pending.
		if (Current.Quests.GetRewardsPending().Contains(quest.Orders))
			return;

		UIItemCountSlider.OnAnimationEnd -= CheckAnim;
		gotExp = false;
		StopAllCoroutines();
		StartCoroutine(CompleteTimout());
	}

	private void GuiManagerOnOnWindowClosed(WindowBase _windowBase)
	{
		GUIManager.OnWindowClosed -= GuiManagerOnOnWindowClosed;
		StartCoroutine(CompleteTimout());
	}

}
