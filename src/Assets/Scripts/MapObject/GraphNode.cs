/*
 * Attaches a map object, an area index (-1 by default) and safety-zone owners to graph nodes.
 */
using System.Collections.Generic;

namespace Pathfinding
{
    public partial class GraphNode
    {
        public MapObject mapObject;
        public int area = -1;
        public List<MapObject> SafetyZones;
    }
}
