/*
 * Renders one car delivery-quest slot and runs its cooldown. Refresh picks one of three views: a
 * deleted quest hides its content and starts the countdown coroutine, a null quest disables the
 * item and its buttons, and a live quest shows its rewards and readiness. Delete records the quest
 * and the current clock time in the delivery entity's deleted map. Once that time plus
 * NewCarQuestTime has passed, EnableQuest puts a newly generated quest into the same CarQuests
 * slot and selects this item through UICarQuests.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CarQuestItem : GUIItem
{
	[SerializeField]
	private GameObject Item;

	[SerializeField]
	private Text CoinsText;

	[SerializeField]
	private Text ExpText;

	public Text QuestName;

	[SerializeField]
	private ImageToggle indicator;

	[SerializeField]
	private Text CoolDown;

	[SerializeField]
	private RectTransform bg;

	[SerializeField]
	private Animator animator;

	[HideInInspector]
	public CarQuestInfo QuestInfo;

	/// <summary>
	/// One-based slot index. EnableQuest writes to CarQuests[_number - 1], so an earlier Refresh
	/// call must have passed a number to set it.
	/// </summary>
	private int _number;

	private EntityDelivery entityDelivery => UICarQuests.Instance.Delivery;

	public void OnClick()
	{
		UICarQuests.Instance.Select(this);
	}

	public void OnSelect(bool selected)
	{
		animator.Play(selected ? "itemActive" : "default");
	}

	public void Refresh(CarQuestInfo questInfo, int number = -1)
	{
		QuestInfo = questInfo;
		if (questInfo != null && questInfo.Name != null)
		{
			QuestName.text = Language.Get(questInfo.Name);
		}
		if (number != -1)
		{
			_number = number;
			if (QuestInfo != null)
			{
				QuestInfo.Number = _number;
			}
		}
		if (IsDeleted())
		{
			Item.SetActive(value: false);
			StartCoroutine(UpdateTime());
		}
		else if (questInfo == null)
		{
			DisableItem();
		}
		else
		{
			Item.SetActive(value: true);
			GetComponent<Button>().enabled = true;
			EnhancedButton componentInChildren = GetComponentInChildren<EnhancedButton>();
			if (!componentInChildren.enabled)
			{
				componentInChildren.enabled = true;
			}
			CoinsText.text = questInfo.GetCoinReward().ToString();
			ExpText.text = questInfo.GetExpReward().ToString();
			indicator.Active = QuestInfo.IsReady();
		}
	}

	private void DisableItem()
	{
		Item.SetActive(value: false);
		GetComponent<Button>().enabled = false;
		GetComponent<EnhancedButton>().enabled = false;
	}

	private IEnumerator UpdateTime()
	{
		// Example: a quest deleted at 1000 with NewCarQuestTime 600 has timeLeft 300 when the
		// clock reads 1300. The label and the shared delivery timer update once a second until
		// 1600.
		while (entityDelivery.DeletedCarQuestsManager[QuestInfo] + entityDelivery.NewCarQuestTime > Clocks.time)
		{
			long timeLeft = entityDelivery.NewCarQuestTime - Clocks.time + entityDelivery.DeletedCarQuestsManager[QuestInfo];
			CoolDown.text = Clocks.SecToTime(timeLeft);
			UICarQuests.Instance.deliveryTimer.UpdateTimer(QuestInfo, timeLeft);
			yield return new WaitForSeconds(1f);
		}
		EnableQuest();
	}

	private void EnableQuest()
	{
		// The old quest is kept here so it can still be removed from the deleted map after
		// QuestInfo is replaced.
		CarQuestInfo questInfo = QuestInfo;
		QuestInfo = UICarQuests.Instance.Delivery.GenerateCarQuestInfo(true);
		entityDelivery.DeletedCarQuestsManager.Remove(questInfo);
		entityDelivery.CarQuests[_number - 1] = QuestInfo;
		entityDelivery.CheckQuestReady();
		Refresh(QuestInfo);
		Item.SetActive(value: true);
		UICarQuests.Instance.Select(this);
	}

	public void Delete()
	{
		entityDelivery.EnabledNames.Add(QuestInfo.Name);
		entityDelivery.DeletedCarQuestsManager.Add(QuestInfo, Clocks.time);
		Refresh(QuestInfo);
	}

	public bool IsDeleted()
	{
		if (QuestInfo != null)
		{
			return entityDelivery.DeletedCarQuestsManager.ContainsKey(QuestInfo);
		}
		return false;
	}
}
