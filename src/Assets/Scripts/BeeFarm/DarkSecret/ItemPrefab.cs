/*
 * Base item cell that shows an icon and an optional count text, plus the shared colours subclasses
 * use for enough or missing counts. The Item overload compares the player's held count with the
 * required count and writes held/required, green when there is enough. The other overloads set the
 * icon or the text directly. Most overloads skip countText when it is unassigned.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class ItemPrefab : GUIItem
{
	public static readonly Color GoodColor = new Color(0.5882353f, 0.85882354f, 0f);

	public static readonly Color BadColor = new Color(0.95686275f, 0f, 0f);

	public static readonly Color DarkOutlineColor = new Color(0.28627452f, 0.12156863f, 0.039215688f);

	public static readonly Color LightOutlineColor = new Color(0.43529412f, 0.28235295f, 0.1882353f);

	[SerializeField]
	protected Text countText;

	[SerializeField]
	protected Image image;

	public virtual void Init(Item component)
	{
		if (component == null)
		{
			// A null item falls back to the basic currency icon with a question mark.
			Init(ItemDatabase.instance.basicCurrencyId, "?");
			return;
		}
		image.sprite = component.Icon;
		if (!(countText == null))
		{
			int num = (int)component.Count;
			int num2 = Player.Current.Items.ItemCount(component.id);
			if (num2 >= num)
			{
				countText.color = GoodColor;
			}
			else
			{
				countText.color = BadColor;
			}
			// Example: holding 4 of 6 shows 4/6 in red.
			countText.text = num2 + "/" + num;
		}
	}

	public virtual void Init(int id, string count)
	{
		ItemData itemData = ItemDatabase.instance[id];
		image.sprite = ((itemData != null) ? itemData.icon : null);
		if (!(countText == null))
		{
			countText.text = count;
		}
	}

	public virtual void Init(Sprite _sprite, string _text = null)
	{
		image.sprite = _sprite;
		if (!(countText == null) && !string.IsNullOrEmpty(_text))
		{
			countText.text = _text;
		}
	}

	public void Init(Sprite _sprite, Color _color, string _text = null)
	{
		Init(_sprite, _text);
		countText.color = _color;
	}

	public virtual void Init(int id)
	{
		image.sprite = ItemDatabase.instance[id].icon;
	}

	public void SetImage(Sprite _sprite)
	{
		image.sprite = _sprite;
	}
}
