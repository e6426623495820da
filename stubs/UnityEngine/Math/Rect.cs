// Stand-in for UnityEngine (Unity engine API): Rect.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Rect source) : this(source.x, source.y, source.width, source.height) { }

        public float xMin { get { return x; } set { width += x - value; x = value; } }
        public float yMin { get { return y; } set { height += y - value; y = value; } }
        public float xMax { get { return x + width; } set { width = value - x; } }
        public float yMax { get { return y + height; } set { height = value - y; } }
        public Vector2 min => new Vector2(x, y);
        public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
        public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } set { x = value.x - width / 2f; y = value.y - height / 2f; } }

        /// <summary>
        /// Coordinates outside 0 to 1 extrapolate beyond the rect here; Unity clamps them to its
        /// edges.
        /// </summary>
        public static Vector2 NormalizedToPoint(Rect r, Vector2 n) => new Vector2(r.x + r.width * n.x, r.y + r.height * n.y);
    }
}
