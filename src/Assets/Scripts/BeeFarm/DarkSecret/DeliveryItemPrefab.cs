/*
 * Shows a required delivery item with a check mark when the player holds at least the required
 * count. Pressing its image button opens the item hint window.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class DeliveryItemPrefab : ItemPrefab
{
	public GameObject Mark;

	[SerializeField]
	protected Button ImageButton;

	private Item Item;

	private void Awake()
	{
		// Without a button, only a warning naming the GameObject is logged and no hint ever opens.
		if (ImageButton == null)
		{
			Debug.LogWarning("нет кнопки " + base.gameObject.name);
		}
		else
		{
			ImageButton.onClick.AddListener(delegate
			{
				GUIManager.Instance.GetWindow<UIItemHInt>().Init(Item);
			});
		}
	}

	public override void Init(Item component)
	{
		Item = component;
		int num = (int)component.Count;
		int num2 = Player.Current.Items.ItemCount(component.id);
		Mark.SetActive(num2 >= num);
		base.Init(component);
	}
}
