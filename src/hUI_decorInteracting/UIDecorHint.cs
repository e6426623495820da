/*
 * A hint window for a decoration entity, which can open only when the camera restrictions exclude
 * UI. Open with an entity opens the window and sets the title to the decoration's localized name.
 * OnOpen places the hint beside the pointer, choosing the hint's pivot from the pointer position
 * in canvas space.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class UIDecorHint : WindowBase
{
    [SerializeField]
    protected Text titleText;
    [SerializeField]
    protected RectTransform hintTransform;
    [SerializeField]
    private Transform hintBG;
    [SerializeField]
    protected GUIList componentsItems;

    Canvas _myCanvas;

    bool isLandscape
    {
        get { return Screen.width > Screen.height; }
    }

    public override void OnOpen()
    {
        SetPosition();
    }

    protected override bool TryOpen()
    {
        return (GameCamera.GetRestrictions() & GameCamera.Restrictions.UI) == 0;
    }

    public override bool Open(Mimenia.SDK.Entities.EntityBase _entity)
    {
        if (Open())
        {
            Init(_entity);
            return true;
        }
        return false;
    }

    public override void OnClose()
    {
        componentsItems.Clear();
        base.OnClose();
    }

    private void Init(EntityBase _entity)
    {
        // The cast throws when the entity is not an EntityDecoration.
        EntityDecoration selfDecor = (EntityDecoration)_entity;
        float coinBonus = selfDecor.CoinBonus;
        
        titleText.enabled = true;
        titleText.text = selfDecor.EntityData.name.Localize();

        componentsItems.Clear();
    }

    protected override void Awake()
    {
        // The main interface canvas supplies the rectangle and camera used for the pointer
        // conversion in SetPosition.
        _myCanvas = UIMainInterface.MainInterface.myCanvas;
        base.Awake();
    }

    public void SetPosition()
    {
        Vector2 anchoredPositionVal;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_myCanvas.transform as RectTransform, Input.mousePosition, _myCanvas.worldCamera, out anchoredPositionVal);

        float x, y;
        // A pivot x of -0.25 or 1.25 puts the hint right or left of the point, and a pivot y of
        // 0.8 or 0 hangs it down or sets it up. In landscape, a pointer at (-300, 0) gives the
        // pivot (-0.25, 0.8).
        if (isLandscape)
        {
            x = anchoredPositionVal.x < -250 ? -0.25f : 1.25f;
            y = anchoredPositionVal.y > -30 ? 0.8f : 0;
        }
        else
        {
            x = anchoredPositionVal.x < -100 ? -0.25f : 1.25f;
            y = anchoredPositionVal.y > -100 ? 0.8f : 0;
        }
        anchoredPositionVal = _myCanvas.transform.TransformPoint(anchoredPositionVal);
        hintTransform.pivot = new Vector2(x, y);
        hintTransform.transform.localPosition = anchoredPositionVal;
    }
}
