/*
 * Finds a path between two road grid cells with an A*-style search, stepping one cell at a time in
 * the four axis directions. FindPath seeds an open list with the start node and repeatedly takes
 * the node with the smallest known-plus-estimated length. It expands that node through
 * GetNeibours, and on reaching EndPoint it walks the CameFrom chain back through GetPathForNode.
 * Road supplies the cell size and the availability checks. EndPoint is read by both the heuristic
 * and the stop test, so both must be set before FindPath is called.
 */
using Pathfinding;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Road
{
    public class RoadSearcher
    {
        #region Private classes
        /// <summary>
        /// Search record for one cell. The CameFrom links form the chain that GetPathForNode
        /// follows back to the start node, whose CameFrom is null.
        /// </summary>
        private class RoadNode
        {
            public RoadPoint RoadPoint { get; set; }
            public float LengthFromStart { get; set; }
            public RoadNode CameFrom { get; set; }
            public float LengthToEnd { get; set; }
            /// <summary>
            /// Priority that orders the open list: the cost so far plus the Manhattan estimate to
            /// EndPoint.
            /// </summary>
            public float FullLength { get { return LengthFromStart + LengthToEnd; } }
        }
        #endregion

        public RoadSearcher(RoadBase road, RoadPoint endPoint)
        {
            Road = road;
            EndPoint = endPoint;
        }

        public RoadBase Road { get; set; }
        public RoadPoint EndPoint
        {
            get;
            set;
        }

        #region Private methods

        /// <summary>
        /// Builds candidate nodes for the cells one CellWidth left or right and one CellHeight down
        /// or up, and keeps only those the road reports as available. Every step adds CellWidth to
        /// the cost, vertical moves included, while LengthToEnd is the Manhattan distance to
        /// EndPoint. For example, with cells of size 1 and EndPoint at (2,1), the neighbour (1,0)
        /// of a start node at (0,0) gets LengthFromStart 1 and LengthToEnd 1+1=2.
        /// </summary>
        private List<RoadNode> GetNeibours(RoadNode roadNode)
        {
            List<RoadNode> neibours = new List<RoadNode>();
            RoadPoint[] points = {
                                     new RoadPoint(roadNode.RoadPoint.Point + new Vector2(Road.CellWidth, 0), Road),
                                     new RoadPoint(roadNode.RoadPoint.Point + new Vector2(-Road.CellWidth, 0), Road),
                                     new RoadPoint(roadNode.RoadPoint.Point + new Vector2(0, -Road.CellHeight), Road),
                                     new RoadPoint(roadNode.RoadPoint.Point + new Vector2(0, Road.CellHeight), Road)
                                 };
            foreach (RoadPoint roadPoint in points)
            {
                if (roadPoint.IsAvailible())
                {
                    RoadNode newRoadNode = new RoadNode
                    {
                        RoadPoint = roadPoint,
                        CameFrom = roadNode,
                        LengthFromStart = roadNode.LengthFromStart + Road.CellWidth,
                        LengthToEnd = System.Math.Abs(EndPoint.Point.x - roadPoint.Point.x) + System.Math.Abs(EndPoint.Point.y - roadPoint.Point.y)
                    };
                    neibours.Add(newRoadNode);
                }
            }
            return neibours;
        }

        public List<RoadPoint> FindPath(RoadPoint startPoint)
        {
            List<RoadNode> openSet = new List<RoadNode>();
            List<RoadNode> closedSet = new List<RoadNode>();

            RoadNode firstNode = new RoadNode
            {
                RoadPoint = startPoint,
                CameFrom = null,
                LengthFromStart = 0,
                LengthToEnd = System.Math.Abs(startPoint.Point.x - EndPoint.Point.x) + System.Math.Abs(startPoint.Point.y - EndPoint.Point.y)
            };
            openSet.Add(firstNode);
            while (openSet.Count > 0)
            {
                // Bubble sorts the open list by ascending FullLength every round, so the first
                // element is the most promising node. Because the sort only swaps on strictly
                // greater, ties keep their earlier order.
                for (int i = 0; i < openSet.Count - 1; i++)
                {
                    for (int j = 0; j < openSet.Count - 1 - i; j++)
                    {
                        if (openSet[j].FullLength > openSet[j + 1].FullLength)
                        {
                            RoadNode roadNode = openSet[j];
                            openSet[j] = openSet[j + 1];
                            openSet[j + 1] = roadNode;
                        }
                    }
                }
                RoadNode currentNode = openSet.First();
                // Compares grid points rather than node objects, since the start node and every
                // expanded node are fresh instances.
                if (currentNode.RoadPoint.Point == EndPoint.Point)
                {
                    //STOP!
                    return GetPathForNode(currentNode);
                }
                openSet.Remove(currentNode);
                closedSet.Add(currentNode);
                // The search gives up with an empty path once more than 100 nodes have been
                // expanded, so a distant or unreachable end costs bounded work. Callers get the
                // same empty list here as when the open list runs dry.
                if (closedSet.Count > 100)
                {
                    return new List<RoadPoint>();
                }
                // Neighbours that were already expanded are skipped. A new cell joins the open
                // list, and a cell already waiting there is re-parented to the current node only
                // if this route reaches it with a shorter LengthFromStart.
                foreach (RoadNode neibour in GetNeibours(currentNode))
                {
                    bool needSkip = false;
                    foreach (RoadNode node in closedSet)
                    {
                        if (node.RoadPoint == neibour.RoadPoint)
                        {
                            needSkip = true;
                            break;
                        }
                    }
                    if (needSkip)
                    {
                        continue;
                    }
                    RoadNode oldNeibour = null;
                    foreach (RoadNode node in openSet)
                    {
                        if (node.RoadPoint == neibour.RoadPoint)
                        {
                            oldNeibour = node;
                        }
                    }
                    if (oldNeibour == null)
                    {
                        openSet.Add(neibour);
                    }
                    else if (oldNeibour.LengthFromStart > neibour.LengthFromStart)
                    {
                        oldNeibour.CameFrom = currentNode;
                        oldNeibour.LengthFromStart = neibour.LengthFromStart;
                    }
                }
            }
            return new List<RoadPoint>();
        }

        /// <summary>
        /// Follows CameFrom links from the end node, so the returned list starts at EndPoint and
        /// ends at the start point.
        /// </summary>
        private List<RoadPoint> GetPathForNode(RoadNode roadNode)
        {
            List<RoadPoint> pathFromFinish = new List<RoadPoint>();
            for (RoadNode currentNode = roadNode; currentNode != null; currentNode = currentNode.CameFrom)
            {
                pathFromFinish.Add(currentNode.RoadPoint);
            }
            return pathFromFinish;
        }
        #endregion
    }
}
