/*
 * Holds one fence tile's pathfinding graph node, its direction, its game object and view, and the
 * house fence it belongs to.
 */
using Mimenia.SDK.Plugins;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Fences {
    public class FenceTile {
        public GraphNode Node { get; set; }
        public Pathfinding.Direction Direction { get; set; }
        public GameObject go { get; set; }
        public FenceView View { get; set; }
        public HouseFence Fence;
    }
}
