/*
 * Manages the single player-built path, which is a set of grid cells laid alongside or across
 * TheRoad. The player adds cells by clicking or dragging in edit mode. Each cell is added at once
 * or by a coroutine. Each cell is checked against the road for crossings and kept as unconfirmed
 * until ConfirmChanges charges for the cells off the road, or CancelChanges rolls them back.
 * Graph-node tags written by SetTags mark the path on the pathfinding grid. Confirmed cells are
 * saved and loaded under the "pathPoints" key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Pathfinding;
using Pathfinding.Serialization.JsonFx;

namespace Mimenia.SDK.Road
{
	/// <summary>
	/// Other scripts reach this object through the static Instance. The static field is set in
	/// Awake, so only the last object to wake is reachable.
	/// </summary>
	[ExecuteInEditMode]
	public class Path : RoadBase
	{
		public static Path Instance;

		/// <summary>
		/// Flags are shown only while editing. RefreshFlags moves only the first one.
		/// </summary>
		public RoadFlagBase[] Flags; 
        public BubbleGroup DeleteButton;

        /// <summary>
        /// These road cells were turned into crossings during the current edit. They are kept so
        /// that CancelChanges can reset their IsCross flag.
        /// </summary>
        private List<RoadPoint> RoadCrossPoints = new List<RoadPoint>();
        /// <summary>
        /// This makes sure the delete bubble's click handler is subscribed only once, however often
        /// the delete button is shown.
        /// </summary>
        private bool deleteHandlerAdded;

        private void Awake()
		{
			Instance = this;
		}

		private void Start()
		{
		    // preClick runs before the click handlers, so the delete button can hide itself before
		    // MapClick decides whether to show it again.
		    GameCamera.instance.preClick += PreClick;
            GameCamera.OnClick += MapClick;

		    // The same key is used by Serialize and Deserialize.
		    PlayerData.SerializationSubscribe<JsonObject>("pathPoints", Serialize, Deserialize);
		}

		/// <summary>
		/// Recomputes the neighbour bitmask of each cell. Cells that overlap a road cell get a
		/// crossing side, or are handed over to the road.
		/// </summary>
		protected override void ReCalPointTypes()
		{
            if (TheRoad.Instance != null)
            {
                // The cell under inspection can be deleted inside this loop, so the values are
                // copied to an array on each pass and not enumerated directly.
                for (int i = 0; i < Points.Values.Count; i++)
                {
                    var point = Points.Values.ToArray()[i];
                    point.Type = RoadPointType.None;
                    // Each orthogonal neighbour adds one bit: +1 for x+CellWidth, +2 for
                    // x−CellWidth, +4 for y−CellHeight and +8 for y+CellHeight. A cell with
                    // neighbours on both sides in x gets 3.
                    if (HavePoint(point.Point + new Vector2(CellWidth, 0)))
                        point.Type += 1;

                    if (HavePoint(point.Point + new Vector2(-CellWidth, 0)))
                        point.Type += 2;

                    if (HavePoint(point.Point + new Vector2(0, -CellHeight)))
                        point.Type += 4;

                    if (HavePoint(point.Point + new Vector2(0, +CellHeight)))
                        point.Type += 8;
                    if (point.IsCross)
                        foreach (var roadPoint in TheRoad.Instance.Points.Values)
                            if (roadPoint.NodesContainPoint(point))
                            {
                                // The first graph node of this path cell is compared with the
                                // nodes of the overlapping road cell.
                                var nodes = point.GetPointNodes();
                                if (nodes.Count == 0)
                                    continue;
                                var node = nodes.First(null);

                                int v = node.NodeIndex;
                                List<GraphNode> roadNodes = roadPoint.GetPointNodes();
                                // The index tests below read nine road nodes, taken as a 3×3
                                // block. Road cells with fewer nodes are skipped.
                                if (roadNodes.Count < 9)
                                    continue;
                                // If the path node is among road nodes 0–2 and the road has no
                                // cell at x−CellWidth, the path meets the road from that open
                                // side. The same check is skipped for CrossLR road cells.
                                if (roadPoint.Type != RoadPointType.CrossLR)
                                    if ((v == roadNodes[0].NodeIndex || v == roadNodes[1].NodeIndex || v == roadNodes[2].NodeIndex)
                                        && !TheRoad.Instance.HavePoint(roadPoint.Point +
                                                                       new Vector2(-TheRoad.Instance.CellWidth, 0)))
                                    {
                                        point.Type = RoadPointType.CrossRight;
                                        break;
                                    }
                                // Road nodes 6–8 with no road cell at x+CellWidth.
                                if (roadPoint.Type != RoadPointType.CrossLR)
                                    if ((v == roadNodes[6].NodeIndex || v == roadNodes[7].NodeIndex || v == roadNodes[8].NodeIndex)
                                        && !TheRoad.Instance.HavePoint(roadPoint.Point +
                                                                       new Vector2(TheRoad.Instance.CellWidth, 0)))
                                    {
                                        point.Type = RoadPointType.CrossLeft;
                                        break;
                                    }


                                // Road nodes 0, 3 and 6 with no road cell at y−CellHeight. The
                                // check is skipped for CrossTB road cells.
                                if (roadPoint.Type != RoadPointType.CrossTB)
                                    if ((v == roadNodes[0].NodeIndex || v == roadNodes[3].NodeIndex || v == roadNodes[6].NodeIndex)
                                        && !TheRoad.Instance.HavePoint(roadPoint.Point -
                                                                       new Vector2(0, TheRoad.Instance.CellHeight)))
                                    {
                                        point.Type = RoadPointType.CrossTop;
                                        break;
                                    }
                                // Road nodes 2, 5 and 8 with no road cell at y+CellHeight.
                                if (roadPoint.Type != RoadPointType.CrossTB)
                                    if ((v == roadNodes[2].NodeIndex || v == roadNodes[5].NodeIndex || v == roadNodes[8].NodeIndex)
                                        && !TheRoad.Instance.HavePoint(roadPoint.Point +
                                                                       new Vector2(0, TheRoad.Instance.CellHeight)))
                                    {
                                        point.Type = RoadPointType.CrossBottom;
                                        break;
                                    }

                                // When no open side matches, the cell lies inside the road. It
                                // moves to the road's PathInside, leaves this path and loses its
                                // path tags.
                                TheRoad.Instance.PathInside.Add(point);
                                Delete(new[] {point});
                                DeleteTags(point);
                                break;
                            }
                }
            }
            else 
                base.ReCalPointTypes();
		}

        /// <summary>
        /// Subscribed to the background map click only while edit mode is on. A click on a free,
        /// available cell becomes the new CurrentPoint and is built by the coroutine.
        /// </summary>
        public void MapClickEdit(Vector2 worldPoint)
        {
            var pathPoint = new RoadPoint(GameCamera.instance.ScreenPointToNavCoord(worldPoint, null), this);
            if (pathPoint.IsAvailible() && !HavePoint(pathPoint.Point))
            {
                CurrentPoint = pathPoint;
                try
                {
                    StartCoroutine(AutomaticBuild());
                }catch(NullReferenceException ex) { }
            }
        }

        /// <summary>
        /// Hides the delete button on any click except a raycast hit on its first bubble.
        /// </summary>
        private void PreClick()
        {
            // Was the Transform clicked
            Ray ray = GameCamera.instance.camera.MouseRay();
            RaycastHit hit;
            // The ray reaches 500 units and tests only the clickable layer.
            if (!Physics.Raycast(ray, out hit, 500, (int)LayersManager.clickable) || hit.transform != DeleteButton.bubbles[0].transform)
                DeleteButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// A click on empty ground selects a path cell. If the selected cell can be deleted, its
        /// delete bubble is shown.
        /// </summary>
        private void MapClick(Transform obj)
        {
            // Clicks are handled only on the active player's turn and when click restrictions are
            // off.
            if (!Player.Active.IsCurrent()) return; 
            bool can = (GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks) == 0;
            if (!can) return;
            Ray ray = GameCamera.instance.camera.MouseRay();
            RaycastHit hit;
            // The click counts only when no object was clicked and nothing on the clickable layer
            // lies under the mouse.
            if (obj == null && !Physics.Raycast(ray, out hit, 500, (int)LayersManager.clickable))
            {
                SelectRoadPart();
                // Cells flagged NotDeleted never show the delete button. The road's delete button
                // is hidden so that only one is visible.
                if (CurrentPoint != null && !CurrentPoint.NotDeleted)
                {
                    TheRoad.Instance.DeleteButton.gameObject.SetActive(false);
                    DeleteButton.gameObject.SetActive(true);
                    DeleteButton.transform.position = new Vector3(CurrentPoint.PointToWorld.x, 2f, CurrentPoint.PointToWorld.y);
                    // The handler reads CurrentPoint when it runs, so one subscription serves
                    // every later selection. Confirming deletes the line through the current
                    // point.
                    if (!deleteHandlerAdded)
                    {
                        DeleteButton.bubbles[0].GetComponent<BubbleButton>().onClick += () =>
                        {
                            var w = WindowBase.Open<UIConfirmAction>();
                            w.Init(new UnityAction(() =>
                            {
                                StartCoroutine(Delete());
                                DeleteButton.gameObject.SetActive(false);
                            }),
                                new UnityAction(() => { DeleteButton.gameObject.SetActive(false); }), DeleteRoadTag);
                        };
                        deleteHandlerAdded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adds CurrentPoint to this path one frame later, then refreshes the price text and flags
        /// and rebuilds the mesh after another frame.
        /// </summary>
        protected override IEnumerator AutomaticBuild(List<GraphNode> disabledNodes = null)
        {
			// Waiting a frame lets the caller's current point settle before it is copied. A
			// cleared CurrentPoint ends the build.
			yield return null;
			if (CurrentPoint == null)
				yield break;
	        // The copy is owned by this path, so its position and node lookup use the path's grid.
	        var pathPoint = new RoadPoint(CurrentPoint,this);
	        if (!HavePoint(pathPoint.Point) && pathPoint.IsAvailible())
	        {
		        List<GraphNode> graphNodes = pathPoint.GetPointNodes();
		        if (graphNodes.Count != 0)
		        {
			        var pathNode = graphNodes.First(null);
			        // A non-zero tag on the first graph node means that something already tagged
			        // the node, so the new cell is marked as a crossing.
			        if (pathNode.Tag != 0)
			        {
				        pathPoint.IsCross = true;
			        }
		        }

		        base.AddPoint(pathPoint);
		        // In edit mode the crossing check runs a frame after the add. The cell is also
		        // recorded as unconfirmed so that it can be priced, confirmed or cancelled.
		        if (EditMode)
		        {
			        yield return null;
			        CheckCross(pathPoint);
			        UnconfirmedPoints.Add(pathPoint);
		        }
	        }
            GUIManager.Instance.GetWindow<UIRoadEditInterface>().UpdateText(GetPrice());
            RefreshFlags();
			yield return null;
			ReBuild(true);
        }

        /// <summary>
        /// Adds every waypoint of a pathfinding result as a path cell, yielding a frame per
        /// waypoint. Outside edit mode it confirms through the base class, with no charge and no
        /// handling of road crossings.
        /// </summary>
        private IEnumerator OnAfterPathFind(Pathfinding.Path p)
        {
			yield return null;
            // An empty result in edit mode falls back to the current point, so at least one cell
            // is tried.
            if (p.vectorPath.Count == 0 && EditMode)
                p.vectorPath.Add(CurrentPoint.PointToWorld3D);
            foreach (var worldPoint in p.vectorPath)
            {
                var pathPoint = new RoadPoint(worldPoint, this);
                if (!HavePoint(pathPoint.Point) && pathPoint.IsAvailible())
                {
                    List<GraphNode> graphNodes = pathPoint.GetPointNodes();
                    if (graphNodes.Count == 0)
                        continue;
                    var pathNode = graphNodes.First(null);
                    if (pathNode.Tag != 0)
                    {
                        pathPoint.IsCross = true;
                    }
                    
                    base.AddPoint(pathPoint);
                    if (EditMode)
                    {
						yield return null;
						CheckCross(pathPoint);
						UnconfirmedPoints.Add(pathPoint);
                    }
                }
                // Yielding per waypoint spreads long paths over several frames.
                yield return null;
            }
            if (!EditMode)
                base.ConfirmChanges(false);
            else
            {
                GUIManager.Instance.GetWindow<UIRoadEditInterface>().UpdateText(GetPrice());
                RefreshFlags();
            }
			yield return null;
			ReBuild(true);
        }

        /// <summary>
        /// The price is the number of unconfirmed cells that share no graph node with any road
        /// cell, times the pack price. For example, 5 unconfirmed cells with 2 on the road cost 3 ×
        /// price.
        /// </summary>
        protected override int GetPrice()
        {
            try
            {
                int p = 0;
                foreach (var point in UnconfirmedPoints)
                {
                    bool find = false;
                    foreach (var road in TheRoad.Instance.Points.Values)
                    {
                        if (road.NodesContainPoint(point))
                        {
                            find = true;
                            break;
                        }
                    }
                    if (!find)
                        p++;
                }
                return p * RoadBuilder.Pack.price;
            }
            catch (NullReferenceException ex)
            {
                // A null reference anywhere, such as a missing road or pack, makes the price 0.
                return 0;
            }
        }

		/// <summary>
		/// The world position is snapped to a cell and built by the coroutine, the default path for
		/// AddPoint.
		/// </summary>
		public void AddPoint(Vector3 worldPoint)
		{
			AddPoint(new RoadPoint(worldPoint, this));
		}

		/// <summary>
		/// Adds a cell only if it is available and not already present. With _automaticBuild the
		/// coroutine does the work. Otherwise the cell is added, tagged and rebuilt on this frame.
		/// </summary>
		public void AddPoint(RoadPoint newPoint, bool _automaticBuild = true)
		{
			if (newPoint.IsAvailible() && !HavePoint(newPoint.Point))
			{
			    CurrentPoint = newPoint;
				// The coroutine builds from CurrentPoint, which is set just above.
				if (_automaticBuild)
				    try
				    {
				        StartCoroutine(AutomaticBuild());
				    }
				    catch (NullReferenceException ex)
				    {
				    }
			    else
			    {
			        // A cell with no graph nodes under it is dropped. It has still become
			        // CurrentPoint.
			        List<GraphNode> graphNodes = newPoint.GetPointNodes();
			        if (graphNodes.Count == 0)
			            return;
			        var pathNode = graphNodes.First(null);
			        if (pathNode.Tag != 0)
			        {
			            newPoint.IsCross = true;
			        }
                    
			        base.AddPoint(newPoint);
			        if (EditMode)
			        {
			            CheckCross(newPoint);
			            UnconfirmedPoints.Add(newPoint);
			        }
					ReBuild(true);
					RefreshFlags();
			        GUIManager.Instance.GetWindow<UIRoadEditInterface>().UpdateText(GetPrice());
                }
			    // Adding the first cell outside edit mode opens the edit window, because
			    // CurrentPoint is now set.
			    if (!EditMode) EditModeOn();
			}
		}

	    /// <summary>
	    /// Removes all the given cells, then rebuilds the mesh once and not once per cell.
	    /// </summary>
	    public void Delete(IEnumerable<RoadPoint> points)
	    {
	        foreach (var p in points)
	        {
	            RemovePoint(p);
	        }
	        ReBuild(true);
	    }

        /// <summary>
        /// Removes the line of cells through CurrentPoint, which the delete confirmation calls.
        /// After each removal the road re-tags all its cells, so nodes that DeleteTags just reset
        /// can be tagged by the road again.
        /// </summary>
        public override IEnumerator Delete()
        {
            yield return null;
            foreach (var p in GetLine(CurrentPoint))
            {
                RemovePoint(p);
                DeleteTags(p);
                foreach (var point in TheRoad.Instance.Points.Values)
                {
                    TheRoad.Instance.SetTags(point);
                }
            }
            // Crossings are recomputed once the path cells are gone.
            if(TheRoad.Instance)
                TheRoad.Instance.RefreshCrosses();
            ReBuild(true);
        }

        /// <summary>
        /// Clears the path back to InitPoints. Tags are removed first, while the old cells are
        /// still in Points.
        /// </summary>
        public void DeleteAll()
	    {
	        CurrentPoint = null;
            foreach (var p in Points.Values)
	        {
	            DeleteTags(p);
            }
            if (TheRoad.Instance)
                TheRoad.Instance.RefreshCrosses();
            // Init restores the starting cells, and ReBuild redraws them.
            Init(InitPoints);
	        ReBuild(true);
        }
        /// <summary>
        /// Runs only when a current point exists. It routes map clicks to MapClickEdit, opens the
        /// edit window with confirm and cancel actions, and shows the flags.
        /// </summary>
        protected override void EditModeOn()
        {
            if (CurrentPoint != null)
            {
                WindowBackground.Instance.MapClick += MapClickEdit;

                var w = WindowBase.Open<UIRoadEditInterface>();
                w.Init(new UnityAction(() => { ConfirmChanges(); }), new UnityAction(CancelChanges));
                foreach (RoadFlagBase flag in Flags)
                {
                    flag.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Undoes EditModeOn: closes the window, unsubscribes the click handler and hides the
        /// flags.
        /// </summary>
        protected override void EditModeOff()
        {

            GUIManager.Instance.GetWindow<UIRoadEditInterface>().Close(false);
            WindowBackground.Instance.MapClick -= MapClickEdit;
            foreach (RoadFlagBase flag in Flags)
            {
                flag.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Finds the straight road cells that the new path cell overlaps and turns them into
        /// crossings. Each one is remembered in RoadCrossPoints, so a cancel can revert it.
        /// </summary>
        protected override void CheckCross(RoadPoint targetPoint)
        {
            if (TheRoad.Instance)
                foreach (var p in TheRoad.Instance.Points.Values)
                {
                    if (p.NodesContainPoint(targetPoint))
                    {
                        // The road cell counts only if its nodes overlap some road cell.
                        bool find = false;
                        foreach (var road in TheRoad.Instance.Points.Values)
                        {
                            if (p.NodesContainPoint(road))
                            {
                                find = true;
                                break;
                            }
                        }
                        // Only LineLR and LineUD cells that are not yet crossings change. The road
                        // mesh is rebuilt right away to show the change.
                        if (find && !p.IsCross)
                            if (p.Type == RoadPointType.LineLR || p.Type == RoadPointType.LineUD)
                            {
                                p.IsCross = true;
                                RoadCrossPoints.Add(p);
                                TheRoad.Instance.ReBuild(true);
                            }
                    }
                }
        }

        /// <summary>
        /// Only the first flag follows the current point.
        /// </summary>
        protected override void RefreshFlags()
        {
            Flags[0].MoveToDefault();
        }

        /// <summary>
        /// Charges for the unconfirmed cells that are off the road, then commits the crossings and
        /// ends edit mode. With forced set, the money check is skipped. TakeMoney receives a forced
        /// retry and CancelChanges as its callbacks.
        /// </summary>
        public override void ConfirmChanges(bool forced = false)
        {
            ReBuild(true);
            // Each unconfirmed cell adds 1 and takes it back if it overlaps a road cell. 4 cells
            // with 1 on the road give p = 3.
            var p = 0;
            foreach (var point in UnconfirmedPoints)
            {
                p++;
                if (TheRoad.Instance)
                foreach (var road in TheRoad.Instance.Points.Values)
                {
                    if (road.NodesContainPoint(point))
                    {
                        p--;
                        break;
                    }
                }
            }
            if (forced || RoadBuilder.TakeMoney(p, () => ConfirmChanges(true), CancelChanges))
            {
                // The crossings become permanent and are no longer tracked for a cancel.
                foreach (var p1 in RoadCrossPoints)
                {
                    p1.IsCross = true;
                }
                RoadCrossPoints.Clear();
                if (TheRoad.Instance)
                    TheRoad.Instance.RefreshCrosses();
                EditModeOff();
                base.ConfirmChanges();
            }
        }

        /// <summary>
        /// Clears the crossing flags set during this edit and rebuilds the road. It then lets the
        /// base class drop the unconfirmed cells and leaves edit mode.
        /// </summary>
        public override void CancelChanges()
        {
            foreach (var p1 in RoadCrossPoints)
            {
                p1.IsCross = false;
            }
            RoadCrossPoints.Clear();
            if (TheRoad.Instance)
            TheRoad.Instance.ReBuild(true);
            base.CancelChanges();
            EditModeOff();
			ReBuild(true);
        }

        /// <summary>
        /// True when one of the four orthogonal neighbour cells is in this path and overlaps no
        /// road cell. It is always false while there is no road or no road point collection.
        /// </summary>
        public override bool HaveNeiberhoods(RoadPoint pathPoint)
        {
            var roadNull = TheRoad.Instance == null || TheRoad.Instance.Points == null;
            if (roadNull)
                return false;
            {
                // PointAddress gives the dictionary key of the cell at x+CellWidth. The same test
                // repeats for x−CellWidth, y−CellHeight and y+CellHeight.
                string p = PointAddress(pathPoint.Point + new Vector2(CellWidth, 0));
                if (Points.ContainsKey(p) && !TheRoad.Instance.Points.Values.Any(road => road.NodesContainPoint(Points[p])))
                    return true;
                p = PointAddress(pathPoint.Point + new Vector2(-CellWidth, 0));
                if (Points.ContainsKey(p) && !TheRoad.Instance.Points.Values.Any(road => road.NodesContainPoint(Points[p])))
                    return true;
                p = PointAddress(pathPoint.Point + new Vector2(0, -CellHeight));
                if (Points.ContainsKey(p) && !TheRoad.Instance.Points.Values.Any(road => road.NodesContainPoint(Points[p])))
                    return true;
                p = PointAddress(pathPoint.Point + new Vector2(0, CellHeight));
                if (Points.ContainsKey(p) && !TheRoad.Instance.Points.Values.Any(road => road.NodesContainPoint(Points[p])))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Lists this path's cells plus the 3×3 block of cells around each road cell, ordered
        /// nearest first to currentPoint. A null point gives an empty list.
        /// </summary>
        protected override List<RoadPoint> GetSortedByDistancePoints(RoadPoint currentPoint)
        {
            if (currentPoint == null)
                return new List<RoadPoint>();
            var list = new List<RoadPoint>();
            list.AddRange(Points.Values);
            if (TheRoad.Instance && TheRoad.Instance.Points != null)
                foreach (var road in TheRoad.Instance.Points.Values)
                {
                    // Offsets −1, 0 and +1 cell on each axis. A road cell at world (10, 10) with
                    // CellWidth 1 adds cells from (9, 9) to (11, 11).
                    for (float x = -CellWidth; x <= CellWidth; x += CellWidth)
                        for (float z = -CellHeight; z <= CellHeight; z += CellHeight)
                        {
                            var worldPoint = new Vector3(road.PointToWorld.x + x, 0, road.PointToWorld.y + z);

                            list.Add(new RoadPoint(worldPoint, this));
                        }
                }

            // A bubble sort by distance to currentPoint. Equal distances keep their order.
            for (int i = 0; i < list.Count - 1; i++)
            for (int j = 0; j < list.Count - i - 1; j++)
                if (Vector2.Distance(list[j].Point, currentPoint.Point) > Vector2.Distance(list[j + 1].Point, currentPoint.Point))
                {
                    var swap = list[j];
                    list[j] = list[j + 1];
                    list[j + 1] = swap;
                }
            return list;
        }

        /// <summary>
        /// Tags a cell's node with 3 only when the cell covers exactly one node and that node is
        /// not tagged 2.
        /// </summary>
        public override void SetTags(RoadPoint pPoint)
        {
            var nodes = pPoint.GetPointNodes();
            if (nodes.Count == 1 && nodes[0].Tag != 2)
                nodes[0].Tag = 3;
        }

        /// <summary>
        /// Clears only the tag-3 marks that SetTags writes. Other tags stay.
        /// </summary>
        protected override void DeleteTags(RoadPoint roadPoint)
        {
            foreach (var node in roadPoint.GetPointNodes())
            {
                if (node.Tag == 3)
                    node.Tag = 0;
            }
        }

        /// <summary>
        /// Clears the path cells inside a house's disabled nodes and starts a new path at its
        /// entrance. The entrance is used if available. If not, the first walkable disabled node is
        /// used.
        /// </summary>
        public IEnumerator BuildPathForHouse(List<GraphNode> disabledNodes, Vector3 entrace)
        {
            yield return null;
            Delete(FindRoadInNodes(disabledNodes));
            var newPoint = new RoadPoint(entrace, this);
            // The fallback cell is not checked for availability again.
            if (!newPoint.IsAvailible())
            {
                foreach (var node in disabledNodes)
                {
                    if (node.Walkable)
                    {
                        newPoint = new RoadPoint((Vector3) node.position, this);
                        break;
                    }
                }
            }
            if (!HavePoint(newPoint.Point))
            {
                CurrentPoint = newPoint;
                try
                {
                    StartCoroutine(AutomaticBuild(disabledNodes));
                }
                catch (NullReferenceException ex)
                {
                }
            }
        }

        /// <summary>
        /// Unconfirmed cells are left out, so an edit still in progress is not saved.
        /// </summary>
        public JsonObject Serialize(Player player)
        {
            var points = Points.Values.ToList();
            foreach (var up in UnconfirmedPoints)
            {
                points.Remove(up);
            }
            return Serialize(points.ToArray(), "pathPoints");
        }

        /// <summary>
        /// Loaded cells tag their nodes again, because tags live on the graph and are not part of
        /// the saved data.
        /// </summary>
        public void Deserialize(Player player, JsonObject _data)
        {
            Deserialize(_data, "pathPoints");
            foreach (RoadPoint point in Points.Values)
            {
                SetTags(point);
            }
            DeleteButton.gameObject.SetActive(false);
			ReBuild(true);
        }
    }
}
