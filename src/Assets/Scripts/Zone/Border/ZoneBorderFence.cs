/*
 * Sets the sprite, rotation and half-gap offset of a fence for one border side, and returns Gap as
 * the length it covers.
 */
using UnityEngine;

public class ZoneBorderFence : ZoneBorderElement {
    public Sprite FenceFront;
    public Sprite FenceBack;
    public float Gap = 1.5f;

    public override float Init(Side _side) {
        Renderer.sprite = (int)_side < 2 ? FenceBack : FenceFront;

        Trans.localRotation = (int)_side % 2 == 0 ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.Euler(0f, 90f, 0f);
        // With the default Gap of 1.5, the fence is offset 0.75, along X on even sides and along Z
        // on odd sides.
        Trans.localPosition = (int)_side % 2 == 0 ? new Vector3(Gap * 0.5f, 0f, 0f) : new Vector3(0f, 0f, Gap * 0.5f);

        return Gap;
    }
}
