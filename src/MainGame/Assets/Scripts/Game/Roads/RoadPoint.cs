/*
 * Represents one grid cell of a road or path. The cell is stored as an offset from the owning
 * road's localPosition, and the world-position constructor snaps input to the nearest cell. The
 * graph nodes under the cell are fetched from the active grid graph and cached. Availability and
 * overlap tests are built on those nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Road
{
	/// <summary>
	/// These settings are inspector data linking a point type to a sprite and its rotation and flip
	/// options.
	/// </summary>
	[Serializable]
	public class RoadPointSettings
	{
        [SerializeField]
        string Name;
		public RoadPointType Type;
		public Sprite sprite;
		public bool rotateRight;
		public bool rotateLeft;
		public bool flipX;
		public bool flipY;
	}

	/// <summary>
	/// Point holds cell coordinates relative to Road, not world coordinates.
	/// </summary>
	[Serializable]
	public class RoadPoint
	{
		public Vector2 Point;
		public bool IsCross;
		public bool NotDeleted;
		public RoadPointType Type;
        
		/// <summary>
		/// Snaps each axis to the nearest cell centre by stepping whole cells from the road's
		/// origin until within half a cell. With origin 0, width 2 and x 3.3, it steps to 2 and
		/// then 4 (0.7 away), so Point.x is 4.
		/// </summary>
		public RoadPoint(Vector3 worldPoint, RoadBase road)
		{
			Road = road;
			var center = Road.transform.localPosition.xz();
			float w = Road.CellWidth;
			Vector2 xz = worldPoint.xz();
			// Values already on a cell boundary skip the stepping loop.
			if ((xz.x - center.x) % w != 0)
			{
				int rw = 0;
				while (Math.Abs(xz.x - (center.x + rw * w)) > Road.CellWidth / 2)
				{
					if (center.x < xz.x)
						rw++;
					else
						rw--;
				}
				xz.x = center.x + rw * w;
			}
			w = Road.CellHeight;
			if ((xz.y - center.y) % w != 0)
			{
				int rh = 0;
				while (Math.Abs(xz.y - (center.y + rh * w)) > Road.CellHeight / 2)
				{
					if (center.y < xz.y)
						rh++;
					else
						rh--;
				}
				xz.y = center.y + rh * w;
			}
            // Rounding to one decimal keeps float noise out of the coordinates, which are used as
            // dictionary keys and in comparisons.
            Point = new Vector2((float)Math.Round(xz.x - center.x , 1), (float)Math.Round(xz.y - center.y , 1));
        }

		/// <summary>
		/// The point is stored as given, with no snapping.
		/// </summary>
		public RoadPoint(Vector2 point, RoadBase road)
		{
			Road = road;
			Point = point;
		}

	    /// <summary>
	    /// The node cache is not copied, so the copy looks up its nodes from its own road.
	    /// </summary>
	    public RoadPoint(RoadPoint _point, RoadBase _road = null)
	    {
	        Road = _road ?? _point.Road;
	        Point = _point.Point;
	        IsCross = _point.IsCross;
	        NotDeleted = _point.NotDeleted;
	        Type = _point.Type;
	    }

	    public RoadBase Road { get; set; }

		/// <summary>
		/// Converts back to world space by adding the road's local x and z.
		/// </summary>
		public Vector2 PointToWorld
		{
			get { return new Vector2(Road.transform.localPosition.x + Point.x, Road.transform.localPosition.z + Point.y); }
		}

		public Vector3 PointToWorld3D
		{
			get { return new Vector3(Road.transform.localPosition.x + Point.x, 0f, Road.transform.localPosition.z + Point.y); }
			set
			{
				Point = new Vector2(value.x - Road.transform.localPosition.x, value.z - Road.transform.localPosition.z);
			}
		}

		/// <summary>
		/// A cell is unavailable if any node under it is blocked. A node is blocked when it is not
		/// walkable, is in a locked area, or is untagged and either holds a map object or has area
		/// −1. Area −1 is also blocked when the road reports no neighbour. A cell with no nodes
		/// counts as available.
		/// </summary>
		public bool IsAvailible()
		{
			List<GraphNode> nodes = GetPointNodes();
			bool availible = true;
			foreach (var node in nodes)
			{
				if (node.Tag == 0 && (node.mapObject != null || node.area == -1) || !node.Walkable || !Road.HaveNeiberhoods(this) && node.area == -1 || !AreaManager.GetUnlocked(node.area))
				{
					availible = false;
				}
			}
			return availible;
		}
		
		public Rect GetPointRect()
		{
			return new Rect(Point.x - Road.CellWidth / 2, Point.y - Road.CellHeight / 2, Road.CellWidth,
				Road.CellHeight);
		}
		
        public Rect GetPointWorldRect()
        {
            return new Rect(PointToWorld.x - Road.CellWidth / 2, PointToWorld.y - Road.CellHeight / 2, Road.CellWidth,
	            Road.CellHeight);
        }

        /// <summary>
        /// This is a per-instance cache filled on the first successful lookup.
        /// </summary>
        private List<GraphNode> nodes;

		/// <summary>
		/// Gets the grid-graph nodes inside a one-cell box centred on the point.
		/// </summary>
		public List<GraphNode> GetPointNodes()
		{
			if (nodes != null)
				return nodes;
		    // A null reference during the lookup, such as having no active graph, returns an empty
		    // list that is not cached, so the next call tries again.
		    try
		    {
		        var graph = AstarPath.active.astarData.gridGraph;
		        nodes = graph.GetNodesInArea(new Bounds(new Vector3(PointToWorld.x, 0f, PointToWorld.y),
		            new Vector3(Road.CellWidth, 1f, Road.CellHeight)));
		        return nodes;
		    }
		    catch (NullReferenceException ex)
		    {
		        return new List<GraphNode>();
		    }
		}

		/// <summary>
		/// Two cells overlap when they share at least one graph node. A cell with no nodes overlaps
		/// nothing.
		/// </summary>
		public bool NodesContainPoint(RoadPoint roadPoint)
		{
			List<GraphNode> nodes1 = roadPoint.GetPointNodes();
		    List<GraphNode> nodes2 = GetPointNodes();
			if (nodes1.Count == 0 || nodes2.Count == 0)
				return false;
			foreach (var node in nodes1)
				if (nodes2.Contains(node))
					return true;
		    return false;
		}

		public bool NodesContainPoint(Vector2 point, RoadBase road)
		{
			return NodesContainPoint(new RoadPoint(point, road));
		}
	}
}
