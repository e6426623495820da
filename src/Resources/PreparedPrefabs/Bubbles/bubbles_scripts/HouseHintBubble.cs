using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Entities;
using System.Collections.Generic;

/// <summary>
/// Showing hint over mobs, which displays their profits with bonus, so the player could pay attention on nice bonuses
/// </summary>
public class HouseHintBubble : Bubble
{
	[SerializeField]
	private Image icon;

	[SerializeField]
	private Text textProfit;

	[SerializeField]
	private Text textBonus;
	private EntityView entityView;

	public void Set(EntityView entityView)
	{
		// Removing the handlers first keeps repeated Set calls on a reused bubble from subscribing
		// twice.
		GameCamera.instance.onDragEnd -= OnDragEnd;
		GameCamera.instance.onDragCellProgress -= instance_onDragCellProgress;

		this.entityView = entityView;
		ComponentJobQueueData jobData = entityView.Entity.GetData<ComponentJobQueueData>(); //null when it is a villain mob
		if (jobData == null)
			return;

		EntityProducer producer = jobData.Entity as EntityProducer;
		// A producer without any recipe gets no hint and no drag handlers.
		if (producer == null || jobData.Settings.RecipeList.Count < 1) //to fix bubble out of group
		{
			gameObject.SetActive(false);
			return;
		}
		else
		{
			// Handlers are attached only once the entity is known to be a producer with at least
			// one recipe.
			GameCamera.instance.onDragEnd += OnDragEnd;
			GameCamera.instance.onDragCellProgress += instance_onDragCellProgress;
		}

		ItemCraftData recipeData = jobData.Settings.RecipeList[0]; //there is the single item
		Dictionary<ItemData, float> dropCountKoefs = producer.GetBonusKoef();

		SetHouseInfo(new EntityDrop(recipeData), dropCountKoefs);
	}

	/// <summary>
	/// Re-reads the entity on every drag step, since its job data may have changed. Returns false
	/// once the hint has been hidden and true while it is still shown.
	/// </summary>
	private bool instance_onDragCellProgress()
	{
		if (entityView == null)
		{
			Hide();
			return false;
		}

		ComponentJobQueueData jobData = entityView.Entity.GetData<ComponentJobQueueData>(); //null when it is a villain mob
		if (jobData == null)
		{
			Hide();
			return false;
		}

		EntityProducer producer = jobData.Entity as EntityProducer;
		if (producer == null || jobData.Settings.RecipeList.Count < 1) //to fix bubble out of group
		{
			Hide();
			return false;
		}

		ItemCraftData recipeData = jobData.Settings.RecipeList[0]; //there is the single item
		Dictionary<ItemData, float> dropCountKoefs = producer.GetBonusKoef();

		SetHouseInfo(new EntityDrop(recipeData), dropCountKoefs);
		return true;
	}

	/// <summary>
	/// Set in-game bubble sprite, profit count and bonus data
	/// </summary>
	public void SetHouseInfo(EntityDrop item, Dictionary<ItemData, float> dropCountKoefs)
	{
		var count = item.Count;
		icon.sprite = item.AsItem.icon;

		if (dropCountKoefs != null)
		{
			// An item missing from the bonus map counts as 1, meaning no bonus. For example, count
			// 10 with bonus 1.3 shows 13 and "+30%".
			var bonus = dropCountKoefs.GetOrDefault(item.AsItem, 1f);
			count = Mathf.RoundToInt(count * bonus);

			textProfit.text = count.ToString();
			textBonus.text = BonusText(bonus - 1f);
			icon.sprite = item.AsItem.icon;
		}
		else
		{
			textProfit.text = count.ToString();
			textBonus.text = BonusText(0);
		}
	}

	private void Hide()
	{
		// The camera may already be gone, so unsubscribing is guarded before the bubble is
		// deactivated.
		if (GameCamera.instance != null)
		{
			GameCamera.instance.onDragEnd -= OnDragEnd;
			GameCamera.instance.onDragCellProgress -= instance_onDragCellProgress;
		}

		gameObject.SetActive(false);
	}

	private void OnDragEnd()
	{
		GameCamera.instance.onDragEnd -= OnDragEnd;
		GameCamera.instance.onDragCellProgress -= instance_onDragCellProgress;

		if (transform == null)
			return;

		// The bubble sits under its group, which sits under the bubble node. Bubbles.Hide accepts
		// that node as root because GetBubbleNode returns a transform named "bubble node"
		// unchanged. The parent's name then picks the group to hide.
		var root = transform.parent != null ? transform.parent.parent : null;
		if (root != null)
			Bubbles.Hide(root, transform.parent.name);
	}

	/// <summary>
	/// Get profit bonus text
	/// </summary>
	public string BonusText(float bonus)
	{
		// Expects the fraction above 1, so 0.25 gives "+25%".
		return "+" + Mathf.RoundToInt(bonus * 100) + "%";
	}
}
