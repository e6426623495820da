/*
 * Tooltip window for a recipe or item, shown next to the mouse. Init opens it and fills in the
 * title, description, craft time, component list and owned count. OnOpen moves it to the top of
 * its siblings and places it beside the cursor. It will not open while the camera restricts UI,
 * and any click on it closes it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Items;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Input = Mimenia.SDK.Input;

public class UIReceipeHint : WindowBase, IPointerClickHandler
{
    [SerializeField]
    protected Text titleText;
    [SerializeField]
    protected Text descriptionText;

    [SerializeField]
    protected RectTransform hintTransform;
    [SerializeField]
    Transform hintBG;

    [SerializeField]
    protected GUIList componentsItems;

    [SerializeField]
    protected Text countText;
    [SerializeField]
    protected Text timeText;
    [SerializeField]
    protected GameObject timePanel;

    Canvas _myCanvas;

    bool isLandscape { get { return Screen.width > Screen.height; } }

    public override void OnClose()
    {
        componentsItems.Clear();
        base.OnClose();
    }

    protected override void Awake()
    {
        _myCanvas = UIMainInterface.MainInterface.myCanvas;

        base.Awake();
    }

    public void SetPosition() 
    {
        Vector2 temp;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_myCanvas.transform as RectTransform, Input.mousePosition, _myCanvas.worldCamera, out temp);

        float offsetX;
        float pivotY;

        // The pivot places the hint on one side or the other of the cursor, and higher or lower,
        // with different canvas-space thresholds for landscape and portrait. For example, in
        // landscape a point at x -300 gets pivot x -0.25, while a point at x 0 gets 1.25.
        if (isLandscape)
        {
            offsetX = (temp.x < -250) ? -0.25f : 1.25f;
            pivotY = (temp.y > -30) ? 0.8f : 0;
        }
        else
        {
            offsetX = (temp.x < -100) ? -0.25f : 1.25f;
            pivotY = (temp.y > -100) ? 0.8f : 0;
        }

        // The canvas-local point is turned into world space before it is written to localPosition.
        temp = _myCanvas.transform.TransformPoint(temp);

        hintTransform.pivot = new Vector2(offsetX, pivotY);
        hintTransform.transform.localPosition = temp;
    }

    internal void Init(ItemCraftData receipe)
    {
        if (receipe == null) return;

        Init(receipe.Item.id, receipe.Item.Name.CapitalLocalize(), null, receipe.Time, receipe.Components);
    }

	internal void Init(int _itemId, string _title, string _description, int _time, IList<Item> _items, bool _hideOwned = false) 
	{
		Open();

        titleText.enabled = !string.IsNullOrEmpty(_title);
        if (titleText.enabled) titleText.text = _title;

        descriptionText.enabled = !string.IsNullOrEmpty(_description);
        if (descriptionText.enabled) descriptionText.text = _description;

        timePanel.SetActive(_time > 0);
        // The time text is set even when the panel is hidden because the time is zero.
        timeText.text = Clocks.SecToTime(_time);

        componentsItems.Clear();

        var i = 0;

		foreach (var item in _items)
		{
            var p = (ItemPrefab)componentsItems.getElement(i++, true);

			// Coins, or every item when _hideOwned is set, show only the required count; other
			// items use the Item overload.
			if (item.id == Player.Current.Items.Coins.id || _hideOwned)
				p.Init(item.id, item.Count.ToString());
			else
				p.Init(item);
		}

		countText.text = Player.Current.Items.ItemCount(_itemId).ToString();

	}

    protected override bool TryOpen()
    {
        // Opening is refused while the UI restriction bit is set on the game camera.
        return (GameCamera.GetRestrictions() & GameCamera.Restrictions.UI) == 0;
    }

    public override void OnOpen()
    {
        transform.SetAsLastSibling();

        SetPosition();

        transform.position = hintTransform.localPosition;

        base.OnOpen();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Close(false);
    }
}
