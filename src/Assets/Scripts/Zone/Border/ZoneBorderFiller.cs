/*
 * Border plane whose SetSize override ignores the bounds it is given.
 */
using UnityEngine;

public class ZoneBorderFiller : ZoneBorderPlane {
    public ZoneBorderElement Part;
    public FloatPair MoveInsideDistance = new FloatPair(1f, 1f);

    public override void SetSize(Vector3 _min, Vector3 _max) { }
}
