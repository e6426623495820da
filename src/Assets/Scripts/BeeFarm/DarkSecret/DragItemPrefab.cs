/*
 * Item or recipe icon that the player can drag across the main interface canvas. Pressing caches
 * the canvas and pulses the icon. While Active, starting a drag reparents the image under
 * dragParentTransform and raises the recipe drag-start event, the image then follows the pointer,
 * and ending the drag puts it back under myTransform at the local origin and raises the drag-end
 * event. SetActive and the Init overloads set Active together with a grayscale material, so
 * inactive icons look disabled and ignore drags.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Input = Mimenia.SDK.Input;

public class DragItemPrefab : ClickableItemPrefab, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
{
	[SerializeField]
	private Image bg;

	[SerializeField]
	protected Transform myTransform;

	[SerializeField]
	protected Transform dragParentTransform;

	[SerializeField]
	protected Text needLevelText;

	protected EntityCategory category;

	/// <summary>
	/// True from the start of a drag until pointer up or SetStartPosition.
	/// </summary>
	public bool isDrug;

	protected Canvas myCanvas;

	protected bool Active = true;

	protected override void Awake()
	{
		base.Awake();
		if (dragParentTransform == null)
		{
			dragParentTransform = myTransform.parent;
		}
	}

	public void ActiveBG(bool key)
	{
		if (bg != null)
		{
			bg.enabled = key;
			if (countText != null)
			{
				countText.transform.parent.gameObject.SetActive(key);
			}
		}
	}

	public void SetActive(bool _isActive)
	{
		Active = _isActive;
		Discolor(_isActive);
	}

	public override void Init(int id, int count, int need)
	{
		Active = true;
		SetStartPosition();
		base.Init(id, count, need);
	}

	protected void Discolor(bool key)
	{
		image.material = (key ? null : Materials.Get(MaterialType.Grayscale));
		if (GetComponent<ImageToggle>() != null)
		{
			GetComponent<ImageToggle>().Active = key;
		}
		// bg takes the icon's material, so it greys out along with the icon.
		bg.material = image.material;
	}

	public virtual void OnBeginDrag(PointerEventData eventData)
	{
		if (Active)
		{
			isDrug = true;
			image.transform.SetParent(dragParentTransform);
			image.transform.SetAsLastSibling();
			if (UIEventManager.onReciepeDragStart != null)
			{
				UIEventManager.onReciepeDragStart(myId);
			}
		}
	}

	public virtual void OnDrag(PointerEventData eventData)
	{
		if (Active)
		{
			image.transform.SetAsLastSibling();
			Vector2 localPoint = Vector2.zero;
			// Maps the pointer from screen space to canvas-local space and back to world space, so
			// the image follows the pointer under the canvas camera. myCanvas is set in
			// OnPointerDown, which the event system sends before any drag.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out localPoint);
			image.transform.position = myCanvas.transform.TransformPoint(localPoint);
		}
	}

	public virtual void OnEndDrag(PointerEventData eventData)
	{
		if (Active)
		{
			image.transform.SetParent(myTransform);
			image.transform.localPosition = Vector3.zero;
			image.transform.SetAsLastSibling();
			MinIcon();
			if (UIEventManager.onReciepeDragEnd != null)
			{
				UIEventManager.onReciepeDragEnd();
			}
		}
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		MaximazeIcon();
		myCanvas = UIMainInterface.MainInterface.myCanvas;
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		isDrug = false;
	}

	private void OnEnable()
	{
		SetStartPosition();
	}

	protected void SetStartPosition()
	{
		image.transform.SetParent(myTransform);
		// Index 1 places the image right after myTransform's first child.
		image.transform.SetSiblingIndex(1);
		isDrug = false;
		ActiveBG(key: true);
		MinIcon();
		image.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// When an item id is given, the needed level is shown only for an inactive entry. It comes
	/// from the recipe if one is passed, otherwise from the item. A null sprite keeps the current
	/// one.
	/// </summary>
	public void Init(Sprite basket, EntityCategory category, ItemCraftData receipe = null, bool _active = true, int itemId = -1)
	{
		myId = itemId;
		Discolor(_active);
		needLevelText.gameObject.SetActive(false);
		if (itemId != -1)
		{
			needLevelText.text = ((receipe == null) ? ItemDatabase.instance[itemId].Level : receipe.Level).ToString();
			needLevelText.gameObject.SetActive(!_active);
		}
		image.transform.localPosition = Vector3.zero;
		image.sprite = basket ?? image.sprite;
		this.category = category;
		Active = _active;
		countText.transform.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Same as the basket Init, but it shows itemCount and always hides the level text.
	/// </summary>
	public void InitGarbage(Sprite basket, EntityCategory category, int itemCount, bool _active = true, int itemId = -1)
	{
		myId = itemId;
		Discolor(_active);
		image.transform.localPosition = Vector3.zero;
		image.sprite = basket ?? image.sprite;
		this.category = category;
		Active = _active;
		countText.transform.parent.gameObject.SetActive(true);
		countText.text = itemCount.ToString();
		needLevelText.gameObject.SetActive(false);
	}
}
