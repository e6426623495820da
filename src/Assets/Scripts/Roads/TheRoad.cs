/*
 * Manages the player's road network on a grid: placing and deleting road cells, tagging the
 * pathfinding graph nodes under each cell, and resolving overlaps with the separate Path network.
 * In normal play, clicks arrive through GameCamera events; they select a road part and offer a
 * delete button. While edit mode is on, clicks arrive through WindowBackground and add cells. New
 * cells collect in UnconfirmedPoints, and displaced path cells in PathInside, until ConfirmChanges
 * charges for them or CancelChanges restores them; EditModeOff then clears the edit state. Saved
 * data holds only confirmed cells, and loading re-tags every cell and re-marks path crossings.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mimenia.SDK.Road
{
    [ExecuteInEditMode]
    public class TheRoad : RoadBase
    {
        /// <summary>
        /// Set in Awake. The static GetNearestRoad helpers read cells through it, so they need a
        /// live instance.
        /// </summary>
        public static TheRoad Instance;

        /// <summary>
        /// Edit-mode markers. RefreshFlags addresses entries 0 and 1 directly, so at least two are
        /// expected.
        /// </summary>
        public RoadFlag[] Flags;

        public BubbleGroup DeleteButton;

        /// <summary>
        /// Graph nodes tagged as sidewalk. AddToSidewalk keeps the list free of duplicates and
        /// DeleteTags prunes it.
        /// </summary>
        private List<GraphNode> _sidewalkNodes;

        /// <summary>
        /// Path cells found lying inside newly placed road cells during the current edit.
        /// CheckCross removes them from the Path network, CancelChanges puts them back, and
        /// EditModeOff empties the list.
        /// </summary>
        [HideInInspector]
        public List<RoadPoint> PathInside = new List<RoadPoint>();

        #region Methods
        private void Awake()
        {
            Instance = this;
        }
        private void Start()
        {
            GameCamera.instance.preClick += PreClick;
            GameCamera.OnClick += MapClick;
            // Road data is saved and loaded under the "roadPoints" key through Serialize and
            // Deserialize.
            PlayerData.SerializationSubscribe<JsonObject>("roadPoints", Serialize, Deserialize);
        }

        /// <summary>
        /// Runs before each camera click and hides the delete button unless the ray hits its first
        /// bubble, so clicking anywhere else dismisses it.
        /// </summary>
        private void PreClick()
        {
            Ray mouseRay = GameCamera.instance.camera.MouseRay();
            RaycastHit hit;
            //if mouse raycast didn't hit click button
            if (!Physics.Raycast(mouseRay, out hit, 500, (int) LayersManager.clickable) || hit.transform != DeleteButton.bubbles[0].transform)
            {
                DeleteButton.gameObject.SetActive(false);
            }
        }

        void MapClick(Transform obj)
        {
            // Only the current player can select road parts, and only while click restrictions are
            // off.
            if (!Player.Active.IsCurrent())
            {
                return;
            }
            bool restristrictionsOff = (GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks) == 0;//If no restrictions
            if (!restristrictionsOff)
            {
                return;
            }
            Ray mouseRay = GameCamera.instance.camera.MouseRay();
            RaycastHit hit;
            // A road part is selected only when the click hit no object and no clickable collider
            // within 500 units.
            if (obj == null && !Physics.Raycast(mouseRay, out hit, 500, (int)LayersManager.clickable))
            {
                SelectRoadPart();
                // The delete button appears only for a selected cell whose NotDeleted flag is
                // false. It is placed 2 units above the cell's world position.
                if (CurrentPoint != null && !CurrentPoint.NotDeleted)
                {
                    DeleteButton.gameObject.SetActive(true);
                    DeleteButton.transform.position = new Vector3(CurrentPoint.PointToWorld.x, 2f, CurrentPoint.PointToWorld.y);
                    // Removing the handler before adding it keeps exactly one subscription,
                    // however many times the button is shown.
                    DeleteButton.bubbles[0].GetComponent<BubbleButton>().onClick -= OnDeleteButtonClick;
                    DeleteButton.bubbles[0].GetComponent<BubbleButton>().onClick += OnDeleteButtonClick;
                }
            }
        }
        /// <summary>
        /// Asks for confirmation with the DeleteRoadTag question. Confirming runs the Delete
        /// coroutine; cancelling only hides the delete button.
        /// </summary>
        private void OnDeleteButtonClick()
        {
            var window = WindowBase.Open<UIConfirmAction>();
            window.Init(() =>
            {
                StartCoroutine(Delete());
            },() =>
            {
                DeleteButton.gameObject.SetActive(false);
            }, DeleteRoadTag);
        }
        /// <summary>
        /// Edit-mode click handler. The screen point is converted into navigation coordinates, and
        /// when that cell is available and not yet part of the road, it becomes CurrentPoint and
        /// the automatic build starts.
        /// </summary>
        public void MapClickEdit(Vector2 worldPoint)
        {
            RoadPoint newRoadPoint = new RoadPoint(GameCamera.instance.ScreenPointToNavCoord(worldPoint), this);
            if (newRoadPoint.IsAvailible() && !HavePoint(newRoadPoint.Point))
            {
                CurrentPoint = newRoadPoint;
                // A NullReferenceException raised while starting the coroutine is caught and
                // ignored, and CurrentPoint stays set.
                try
                {
                    StartCoroutine(AutomaticBuild());
                }
                catch (NullReferenceException)
                {
                }
            }
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Cost of the pending edit: the number of unconfirmed cells times the road pack price. For
        /// example, 3 cells at price 10 cost 30.
        /// </summary>
        protected override int GetPrice()
        {
            return UnconfirmedPoints.Count * RoadBuilder.Pack.price;
        }
        /// <summary>
        /// Cells with exactly one orthogonal road neighbour, which are the open ends of road lines.
        /// An isolated cell (0 neighbours) and any cell inside a line (2 or more) are excluded.
        /// </summary>
        public List<RoadPoint> EndPoints
        {
            get
            {
                List<RoadPoint> endPoints = new List<RoadPoint>();
                foreach (RoadPoint roadPoint in Points.Values)
                {
                    int neibourCounter = 0;
                    if (HavePoint(roadPoint.Point + new Vector2(CellWidth, 0)))
                    {
                        neibourCounter++;
                    }
                    if (HavePoint(roadPoint.Point + new Vector2(-CellWidth, 0)))
                    {
                        neibourCounter++;
                    }
                    if (HavePoint(roadPoint.Point + new Vector2(0, -CellHeight)))
                    {
                        neibourCounter++;
                    }
                    if (HavePoint(roadPoint.Point + new Vector2(0, CellHeight)))
                    {
                        neibourCounter++;
                    }
                    if (neibourCounter == 1)
                    {
                        endPoints.Add(roadPoint);
                    }
                }
                return endPoints;
            }
        }
        /// <summary>
        /// Created lazily, so the getter never returns null unless null was assigned through the
        /// setter.
        /// </summary>
        public List<GraphNode> SidewalkNodes
        {
            get
            {
                if (_sidewalkNodes == null)
                {
                    _sidewalkNodes = new List<GraphNode>();
                }
                return _sidewalkNodes;
            }
            set { _sidewalkNodes = value; }
        }

        public static Vector3 GetNearestRoadPoint(GraphNode _node)
        {
            return GetNearestRoadPoint((Vector3) _node.position);
        }

        /// <summary>
        /// Returns the world position of the closest road cell, or the input point unchanged when
        /// the road has no cells.
        /// </summary>
        public static Vector3 GetNearestRoadPoint(Vector3 _point)
        {
            RoadPoint roadPoint = GetNearestRoad(_point);
            return (roadPoint != null) ? roadPoint.PointToWorld3D : _point;
        }

        public static RoadPoint GetNearestRoad(GraphNode _node)
        {
            return GetNearestRoad((Vector3) _node.position);
        }

        /// <summary>
        /// Scans every cell and compares squared distances in the XZ plane, which give the same
        /// order as real distances without square roots. Returns null when there are no cells; on
        /// equal distances the first cell found wins.
        /// </summary>
        public static RoadPoint GetNearestRoad(Vector3 _point)
        {
            Vector2 point2D = _point.xz();
            RoadPoint roadPoint = null;
            float shortestDistanceSqr = float.MaxValue;
            foreach (var temp in Instance.Points)
            {
                float distance = (temp.Value.PointToWorld - point2D).sqrMagnitude;
                if (distance < shortestDistanceSqr)
                {
                    roadPoint = temp.Value;
                    shortestDistanceSqr = distance;
                }
            }
            return roadPoint;
        }

        public void AddPoint(Vector3 worldPoint)
        {
            AddPoint(new RoadPoint(worldPoint, this));
        }
        /// <summary>
        /// Ignores cells that are unavailable or already on the road. With _automaticBuild the
        /// coroutine does the building. Otherwise the cell is added at once, checked for path
        /// crossings, marked unconfirmed so it is priced and can be cancelled, and the mesh, flags
        /// and price text are refreshed. In both cases edit mode is entered if it is off.
        /// </summary>
        public void AddPoint(RoadPoint roadPoint, bool _automaticBuild = true)
        {
            if (roadPoint.IsAvailible() && !HavePoint(roadPoint.Point))
            {
                CurrentPoint = roadPoint;
                if (_automaticBuild)
                {
                    try
                    {
                        StartCoroutine(AutomaticBuild());
                    }
                    catch (NullReferenceException)
                    {
                    }
                }
                else
                {
                    base.AddPoint(roadPoint);
                    CheckCross(roadPoint);
                    UnconfirmedPoints.Add(roadPoint);
                    ReBuild(true);
                    RefreshFlags();
                    GUIManager.Instance.GetWindow<UIRoadEditInterface>().UpdateText(GetPrice());
                }
                if (!EditMode)
                {
                    EditModeOn();
                }
            }
        }

        /// <summary>
        /// Waits one frame, then deletes the whole line containing CurrentPoint, as returned by
        /// GetLine.
        /// </summary>
        public override IEnumerator Delete()
        {
            yield return null;//for safety
            Delete(GetLine(CurrentPoint));
        }

        /// <summary>
        /// Clears the graph tags of each removed cell, then rebuilds this road and the Path network
        /// once for the whole batch.
        /// </summary>
        public void Delete(IEnumerable<RoadPoint> roadPoints)
        {
            foreach (RoadPoint temp in roadPoints)
            {
				RemovePoint(temp);
				DeleteTags(temp);
            }
            ReBuild(true);
            if (Path.Instance != null)
            {
                Path.Instance.ReBuild(true);
            }
        }
        /// <summary>
        /// Restores the initial layout. Cells not found in InitPoints, matched by grid position,
        /// lose their graph tags before the road is re-initialised from InitPoints.
        /// </summary>
        public void DeleteAll()
        {
            CurrentPoint = null;
            foreach (RoadPoint temp in Points.Values)
            {
                if (!InitPoints.Any(pp => pp.Point == temp.Point))
                {
                    DeleteTags(temp);
                }
            }
            Init(InitPoints);
            ReBuild(true);
        }

        #region EDIT MODE

        /// <summary>
        /// Edit mode starts only when a cell is selected. It routes background clicks to
        /// MapClickEdit and opens the edit window, whose confirm button calls ConfirmChanges
        /// unforced so that payment is requested.
        /// </summary>
        protected override void EditModeOn()
        {
            if (CurrentPoint != null)
            {
                WindowBackground.Instance.MapClick += MapClickEdit;
                var infoWindow = WindowBase.Open<UIRoadEditInterface>();
                infoWindow.Init(()=>
                {
                    ConfirmChanges(false);
                }, CancelChanges);
            }
        }
        /// <summary>
        /// Undoes EditModeOn and also empties PathInside, so CancelChanges must read that list
        /// before calling this.
        /// </summary>
        protected override void EditModeOff()
        {
            GUIManager.Instance.GetWindow<UIRoadEditInterface>().Close(false);
            WindowBackground.Instance.MapClick -= MapClickEdit;
            foreach (RoadFlag flag in Flags)
            {
                flag.gameObject.SetActive(false);
            }
            PathInside.Clear();


        }

        #endregion
        #region Private methods

        /// <summary>
        /// A cell that already touches the road shows only the first flag, at its centre. An
        /// unconnected cell shows every flag at its default position.
        /// </summary>
        protected override void RefreshFlags()
        {
            if (CurrentPoint == null)
            {
                return;
            }
            if (HaveNeiberhoods(CurrentPoint))
            {
                Flags[0].MoveToCenter();
                Flags[0].gameObject.SetActive(true);
                Flags[1].gameObject.SetActive(false);
            }
            else
            {
                foreach (RoadFlag flag in Flags)
                {
                    flag.gameObject.SetActive(true);
                    flag.MoveToDefault();
                }
            }
        }

        /// <summary>
        /// Each Path cell whose graph nodes overlap this road cell is marked, along with the road
        /// cell, as a crossing. The path cell is also queued in PathInside when its first node is
        /// the road cell's centre node (index 4) or the edge node facing an existing road
        /// neighbour: 1 for -x, 7 for +x, 3 for -y and 5 for +y. Path cells without nodes, and road
        /// cells with fewer than 9 nodes, are skipped.
        /// </summary>
        protected override void CheckCross(RoadPoint roadPoint)
        {
            if (Path.Instance != null)
            {
                foreach (RoadPoint pathPoint in Path.Instance.Points.Values)
                {
                    if (roadPoint.NodesContainPoint(pathPoint))
                    {
                        if (pathPoint.GetPointNodes().Count == 0)
                        {
                            continue;
                        }
                        if (roadPoint.GetPointNodes().Count < 9)
                        {
                            continue;
                        }
                        int firstNode = pathPoint.GetPointNodes().First().NodeIndex;
                            
                        if (firstNode == roadPoint.GetPointNodes()[4].NodeIndex)
                        {
                            PathInside.Add(pathPoint);
                        }
                        if (HavePoint(roadPoint.Point + new Vector2(-CellWidth, 0)) && firstNode == roadPoint.GetPointNodes()[1].NodeIndex)
                        {
                            PathInside.Add(pathPoint);
                        }
                        if (HavePoint(roadPoint.Point + new Vector2(CellWidth, 0)) && firstNode == roadPoint.GetPointNodes()[7].NodeIndex)
                        {
                            PathInside.Add(pathPoint);
                        }
                        if (HavePoint(roadPoint.Point + new Vector2(0, -CellHeight)) && firstNode == roadPoint.GetPointNodes()[3].NodeIndex)
                        {
                            PathInside.Add(pathPoint);
                        }
                        if (HavePoint(roadPoint.Point + new Vector2(0, CellHeight)) && firstNode == roadPoint.GetPointNodes()[5].NodeIndex)
                        {
                            PathInside.Add(pathPoint);
                        }
                        pathPoint.IsCross = true;
                        roadPoint.IsCross = true;
                    }
                }
                // The whole PathInside list is passed to Path on each call, including cells queued
                // by earlier calls during the same edit.
                Path.Instance.Delete(PathInside.ToArray());
            }
        }

        /// <summary>
        /// Rebuilds each cell's type as a sum of neighbour bits: +1 for a cell at +x, +2 at -x, +4
        /// at -y and +8 at +y. For example, a cell with neighbours on both x sides gets 1+2=3.
        /// Cells marked CrossRailway keep their type.
        /// </summary>
        protected override void ReCalPointTypes()
        {
            for (int i = 0; i < Points.Values.Count; i++)
            {
                RoadPoint point = Points.Values.ToArray()[i];
                if (point == null || point.Type == RoadPointType.CrossRailway)
                    continue;
                point.Type = RoadPointType.None;
                if (HavePoint(point.Point + new Vector2(CellWidth, 0)))
                {
                    point.Type += 1;
                }
                if (HavePoint(point.Point + new Vector2(-CellWidth, 0)))
                {
                    point.Type += 2;
                }
                if (HavePoint(point.Point + new Vector2(0, -CellHeight)))
                {
                    point.Type += 4;
                }
                if (HavePoint(point.Point + new Vector2(0, CellHeight)))
                {
                    point.Type += 8;
                }
                // Crossing cells are snapped to one of two crossing types. Horizontal lines, left
                // or right ends and isolated cells become CrossLR; vertical lines and top or
                // bottom ends become CrossTB. Any other shape keeps its computed type.
                if (point.IsCross)
                {
                    if (point.Type == RoadPointType.LineLR || point.Type == RoadPointType.Left || point.Type == RoadPointType.Right || point.Type == RoadPointType.None)
                    {
                        point.Type = RoadPointType.CrossLR;
                    }
                    if (point.Type == RoadPointType.LineUD || point.Type == RoadPointType.Bottom || point.Type == RoadPointType.Top)
                    {
                        point.Type = RoadPointType.CrossTB;
                    }
                }
            }
        }
        /// <summary>
        /// A node already tagged 3 keeps that tag; any other tag becomes 2. The list check stops a
        /// node shared by neighbouring cells from being listed twice.
        /// </summary>
        private void AddToSidewalk(GraphNode node)
        {
            if (node.Tag != 3)
            {
                node.Tag = 2;
            }
            if (!SidewalkNodes.Contains(node))
            {
                SidewalkNodes.Add(node);
            }
        }

        /// <summary>
        /// Works only on cells backed by 9 nodes, using the same index layout as CheckCross, and
        /// the corner nodes always become sidewalk. On a crossing, the centre gets tag 4 and the
        /// edge pairs get 4 or 1 depending on the crossing direction, then the method returns.
        /// Otherwise the centre gets tag 1, each edge facing a road neighbour gets tag 1, and each
        /// open edge becomes sidewalk.
        /// </summary>
        public override void SetTags(RoadPoint pPoint)
        {
            List<GraphNode> nodes = pPoint.GetPointNodes();
            if (nodes.Count == 9)
            {
                AddToSidewalk(nodes[0]);
                AddToSidewalk(nodes[2]);
                AddToSidewalk(nodes[6]);
                AddToSidewalk(nodes[8]);
                if (pPoint.IsCross)
                {
                    nodes[4].Tag = 4;
                    if (pPoint.Type == RoadPointType.CrossTB)
                    {
                        nodes[1].Tag = 4;
                        nodes[7].Tag = 4;
                        nodes[3].Tag = 1;
                        nodes[5].Tag = 1;
                    }
                    if (pPoint.Type == RoadPointType.CrossLR)
                    {
                        nodes[1].Tag = 1;
                        nodes[7].Tag = 1;
                        nodes[3].Tag = 4;
                        nodes[5].Tag = 4;
                    }
                    return;
                }
                nodes[4].Tag = 1;
                if (HavePoint(pPoint.Point + new Vector2(-CellWidth, 0)))
                {
                    nodes[1].Tag = 1;
                }
                else
                {
                    AddToSidewalk(nodes[1]);
                }
                if (HavePoint(pPoint.Point + new Vector2(CellWidth, 0)))
                {
                    nodes[7].Tag = 1;
                }
                else
                {
                    AddToSidewalk(nodes[7]);
                }
                if (HavePoint(pPoint.Point + new Vector2(0, -CellHeight)))
                {
                    nodes[3].Tag = 1;
                }
                else
                {
                    AddToSidewalk(nodes[3]);
                }
                if (HavePoint(pPoint.Point + new Vector2(0, CellHeight)))
                {
                    nodes[5].Tag = 1;
                }
                else
                {
                    AddToSidewalk(nodes[5]);
                }
            }
        }
        /// <summary>
        /// Resets every node of the cell to tag 0 and drops it from the sidewalk list. It then sets
        /// tag 3 on the first node of each overlapping Path cell, restoring a tag the reset may
        /// have cleared.
        /// </summary>
        protected override void DeleteTags(RoadPoint roadPoint)
        {
            List<GraphNode> nodes = roadPoint.GetPointNodes();
            foreach (GraphNode node in nodes)
            {
                if (SidewalkNodes.Contains(node))
                {
                    SidewalkNodes.Remove(node);
                }
                node.Tag = 0;
            }
            if (Path.Instance != null)
            {
                foreach (RoadPoint pathPoint in Path.Instance.Points.Values)
                {
                    if (roadPoint.NodesContainPoint(pathPoint))
                    {
                        pathPoint.GetPointNodes().First().Tag = 3;
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Clears IsCross on road cells that no longer overlap any Path cell, then rebuilds and
        /// re-tags every cell. The crossing check runs only when a Path exists, but the rebuild and
        /// re-tagging always run.
        /// </summary>
        public void RefreshCrosses()
        {
            if (Path.Instance != null)
                foreach (RoadPoint point in Points.Values)
                {
                    if (point.IsCross)
                    {
                        bool flag = false;
                        foreach (RoadPoint pathPoint in Path.Instance.Points.Values)
                        {
                            if (point.NodesContainPoint(pathPoint))
                            {
                                flag = true;
                                break;
                            }
                        }
                        point.IsCross = flag;
                    }
                }
            ReBuild(true);
            foreach (RoadPoint temp in Points.Values)
            {
                SetTags(temp);
            }
        }
        #endregion
        #region IRoad

        /// <summary>
        /// Unforced calls go through RoadBuilder.TakeMoney for the unconfirmed cells, which
        /// receives callbacks that either call this method forced or cancel the edit. When it
        /// returns true, or when the call is forced, the changes are committed and edit mode ends.
        /// </summary>
        public override void ConfirmChanges(bool forced = false)
        {
            if (forced || RoadBuilder.TakeMoney(UnconfirmedPoints.Count, () => ConfirmChanges(true), CancelChanges))
            {   
                base.ConfirmChanges(false);
                EditModeOff();
            }
        }
        /// <summary>
        /// Every path cell removed during the edit is added back to Path, and it is marked as a
        /// crossing if a remaining road cell still overlaps it. This loop must run before
        /// EditModeOff empties PathInside.
        /// </summary>
        public override void CancelChanges()
        {
            base.CancelChanges();
            foreach (RoadPoint point in PathInside)
            {
                ((RoadBase)Path.Instance).AddPoint(point);
                foreach (RoadPoint roadPoints in Points.Values)
                {
                    if (roadPoints.NodesContainPoint(point))
                    {
                        point.IsCross = true;
                        break;
                    }
                }
            }
            if (Path.Instance != null)
            {
                Path.Instance.ReBuild(true);
            }
            EditModeOff();
            ReBuild(true);
        }

        public JsonObject Serialize(Player player)
        {
            // Only confirmed cells are saved; cells pending from an unfinished edit are removed
            // from the copy.
            List<RoadPoint> temp = Points.Values.ToList();
            foreach (RoadPoint unconfirmedPoint in UnconfirmedPoints)
            {
                temp.Remove(unconfirmedPoint);
            }
            return Serialize(temp.ToArray(), "roadPoints");
        }

        /// <summary>
        /// Loads the cells and rebuilds the road. It then tags each cell and marks every
        /// overlapping Path cell as a crossing, hides the delete button, and rebuilds Path last.
        /// </summary>
        public void Deserialize(Player player, JsonObject _data)
        {
            base.Deserialize(_data, "roadPoints");
            ReBuild(true);
            foreach (RoadPoint temp in Points.Values)
            {
                SetTags(temp);
                if (Path.Instance != null)
                {
                    foreach (RoadPoint pathPoint in Path.Instance.Points.Values)
                    {
                        if (temp.NodesContainPoint(pathPoint))
                        {
                            pathPoint.IsCross = true;
                        }
                    }
                }
            }
            DeleteButton.gameObject.SetActive(false);
            if (Path.Instance != null)
            {
                Path.Instance.ReBuild(true);
            }
        }
        #endregion
    }
}
