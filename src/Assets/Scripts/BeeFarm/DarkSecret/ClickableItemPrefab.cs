/*
 * Item icon that pulses when pressed and can open the item hint window. Awake sets the scale tween
 * to run from 1 to 1.2 over 0.15 seconds and adds a finish callback that plays it in reverse, so a
 * single PlayForward scales the icon up and back. Each Init overload here records the item id that
 * ShowHint later looks up in ItemDatabase.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickableItemPrefab : ItemPrefab, IPointerDownHandler, IPointerUpHandler, IEventSystemHandler
{
	[SerializeField]
	protected TweenScale iconScaleTweener;

	protected int myId;

	[SerializeField]
	protected bool showHint;

	public int ItemId => myId;

	protected virtual void Awake()
	{
		iconScaleTweener.method = UITweener.Method.EaseInOut;
		iconScaleTweener.from = Vector3.one;
		iconScaleTweener.to = Vector3.one * 1.2f;
		iconScaleTweener.duration = 0.15f;
		// With oneShot false the callback stays registered after it fires, so every press reverses
		// the tween again.
		iconScaleTweener.SetOnFinished(new EventDelegate(OnTweenerFinished)
		{
			oneShot = false
		});
	}

	private void OnTweenerFinished()
	{
		if (iconScaleTweener.direction == AnimationOrTween.Direction.Forward)
		{
			iconScaleTweener.PlayReverse();
		}
	}

	protected void MaximazeIcon()
	{
		iconScaleTweener.ResetToBeginning();
		iconScaleTweener.PlayForward();
	}

	protected void MinIcon()
	{
		image.transform.localScale = Vector3.one;
	}

	public virtual void Init(int id, int count, int need)
	{
		myId = id;
		showHint = true;
		image.sprite = ItemDatabase.instance[id].icon;
		countText.text = string.Format("{0}/{1}", count, need);
		// Green when the held count meets the need, e.g. 3/3; red for 2/3.
		if (count >= need)
		{
			countText.color = ItemPrefab.GoodColor;
		}
		else
		{
			countText.color = ItemPrefab.BadColor;
		}
	}

	public void Init(ItemData itemData, Color _color, string _text = null)
	{
		myId = itemData.id;
		Init(itemData.icon, _text);
		countText.color = _color;
	}

	public override void Init(int id, string count)
	{
		myId = id;
		base.Init(id, count);
	}

	public virtual void OnPointerDown(PointerEventData eventData)
	{
		ShowHint();
		MaximazeIcon();
	}

	public virtual void OnPointerUp(PointerEventData eventData)
	{
	}

	protected virtual void ShowHint()
	{
		if (showHint)
		{
			GUIManager.Instance.GetWindow<UIItemHInt>().Init(new Item(ItemDatabase.instance[myId], 0));
		}
	}
}
