// Stand-in for the A* Pathfinding Project (3.x API): the grid graph and its nodes (the game's own node fields are in src).
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public struct Int2
    {
        public int x, y;

        public Int2(int _x, int _y)
        {
            x = _x;
            y = _y;
        }
    }

    public struct Int3
    {
        public const int Precision = 1000;
        public int x, y, z;

        public Int3(Vector3 _position)
        {
            x = Mathf.RoundToInt(_position.x * Precision);
            y = Mathf.RoundToInt(_position.y * Precision);
            z = Mathf.RoundToInt(_position.z * Precision);
        }

        public static implicit operator Vector3(Int3 _i)
        {
            return new Vector3(_i.x, _i.y, _i.z) / Precision;
        }

        public static explicit operator Int3(Vector3 _v)
        {
            return new Int3(_v);
        }
    }

    public struct NNInfo
    {
        public GraphNode node;
    }

    public partial class GraphNode
    {
        public Int3 position;
        public bool Walkable { get; set; }
        public uint Tag { get; set; }
        public uint Penalty { get; set; }
        public int NodeIndex { get; set; }
    }

    public class GridNode : GraphNode
    {
        public static class Tags
        {
            public const uint Own = 0;
            public const uint OnlyBuiling = 5;
        }

        public int NodeInGridIndex;
    }

    public class GridGraph : NavGraph
    {
        public int Width = 10;
        public int Depth = 10;
        public Vector3 center;

        // Scene data per cell, indexed x + z * Width; null means walkable, tag 0, penalty 0.
        public bool[] walkable;
        public uint[] tags;
        public uint[] penalties;

        public GridNode[] nodes = new GridNode[0];
        public int[] neighbourOffsets = new int[8];
        public int[] neighbourXOffsets = { 0, 1, 0, -1, 1, 1, -1, -1 };
        public int[] neighbourZOffsets = { -1, 0, 1, 0, -1, 1, 1, -1 };

        private Vector3 Origin
        {
            // Cells are always one world unit wide and the grid is unrotated; the project's
            // GridGraph sizes cells by nodeSize.
            get { return center - new Vector3(Width * 0.5f, 0, Depth * 0.5f); }
        }

        /// <summary>
        /// Walkability, tags and penalties are copied from the per-cell arrays, whereas the
        /// project's scan tests colliders and raycasts against the scene.
        /// </summary>
        public override void Scan()
        {
            neighbourOffsets = new[] { -Width, 1, Width, -1, 1 - Width, 1 + Width, Width - 1, -Width - 1 };
            nodes = new GridNode[Width * Depth];
            for (int z = 0; z < Depth; z++)
            {
                for (int x = 0; x < Width; x++)
                {
                    int i = x + z * Width;
                    nodes[i] = new GridNode
                    {
                        NodeInGridIndex = i,
                        NodeIndex = i,
                        position = (Int3)(Origin + new Vector3(x + 0.5f, 0, z + 0.5f)),
                        Walkable = walkable == null || i >= walkable.Length || walkable[i],
                        Tag = tags != null && i < tags.Length ? tags[i] : 0,
                        Penalty = penalties != null && i < penalties.Length ? penalties[i] : 0
                    };
                }
            }
        }

        public GridNode GetNode(int _x, int _z)
        {
            return _x < 0 || _x >= Width || _z < 0 || _z >= Depth ? null : nodes[_x + _z * Width];
        }

        public NNInfo GetNearest(Vector3 _position)
        {
            var local = _position - Origin;
            int x = Mathf.Clamp(Mathf.FloorToInt(local.x), 0, Width - 1);
            int z = Mathf.Clamp(Mathf.FloorToInt(local.z), 0, Depth - 1);
            return new NNInfo { node = GetNode(x, z) };
        }

        public List<GraphNode> GetNodesInArea(Bounds _bounds)
        {
            var result = new List<GraphNode>();
            var min = _bounds.min - Origin;
            var max = _bounds.max - Origin;
            int minX = Mathf.Max(0, Mathf.CeilToInt(min.x - 0.5f)), maxX = Mathf.Min(Width - 1, Mathf.FloorToInt(max.x - 0.5f));
            int minZ = Mathf.Max(0, Mathf.CeilToInt(min.z - 0.5f)), maxZ = Mathf.Min(Depth - 1, Mathf.FloorToInt(max.z - 0.5f));
            for (int x = minX; x <= maxX; x++)
            {
                for (int z = minZ; z <= maxZ; z++)
                    result.Add(nodes[x + z * Width]);
            }
            return result;
        }
    }
}
