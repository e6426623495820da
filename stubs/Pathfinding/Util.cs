// Stand-in for the A* Pathfinding Project (3.x API): list pooling and maths helpers.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding.Util
{
    public static class ListPool<T>
    {
        private static readonly Stack<List<T>> pool = new Stack<List<T>>();

        public static List<T> Claim()
        {
            return pool.Count > 0 ? pool.Pop() : new List<T>();
        }

        public static List<T> Claim(int _capacity)
        {
            var list = Claim();
            if (list.Capacity < _capacity)
                list.Capacity = _capacity;
            return list;
        }

        public static void Release(List<T> _list)
        {
            _list.Clear();
            pool.Push(_list);
        }
    }
}

namespace Pathfinding
{
    public static class AstarMath
    {
        public static Vector3 CubicBezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1 - t;
            return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
        }
    }
}

namespace Pathfinding.Serialization.JsonFx
{
}
