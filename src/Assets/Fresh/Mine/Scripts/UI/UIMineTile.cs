/*
 * Draws one mine grid cell from an EntityMine.Tile and turns clicks and tool drops on it into
 * gameplay calls. Init binds the tile and redraws the block face, edges, damage frame, ore and
 * shadow. Deinit unbinds it, and after that clicks, previews and Use do nothing. A click gathers
 * ore that the parent UIMine reports at this tile, and otherwise applies the selected UIMineTool.
 * Use checks the player's stock and the tool logic before it spends one item.
 */
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMineTile : MonoBehaviour, IPointerClickHandler {

    public enum HighlightType {
        Allowed,
        Forbidden
    }

    [Tooltip("Изображение блока")]
    public Image Block;
    [Tooltip("Края блока. 4 стороны по часовой стрелке, начиная с верха")]
    public Image[] Sides = new Image[ 4 ];
    [Tooltip("Кадр повреждения блока")]
    public Image Damage;
    [Tooltip("Изображение закопаной руды")]
    public Image Ore;
    [Tooltip("Тень над неоткрытым тайлом")]
    public Image Shadow;
    [Tooltip("Подсветка тайла")]
    public Image Highlight;
    [Tooltip("Цвета подсветки по типам")]
    public Color[] HighlightColors = { Color.green, Color.red };

    private UIMine owner;

    public EntityMine.Tile Target { get; private set; }

    private UIMine Owner {
        get {
            // Looked up among the parents on first use and cached; while none is found, each
            // access searches again.
            if ( owner == null )
                owner = GetComponentInParent< UIMine >();
            return owner;
        }
    }

    public void Init( EntityMine.Tile _tile ) {
        Target = _tile;
        HideHightlight();
        RefreshBlock();
        RefreshShadowMask();
    }

    public void Deinit() {
        Target = null;
        HideHightlight();
    }

    public void RefreshBlock() {
        var block = Target.Block;
        var solid = !Target.Transparent;

        Block.enabled = solid;
        if ( solid )
            Block.sprite = block.Images[ 0 ];

        for ( int i = 0; i < Sides.Length; i++ ) {
            // Bit i of Mask set hides edge i. For example, Mask 5 (bits 0 and 2) hides edges 0 and
            // 2 and leaves edges 1 and 3 drawn. Edge sprites come from Images[1..4], and Images[0]
            // is the block face.
            Sides[ i ].enabled = solid && ( Target.Mask & ( 1 << i ) ) == 0;
            if ( Sides[ i ].enabled )
                Sides[ i ].sprite = block.Images[ i + 1 ];
        }

        var frames = Target.Owner.Settings.DamageFrames;
        Damage.enabled = solid && Target.HP < block.HP && frames.Length > 0;
        if ( Damage.enabled )
            Damage.sprite = frames[ Mathf.Clamp( Target.HP * frames.Length / block.HP, 0, frames.Length - 1 ) ];

        RefreshOre();
    }

    public void RefreshShadowMask() {
        Shadow.enabled = !Target.IsVisible;
    }

    public void RefreshOre() {
        // Ore stays hidden on unrevealed or transparent tiles even when the tile holds ore.
        Ore.enabled = Target.Ore != null && Target.IsVisible && !Target.Transparent;
        if ( Ore.enabled )
            Ore.sprite = Target.Ore.Image;
    }

    public void ShowHighlight( HighlightType _type ) {
        Highlight.enabled = true;
        Highlight.color = HighlightColors[ (int)_type ];
    }

    public void HideHightlight() {
        Highlight.enabled = false;
    }

    public void OnPointerClick( PointerEventData _eventData ) {
        if ( Target == null || !Owner.IsInteractable )
            return;

        // Ore at this tile takes priority, so a click on such a tile only gathers and never
        // applies the selected tool.
        var ore = Owner.OreFind( Target.X, Target.Y );
        if ( ore != null )
            Target.Owner.GatherOre( ore );
        else if ( UIMineTool.Selected != null )
            Use( UIMineTool.Selected );
    }

    public void ShowTargets( UIMineTool _tool ) {
        if ( Target == null )
            return;

        var logic = _tool.Tool.Logic;
        // The colour depends on both placement and usability at this tile, while the highlighted
        // cells come from the tool logic's target list, which is given YLocal rather than Y.
        var allowed = logic.CanBePlaced( Target ) && logic.IsUseable( Target );
        Owner.SetHighlight( logic.GetTargets( Target.Owner, Target.X, Target.YLocal ), allowed ? HighlightType.Allowed : HighlightType.Forbidden );
    }

    public bool Use( UIMineTool _tool ) {
        if ( Target == null || !Owner.IsInteractable )
            return false;

        var tool = _tool.Tool;
        var items = Player.Current.Items;
        // Short-circuit order matters: with no stock the logic is never asked, and the item is
        // removed only after logic.Use returned true, so a failed use costs nothing.
        if ( items.ItemCount( tool.Item ) <= 0 || !tool.Logic.CanBePlaced( Target ) || !tool.Logic.Use( Target ) )
            return false;

        items.RemoveItem( tool.Item, 1, gameObject, StatisticTag.NONE );
        _tool.Refresh();
        return true;
    }
}
