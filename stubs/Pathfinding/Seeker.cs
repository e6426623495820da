// Stand-in for the A* Pathfinding Project (3.x API): the Seeker with a real A* search over the grid graph, paths and modifiers.
using System;
using System.Collections.Generic;
using Pathfinding.Util;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        public List<GraphNode> path = new List<GraphNode>();
        public List<Vector3> vectorPath;
        public bool error;
    }

    [Flags]
    public enum ModifierData
    {
        None = 0,
        StrictVectorPath = 4,
        VectorPath = 8,
        All = 255
    }

    public abstract class MonoModifier : MonoBehaviour
    {
        public virtual ModifierData input { get { return ModifierData.All; } }
        public virtual ModifierData output { get { return ModifierData.All; } }

        public abstract void Apply(Path p, ModifierData source);
    }

    public class Seeker : MonoBehaviour
    {
        public int traversableTags = -1;
        public int[] tagPenalties = new int[32];

        private readonly List<MonoModifier> modifiers = new List<MonoModifier>();
        private Path lastPath;

        public void RegisterModifier(MonoModifier _modifier)
        {
            if (!modifiers.Contains(_modifier))
                modifiers.Add(_modifier);
        }

        public void ReleaseClaimedPath()
        {
            lastPath = null;
        }

        /// <summary>
        /// The search runs synchronously and the callback fires before StartPath returns; the
        /// project's Seeker queues the request and calls back later.
        /// </summary>
        public Path StartPath(Vector3 _start, Vector3 _end, OnPathDelegate _callback = null)
        {
            var p = new Path { vectorPath = ListPool<Vector3>.Claim() };
            var graph = AstarPath.active != null ? AstarPath.active.astarData.gridGraph : null;
            if (graph == null || graph.nodes.Length == 0)
                p.error = true;
            else
                Search(graph, (GridNode)graph.GetNearest(_start).node, (GridNode)graph.GetNearest(_end).node, p.path);

            foreach (var node in p.path)
                p.vectorPath.Add((Vector3)node.position);
            if (p.vectorPath.Count == 1)
                p.vectorPath.Add(p.vectorPath[0]);
            if (!p.error)
            {
                foreach (var modifier in modifiers)
                    modifier.Apply(p, ModifierData.All);
            }

            lastPath = p;
            if (_callback != null)
                _callback(p);
            return p;
        }

        private bool CanEnter(GridNode _node)
        {
            return _node != null && _node.Walkable && (traversableTags >> (int)_node.Tag & 1) != 0;
        }

        /// <summary>
        /// This is octile distance in thousandths of a unit; the project's AstarPath defaults to a
        /// Euclidean heuristic.
        /// </summary>
        private static int Heuristic(GridGraph _graph, GridNode _a, GridNode _b)
        {
            int dx = Math.Abs(_a.NodeInGridIndex % _graph.Width - _b.NodeInGridIndex % _graph.Width);
            int dz = Math.Abs(_a.NodeInGridIndex / _graph.Width - _b.NodeInGridIndex / _graph.Width);
            return 1000 * Math.Max(dx, dz) + 414 * Math.Min(dx, dz);
        }

        private void Search(GridGraph _graph, GridNode _start, GridNode _end, List<GraphNode> _result)
        {
            var cost = new Dictionary<GridNode, int> { { _start, 0 } };
            var from = new Dictionary<GridNode, GridNode>();
            var open = new SortedSet<KeyValuePair<int, int>>(Comparer<KeyValuePair<int, int>>.Create((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : a.Value.CompareTo(b.Value)));
            open.Add(new KeyValuePair<int, int>(Heuristic(_graph, _start, _end), _start.NodeInGridIndex));
            var closest = _start;

            while (open.Count > 0)
            {
                var current = _graph.nodes[open.Min.Value];
                open.Remove(open.Min);
                if (current == _end)
                {
                    closest = current;
                    break;
                }
                if (Heuristic(_graph, current, _end) < Heuristic(_graph, closest, _end))
                    closest = current;

                int x = current.NodeInGridIndex % _graph.Width, z = current.NodeInGridIndex / _graph.Width;
                for (int i = 0; i < 8; i++)
                {
                    var next = _graph.GetNode(x + _graph.neighbourXOffsets[i], z + _graph.neighbourZOffsets[i]);
                    if (!CanEnter(next))
                        continue;
                    // Corner cutting is always refused, as if the project's cutCorners option were
                    // off.
                    if (i >= 4 && (!CanEnter(_graph.GetNode(x + _graph.neighbourXOffsets[i], z)) || !CanEnter(_graph.GetNode(x, z + _graph.neighbourZOffsets[i]))))
                        continue;

                    int step = (i < 4 ? 1000 : 1414) + (int)next.Penalty + tagPenalties[next.Tag % 32];
                    int newCost = cost[current] + step;
                    int oldCost;
                    if (cost.TryGetValue(next, out oldCost))
                    {
                        if (newCost >= oldCost)
                            continue;
                        open.Remove(new KeyValuePair<int, int>(oldCost + Heuristic(_graph, next, _end), next.NodeInGridIndex));
                    }
                    cost[next] = newCost;
                    from[next] = current;
                    open.Add(new KeyValuePair<int, int>(newCost + Heuristic(_graph, next, _end), next.NodeInGridIndex));
                }
            }

            for (var node = closest; node != null; node = from.ContainsKey(node) ? from[node] : null)
                _result.Insert(0, node);
        }
    }
}
