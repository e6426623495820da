/*
 * A toolbar card for one mine tool that shows its icon and the player's item count. Selected is
 * one static choice shared by all cards: the first initialised card takes it, and a click or the
 * start of a drag moves it to that card. Dragging previews targets on the tile under the pointer,
 * and dropping applies the tool to that tile.
 */
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMineTool : GUIItem, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {

    [Tooltip("Иконка инструмента")]
    public Image Icon;
    [Tooltip("Количество инструментов у игрока")]
    public Text Count;

    public static UIMineTool Selected { get; private set; }

    public EntityMineSettings.Tool Tool { get; private set; }

    public void Init( EntityMineSettings.Tool _tool ) {
        Tool = _tool;
        Icon.sprite = _tool.ItemData.icon;
        Refresh();

        // Takes the selection only when none is held, so later cards don't replace an earlier one.
        if ( Selected == null || Selected.Tool == null )
            Selected = this;
    }

    public void Refresh() {
        Count.text = Player.Current.Items.ItemCount( Tool.Item ).ToString();
    }

    public void OnPointerClick( PointerEventData _eventData ) {
        Selected = this;
    }

    public void OnBeginDrag( PointerEventData _eventData ) {
        Selected = this;
    }

    public void OnDrag( PointerEventData _eventData ) {
        var tile = GetTile( _eventData );
        if ( tile != null )
            tile.ShowTargets( this );
        else
            GetComponentInParent< UIMine >().HideHighlight();
    }

    public void OnEndDrag( PointerEventData _eventData ) {
        GetComponentInParent< UIMine >().HideHighlight();

        var tile = GetTile( _eventData );
        if ( tile != null )
            tile.Use( this );
    }

    static UIMineTile GetTile( PointerEventData _eventData ) {
        // Finds the tile by searching up from the raycast hit; null when the pointer is over
        // nothing.
        var target = _eventData.pointerCurrentRaycast.gameObject;
        return target != null ? target.GetComponentInParent< UIMineTile >() : null;
    }
}
