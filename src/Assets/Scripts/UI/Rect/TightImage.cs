/*
 * Replaces a UI graphic's quad with the polygon mesh of the sprite held by a referenced Image.
 * ModifyMesh maps each sprite vertex from the sprite's pixel space into the RectTransform rect,
 * first shrinking the rect to the sprite's aspect when the Image preserves aspect. It keeps the
 * sprite's own UVs, triangle list and the Image's color.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[AddComponentMenu("UI/Effects/TightImage")]
public class TightImage : BaseMeshEffect
{
    [SerializeField]
    private Image spriteHolder = null;

    public override void ModifyMesh(VertexHelper _helper)
    {
        if (!IsActive()
            || _helper.currentVertCount == 0
            || spriteHolder == null)
        {
            return;
        }

        Sprite sprite = spriteHolder.sprite;
        // The incoming mesh stays untouched unless the sprite is packed and not rectangle-packed.
        if (sprite == null || !sprite.packed
            || sprite.packingMode == SpritePackingMode.Rectangle)
        {
            return;
        }

        Color color = spriteHolder.color;
        Vector2[] vertices = sprite.vertices;
        Vector2[] uvs = sprite.uv;
        ushort[] triangles = sprite.triangles;
        RectTransform rectTransform = GetComponent<RectTransform>();
        Rect rect = rectTransform.rect;

        if (spriteHolder.preserveAspect)
        {
            float rectAspect = 1;
            rectAspect = sprite.rect.width / sprite.rect.height;

            Rect newRect = new Rect(rect);
            newRect.width = rect.height * rectAspect;
            // If the height-fitted width would overflow the rect, fit by width instead. Example:
            // rect 200x100 with a 50x100 px sprite (aspect 0.5) gives width 50 and keeps height
            // 100.
            if (rect.width <= newRect.width)
            {
                newRect.width = rect.width;
                newRect.height = newRect.width / rectAspect;
            }

            float xDif = rect.width - newRect.width;
            float yDif = rect.height - newRect.height;
            // The leftover space is split by the pivot. Continuing the example, xDif is 150; pivot
            // x 0.5 centres the sprite, while pivot x 0 moves the centre by -75 so the sprite hugs
            // the left edge.
            newRect.center = rect.center
                + Vector2.Scale(new Vector2(xDif, yDif),
                (rectTransform.pivot - Vector2.one * 0.5f) * 1);
            rect = newRect;
        }
        // Reciprocal of the sprite's pixel size, turning pixel coordinates into 0..1 within the
        // sprite rect.
        Vector2 size = new Vector2(1f / sprite.rect.width, 1f / sprite.rect.height);

        // Drops the Image's own vertices so only the sprite polygon remains.
        _helper.Clear();

        for (int i = 0; i < vertices.Length; i++)
        {
            // Local units times pixelsPerUnit plus pivot gives pixels from the sprite's
            // bottom-left corner. Example: 100x100 px, ppu 100, pivot (50,50), vertex (-0.5,0.5)
            // gives (0,100), which becomes (0,1), the rect's top-left.
            Vector2 uv = Vector2.Scale(vertices[i] * sprite.pixelsPerUnit + sprite.pivot, size);
            _helper.AddVert(Rect.NormalizedToPoint(rect, uv), color, uvs[i]);
        }
        for (int i = 0; i < triangles.Length; i += 3)
        {
            // Indices refer to vertices in the order added above, which matches the sprite's own
            // order.
            _helper.AddTriangle(triangles[i], triangles[i + 1], triangles[i + 2]);
        }
    }
}
