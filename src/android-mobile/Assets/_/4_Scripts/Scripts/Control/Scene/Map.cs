/*
 * Keeps one scene-wide controller for the town map, which tracks the selected map object, moves
 * objects on the A* grid graph and records which grid nodes each object occupies. Selection and
 * drag flow through events from GameCamera. SelectMapObject subscribes the drag handlers,
 * OnTryObjectDrag starts a drag, and OnObjectDragProgress checks each cell with NodeIsAvailable.
 * Deselecting goes through DragAccept, which either confirms the drag or cancels it, and both
 * paths end in DragFinalize. NormalMode, TutorialMode and DragMode swap the static delegates on
 * MapObject and GameCamera, so the last mode entered decides how taps and long presses act.
 * Occupancy, penalties and the safety rings around objects are written onto grid nodes by
 * ApplyNavArea.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
public partial class Map : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before the component wakes and after it
    /// is destroyed.
    /// </summary>
    public static Map instance;
    public int width = 50;
    public int height = 50;
    public int GridSize = 12;
    protected MapObject currentMapObject;
    /// <summary>
    /// Reads GameCamera.instance on every access, so it always returns the camera singleton in
    /// place at that moment.
    /// </summary>
    protected GameCamera gameCamera { get { return GameCamera.instance; } }
    [HideInInspector]
    public Bounds sceneBounds;

    public static GridUpdateEventHandler onGridUpdate;
    public delegate void GridUpdateEventHandler(Vector3 center, int onGridUpdatewidth, int depth, float _angle);

    public enum MapControlMode { Normal, Tutorial, Drag }
    /// <summary>
    /// Only NormalMode, TutorialMode and DragMode assign this. Other code reads it to tell whether
    /// a selection is a drag.
    /// </summary>
    public MapControlMode currentMode { get; private set; }

    private Action OnDragConfirm;
    private Action OnDragCancel; 

    public event MapObjectEventHandler onObjectSelect;
    public event MapObjectEventHandler onObjectDeselect;
    public delegate void MapObjectEventHandler(MapObject mapObject);

    public delegate void CancelDelegate(ref bool isAllowed, bool _failedToAccept);
    public delegate void ConfirmationDelegate(ref bool isAllowed);
    public delegate void DargEndDelegate(ref bool _showConfirm);

    public static event ConfirmationDelegate BeforeDragConfirm;
    public static event CancelDelegate BeforeDragCancel;
    public static event DargEndDelegate BeforeDragEnd;


    /// <summary>
    /// Returns the selected object only while in Drag mode. In other modes it returns null even
    /// when an object is selected.
    /// </summary>
    public MapObject CurrenltyDragged
    {
        get
        {
            if (currentMode == MapControlMode.Drag)
            {
                return currentMapObject;
            }
            return null;
        }
    }

    #region Walkability
    public const uint basePenalty = 0;
    /// <summary>
    /// Direction indexes for the four sides of the perimeter walk in ApplyNavArea and
    /// GetSafetyNodes. They are used with the grid graph's neighbour offset tables.
    /// </summary>
    static int[] dirs = new int[] { 1, 2, 3, 0 };
    /// <summary>
    /// For each side, this holds the direction one step back from the walking direction, which is
    /// (d+3)%4. With dirs {1,2,3,0} it works out to {0,1,2,3}.
    /// </summary>
    static int[] side = new int[] {
         (dirs[0]+3) % 4,
         (dirs[1]+3) % 4,
         (dirs[2]+3) % 4,
         (dirs[3]+3) % 4
         };
    /// <summary>
    /// Scratch array of side lengths that ApplyNavArea and GetSafetyNodes overwrite on every call.
    /// </summary>
    static int[] steps = new int[4];

    #endregion


    void Awake()
    {
        instance = this;

        // When a window closes, highlights are hidden one frame later. If a window opens before
        // then, the pending hide is cancelled.
        Mimenia.SDK.GUI.GUIManager.OnWindowClosed += TimeoutDeselect;
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened += CancelDeselect;
        GameCamera.instance.onDragEnd += onDragEnd;

        Player.OnBeforeLoad += Reset;
    }

    void Reset(Player _player, bool _isFirstLoad)
    {
        // The current player's first load is the only load that keeps drag and selection state.
        // Every other load cancels the drag, deselects and wipes the grid occupancy.
        if (_player.IsCurrent() && _isFirstLoad) return;

        DragCancel();
        DeselectCurrentMapObject(null);
        Clear();
    }

    /// <summary>
    /// Handle to the pending Deselection coroutine. It is null when nothing is queued, and this
    /// keeps more than one from being started.
    /// </summary>
    Coroutine deselectRoutione = null;

    void CancelDeselect(Mimenia.SDK.GUI.WindowBase _windowBase)
    {
        if (deselectRoutione != null)
        {
            StopCoroutine(deselectRoutione);
            deselectRoutione = null;
        }
    }

    void TimeoutDeselect(Mimenia.SDK.GUI.WindowBase _windowBase)
    {
        if (deselectRoutione != null) return;

        // If any window is still open, the highlights stay visible.
        if (Mimenia.SDK.GUI.GUIManager.Instance.AnyWindowsOpened(true, false)) return;
        deselectRoutione = StartCoroutine(Deselection());
    }

    /// <summary>
    /// Waits one frame, then hides both highlights and clears the handle so that another close can
    /// queue a new hide.
    /// </summary>
    IEnumerator Deselection()
    {
        yield return null;
        SelectionHighlight.instance.Hide();
        RoadHighlight.instance.Hide();
        deselectRoutione = null;
    }

    public static bool isInitialized = false;
    /// <summary>
    /// InitNav runs one frame after Start begins. The grid is filled from the town's objects one
    /// frame after that, after the mode is set to Normal.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;
        InitNav();

        yield return null;
        isInitialized = true;
        NormalMode();
        ApplyTownUnitsToGrid();
    }

    #region Init

    /// <summary>
    /// Колайдер в 3д прибивается к пути
    /// </summary>
    public BoxCollider MapBorders;

    public void InitNav()
    {
        // Unity Bounds extents are half sizes. Setting them to the node counts makes sceneBounds
        // span twice the graph's Width and Depth around the graph centre.
        GridGraph gg = AstarPath.active.astarData.graphs[0] as GridGraph;
        sceneBounds = new Bounds();
        sceneBounds.extents = new Vector3(gg.Width, 1, gg.Depth);
        sceneBounds.center = (Vector3)gg.center;

        if (MapBorders != null)
        {
            // Moves the transform onto the collider's world centre and then zeroes the local
            // centre. After this, transform.position is the border box centre.
            MapBorders.transform.position = MapBorders.transform.TransformPoint(MapBorders.center);
            MapBorders.center = Vector3.zero;
        }

        float angle = 0;
        Bounds newBounds;
        if (MapBorders != null)
        {
            // The border box is given to listeners as an axis-aligned box plus its Y rotation.
            // Without MapBorders, the graph bounds are used with angle 0.
            newBounds = new Bounds(MapBorders.transform.position, MapBorders.size);
            angle = MapBorders.transform.rotation.eulerAngles.y;
        }
        else newBounds = sceneBounds;

        // Sizes are truncated to ints. For example, a box 40.7 wide reports a width of 40.
        if (onGridUpdate != null) onGridUpdate(newBounds.center, (int)newBounds.size.x, (int)newBounds.size.z, angle);

        if(onBorderApplied != null) onBorderApplied(MapBorders);
    }

    public static event System.Action<BoxCollider> onBorderApplied;


    void OnDestroy()
    {
        instance = null;

        Mimenia.SDK.GUI.GUIManager.OnWindowClosed -= TimeoutDeselect;
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened -= CancelDeselect;
        if (GameCamera.instance != null)
            GameCamera.instance.onDragEnd -= onDragEnd;
        // OnMapClick is only subscribed by SelectMapObject. It is removed here as well, in case an
        // object is still selected when the map is destroyed.
        GameCamera.OnClick -= OnMapClick;

        Player.OnBeforeLoad -= Reset;
    }

    #endregion

    #region Mapobject manage

    /// <summary>
    /// Any previous object is deselected with _forced true, so listeners cannot block a switch of
    /// selection. Drag events are wired only for draggable objects.
    /// </summary>
    public virtual void SelectMapObject(MapObject mapObject)
    {
        if (currentMapObject)
        {
            DeselectCurrentMapObject(null, true);
        }

        if (onObjectSelect != null) onObjectSelect(mapObject);
        if (mapObject.Draggable)
        {
            // These handlers stay attached until DeselectCurrentMapObject removes them.
            gameCamera.onTryObjectDrag += OnTryObjectDrag;
            gameCamera.onDragCellProgress += OnObjectDragProgress;
            gameCamera.onDragEnd += OnObjectDragEnd;
            GameCamera.OnClick += OnMapClick;
        }

        currentMapObject = mapObject;
        ShowBubble(currentMapObject);
    }

    public void DeselectCurrentMapObject(Transform _target)
    {
        DeselectCurrentMapObject(_target, false);
    }

    private void OnMapClick(Transform _target)
    {
        // When the camera blocks clicks, a tap on the map keeps the selection.
        if ((GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks) != 0) return;
        DeselectCurrentMapObject(_target, true);
    }

    /// <summary>
    /// Returns without doing anything when the tap target is the selected object or one of its
    /// children. A drag in progress must pass DragAccept first, and if that returns false the
    /// object stays selected.
    /// </summary>
    public virtual void DeselectCurrentMapObject(Transform _target, bool _forced)
    {
        if (!currentMapObject)
            return;
        if (_target != null)
        {
            if (_target == currentMapObject.transform || _target.IsChildOf(currentMapObject.transform))
                return;
        }

        GameCamera.instance.BreakLongPress();
        // DragAccept can show a confirm bubble and return false. In that case the deselection is
        // abandoned and the event wiring is kept.
        if (!DragAccept(_forced)) return;

        if (currentMapObject)
        {
            currentMapObject.Deselect();
        }
        if (onObjectDeselect != null) onObjectDeselect(currentMapObject);

        gameCamera.onTryObjectDrag -= OnTryObjectDrag;
        gameCamera.onDragCellProgress -= OnObjectDragProgress;
        gameCamera.onDragEnd -= OnObjectDragEnd;
        GameCamera.OnClick -= DeselectCurrentMapObject;
        GameCamera.OnClick -= OnMapClick;
        // Every camera subscription is removed before the reference is cleared, so the next
        // SelectMapObject starts without them.
        currentMapObject = null;
    }


    #endregion

    #region Object managment on nav grid

    protected void Clear()
    {
        // Resets every node of the graph, not only those inside sceneBounds. After this, nothing
        // on the grid is registered as occupied.
        GridGraph gg = AstarPath.active.astarData.gridGraph;

        foreach (GridNode node in gg.nodes)
        {
            node.mapObject = null;
            node.Penalty = 0;
        }
    }
    
    /// <summary>
    /// Rebuilds occupancy inside sceneBounds from MapObject.objectList. Objects other than exeption
    /// pass _override true, so later objects in the list overwrite cells claimed earlier. exeption
    /// only takes cells still free when it is reached.
    /// </summary>
    protected void ApplyTownUnitsToGrid(MapObject exeption = null)
    {
        if (AstarPath.active == null || AstarPath.active.astarData == null)
        {
            Debug.LogError("AstarPath is inactive");
            return;
        }

        GridGraph gg = AstarPath.active.astarData.gridGraph;
        if (gg == null)
        {
            Debug.LogError("No GripGraph found for AstarPath");
            return;
        }

        List<GraphNode> nodes = gg.GetNodesInArea(sceneBounds);
        if (nodes == null || nodes.Count == 0)
        {
            Debug.LogError("No nodes found.");
            return;
        }

        // clear grid
        foreach (GraphNode node in nodes)
        {
            node.mapObject = null;
            node.Penalty = 0;
        }

        foreach (MapObject mapObject in MapObject.objectList)
        {
            MapObject.Type type = mapObject.ObjectType;

            // Yard units and free walkers are skipped here. ApplyNavArea changes the grid for them
            // only when _forceClear is set.
            if (type == MapObject.Type.YardUnit || type == MapObject.Type.FreeWalker)
            {
                continue;
            }

            ApplyNavArea(mapObject.BoundingBoxCeiled, mapObject, exeption != mapObject);
        }
    }
    
    /// <summary>
    /// Tests whether the object would fit at _position without moving it. For example, a 3×2 object
    /// must map to exactly 6 nodes, and fewer means part of it is off the graph. Every node must
    /// also pass NodeIsAvailable.
    /// </summary>
    public static bool CheckFreeSpace(MapObject _object, Vector3 _position)
    {
        EntityView view = _object.data.Entity.ViewObject;
        if (view == null) return false;

        GridGraph gg = AstarPath.active.astarData.gridGraph;
        List<GraphNode> nodes = gg.GetNodesInArea(_object.BoundingBoxCeiledFor(_position));

        bool allow = true;

        if ((int)_object.MapSize.x * (int)_object.MapSize.z != nodes.Count)
            allow = false;
        else
        {
            foreach (GraphNode node in nodes)
                if (!NodeIsAvailable(_object, node))
                {
                    allow = false;
                    break;
                }
        }

        return allow;
    }

    #endregion

    #region Drag

    /// <summary>
    /// Camera callback form. It replaces the camera's dragged transform only when this map takes
    /// the drag, and otherwise leaves the camera's own choice alone.
    /// </summary>
    protected void OnTryObjectDrag(ref Transform _draggedObject)
    {
        Transform result = OnTryObjectDrag(false);
        if (result != null) _draggedObject = result;
    }
    /// <summary>
    /// Returns the selected transform only in Drag mode. If _noRaycast is false, the object must
    /// also be among the objects under the screen point.
    /// </summary>
    protected Transform OnTryObjectDrag(bool _noRaycast)
    {
        if (currentMapObject == null || currentMode != MapControlMode.Drag)
            return null;

        // When the active player is not the current one, the transform is returned without
        // starting a drag or touching the grid.
        if (!Player.Active.IsCurrent())
            return currentMapObject.transform;

        EntityBuilder builder = currentMapObject.data.Entity as EntityBuilder;
        EntityCategory cat = builder != null ? builder.Entity.Category : currentMapObject.data.Entity.EntityData.Category;
        if (cat != EntityCategory.Fence)
        {
            // Fences never register grid cells here. Other objects re-register their ceiled bounds
            // before the move so that their own old cells are released.
            ApplyNavArea(CurrenltyDragged.BoundingBoxCeiled, CurrenltyDragged);
        }

        if (_noRaycast)
        {
            _OnTryObjectDrag();
            return currentMapObject.transform;
        }

        GameObject[] objs = GameCamera.instance.GetScreenPointObjects(0);
        for (int i = 0; i < objs.Length; ++i)
        {
            if (objs[i] == currentMapObject.gameObject)
            {
                _OnTryObjectDrag();
                return currentMapObject.transform;
            }
        }

        return null;
    }

    /// <summary>
    /// The first call of a drag records the start position as both objectOrigin and
    /// lastAllowedPoint. Later calls only revalidate.
    /// </summary>
    private void _OnTryObjectDrag()
    {
        if (!dragInProgress)
        {
            objectOrigin = lastAllowedPoint = currentMapObject.transform.position;
            dragInProgress = true;
        }

        OnObjectDragProgress();
    }

    /// <summary>
    /// Position restored by DragCancel. DragAccept may overwrite it with lastAllowedPoint before
    /// cancelling.
    /// </summary>
    Vector3 objectOrigin;
    /// <summary>
    /// Last position where OnObjectDragProgress found every cell valid.
    /// </summary>
    Vector3 lastAllowedPoint;
    /// <summary>
    /// Result of the latest OnObjectDragProgress check, which DragAccept reads.
    /// </summary>
    bool allow;
    bool dragInProgress;
    /// <summary>
    /// Transforms that carry decoration bonus bubbles while a house is dragged. It is null when
    /// none are shown, and that is what triggers the hint bubble.
    /// </summary>
    List<Transform> bonusBubbles;

    /// <summary>
    /// Checks the object's current cells, updates the collision highlight and the "allow" flag, and
    /// returns it.
    /// </summary>
    protected bool OnObjectDragProgress()
    {
        if (currentMapObject == null || currentMapObject.data == null)
        {
            return false;
        }

        GridGraph gg = AstarPath.active.astarData.gridGraph;
        List<GraphNode> nodes = gg.GetNodesInArea(currentMapObject.BoundingBoxCeiled);

        EntityBuilder builder = currentMapObject.data.Entity as EntityBuilder;
        EntityCategory cat = builder != null ? builder.Entity.Category : currentMapObject.data.Entity.EntityData.Category;
        // Factories, yards and houses ask CollisionHighlight for its smart collision display.
        bool SmartCollisionCheck = cat == EntityCategory.Factory || cat == EntityCategory.Yard || cat == EntityCategory.House;
        CollisionHighlight.instance.ShowCollisions(currentMapObject, nodes, SmartCollisionCheck);

        allow = true;
        if ((int)currentMapObject.MapSize.x * (int)currentMapObject.MapSize.z != nodes.Count)
            allow = false;
        else
        {
            foreach (GraphNode node in nodes)
                if (!NodeIsAvailable(currentMapObject, node))
                {
                    allow = false;
                    break;
                }

            // A decoration must also not cross a house fence.
            if (cat == EntityCategory.Decoration)
            {
                allow = allow && !HouseFenceBuilder.Instance.CheckCrossFence(currentMapObject);
            }
        }

        if (allow)
        {
            lastAllowedPoint = currentMapObject.transform.position;
        }

        if (!allow)
        {
            SoaringText.instance.Init(Language.Get("DragNotAllowed"));
            SelectionHighlight.instance.Hide();
        }
        else
        {
            if (cat != EntityCategory.Fence)
            {
                // While dragging, valid cells are claimed without override. Cells held by other
                // objects stay theirs, and this object's previous cells are released.
                ApplyNavArea(currentMapObject.BoundingBoxCeiled, currentMapObject, false, false);
            }
            else
            {
                // A fence is tied to the house under its first cell, or to the house whose safety
                // ring contains that cell. The highlight covers the house plus one cell on each
                // side, for example 4×4 for a 2×2 house.
                MapObject house = nodes.First().mapObject;
                if (house == null || house.data.Entity.EntityData.Category != EntityCategory.House)
                    house = nodes.First().GetMapObjectBySafetyNode(EntityCategory.House);
                if (house != null)
                    SelectionHighlight.instance.ShowHighlight(house.transform.position, new Vector2(house.MapSize.x + 2, house.MapSize.z + 2));
            }
            SoaringText.instance.Hide();
        }

        if (cat == EntityCategory.House)
        {
            HouseFenceBuilder.Instance.DragFence(currentMapObject.data.Entity.ID);
            // The hint bubble appears on the first progress step of a house drag, while
            // bonusBubbles is still null. After that the bonus bubbles are rebuilt at every step.
            if (bonusBubbles == null)
                Bubbles.ShowCustom(currentMapObject.BubbleNode, "hint", Bubbles.BHint(currentMapObject.View));
            HideBonusBubble(bonusBubbles);
            float bonus = 0;
            bonusBubbles = ShowDecorBonus(currentMapObject.data, ref bonus);
        }

        return allow;
    }

    private bool DragAccept() { return DragAccept(false); }
    /// <summary>
    /// Returns true when the selection may be dropped. An invalid position is first moved to free
    /// space if FindFreeSpace finds any; if not, the drag is cancelled. A valid position is
    /// committed. Listeners can veto either path unless _forced is set.
    /// </summary>
    private bool DragAccept(bool _forced)
    {
        if (!dragInProgress || currentMapObject == null)
        {
            return true;
        }

        if (!allow && currentMapObject != null)
        {
            Vector3 finalPos = currentMapObject.transform.position;
            allow = FindFreeSpace(currentMapObject, finalPos, out finalPos);
            if (allow)
                currentMapObject.transform.position = finalPos;
        }

        bool isAllowed = true;

        if (!allow && currentMapObject != null)
        {
            if (BeforeDragCancel != null)
                BeforeDragCancel(ref isAllowed, true);

            // A veto of a failed drag leaves the object in place and shows a confirm bubble whose
            // action is DragCancel.
            if (!isAllowed && !_forced)
            {
                Bubbles.ShowConfirm(currentMapObject.BubbleNode, DragCancel);
                return false;
            }

            // A failed drag goes back to the last valid position seen, not to where the drag
            // began. DragCancel raises BeforeDragCancel again, this time with _failedToAccept
            // false.
            objectOrigin = lastAllowedPoint;

            DragCancel(_forced);
            return true;
        }

        //test whether you allowed to confirm dragging
        if (BeforeDragConfirm != null)
            BeforeDragConfirm(ref isAllowed);

        if (!isAllowed && !_forced)
            return false;

        DragFinalize();

        // The confirm callback runs after DragFinalize. Both callbacks are cleared so that a later
        // drag cannot fire them.
        Extensions.Execute(OnDragConfirm);
        OnDragConfirm = null;
        OnDragCancel = null;
        return true;
    }
    
    private void DragCancel() { DragCancel(false); }
    /// <summary>
    /// Does nothing unless a drag is in progress. Unless forced, a veto from BeforeDragCancel
    /// leaves the object where it is.
    /// </summary>
    private void DragCancel(bool _forced)
    {
        if (!dragInProgress)
            return;

        bool isAllowed = true;

        if (BeforeDragCancel != null)
            BeforeDragCancel(ref isAllowed, false);

        if (!isAllowed && !_forced)
            return;

        if (currentMapObject != null)
        {
            currentMapObject.transform.position = objectOrigin;
        }

        DragFinalize();
        
        Extensions.Execute(OnDragCancel);
        OnDragConfirm = null;
        OnDragCancel = null;
    }

    /// <summary>
    /// Writes the final cells with _override true, rebuilds the fence, clears dragInProgress and
    /// returns to Normal mode. The re-entrant DragAccept calls from NormalMode and
    /// DeselectCurrentMapObject then return true at once, because dragInProgress is already false.
    /// </summary>
    protected void DragFinalize()
    {
        if (CollisionHighlight.instance)
        {
            CollisionHighlight.instance.HideCollisions();
        }

        SoaringText.instance.Hide();

        // Captured first because DeselectCurrentMapObject below sets currentMapObject to null
        // before OnDragFinalize is raised.
        MapObject draggedObj = currentMapObject;
        if (currentMapObject != null)
        {
            HideBubble();
            if (dragInProgress)
            {
                EntityBuilder builder = currentMapObject.data.Entity as EntityBuilder;
                EntityCategory cat = builder != null ? builder.Entity.Category : currentMapObject.data.Entity.EntityData.Category;
                if (cat != EntityCategory.Fence)
                    ApplyNavArea(currentMapObject.BoundingBoxCeiled, currentMapObject, true, false);
            }

            HouseFenceBuilder.Instance.ReBuild(currentMapObject.data.Entity.ID);
            dragInProgress = false;


            if (currentMode == MapControlMode.Drag)
            {
                NormalMode();
                DeselectCurrentMapObject(null);
            }
        }

        Extensions.Execute<MapObject>(OnDragFinalize, draggedObj);
    }

    /// <summary>
    /// Only forwards the camera's drag end to OnDragEnd listeners, along with the selected object.
    /// </summary>
    protected void OnObjectDragEnd()
    {
        Extensions.Execute<MapObject>(OnDragEnd, currentMapObject);
    }
    #endregion

    public static event System.Action<MapObject> OnDragEnd;
    /// <summary>
    /// Событие вызывается и при отмене и при подтвредении передвижения
    /// </summary>
    public static event System.Action<MapObject> OnDragFinalize;
    public static event System.Action<MapObject> OnApplyNavArea;
    

    #region GUI
    /// <summary>
    /// Only in Drag mode does this show collisions. It uses the unceiled BoundingBox, and takes the
    /// category from the EntityView when one is present.
    /// </summary>
    private void ShowBubble(MapObject mapObject)
    {
        if (mapObject == null) return;
        if (currentMode == MapControlMode.Drag)
        {
            GridGraph gg = AstarPath.active.astarData.gridGraph;
            List<GraphNode> nodes = gg.GetNodesInArea(mapObject.BoundingBox);

            EntityView ev = mapObject.GetComponent<EntityView>();
            bool SmartCollisionCheck = false;
            if (ev != null && ev.Entity != null && ev.Entity.EntityData != null)
            {
                EntityCategory cat = ev.Entity.EntityData.Category;
                SmartCollisionCheck = cat == EntityCategory.Factory || cat == EntityCategory.Yard || cat == EntityCategory.House;
            }

            CollisionHighlight.instance.ShowCollisions(mapObject, nodes, SmartCollisionCheck);
        }
    }

    /// <summary>
    /// Resetting bonusBubbles to null lets the next house drag show its hint bubble again.
    /// </summary>
    private void HideBubble()
    {
        if (currentMapObject != null)
        {
            Bubbles.HideConfirm(currentMapObject.BubbleNode);
        }
        HideBonusBubble(bonusBubbles);
        bonusBubbles = null;
    }

    /// <summary>
    /// Removes the four corner nodes of a square list of nodes. For 9 nodes, xmax is 3 and removals
    /// at 8, 6, 2 and 0 leave nodes 1, 3, 4, 5 and 7.
    /// </summary>
    protected void CutCorners(List<GraphNode> nodes)
    {
        if (nodes == null || nodes.Count == 0)
        {
            return;
        }

        int xmax = (int)Mathf.Sqrt(nodes.Count);

        // north east
        nodes.RemoveAt(nodes.Count - 1);
        // north west
        nodes.RemoveAt(nodes.Count - xmax + 1);
        // south east
        nodes.RemoveAt(xmax - 1);
        // south west
        nodes.RemoveAt(0);
    }
    #endregion

    #region Modes
    public void NormalMode()
    {
        // The mode is set before DragAccept, so a drag in progress is committed or cancelled under
        // Normal mode.
        currentMode = MapControlMode.Normal;
        DragAccept();

        MapObject.onMapObjectSelect = delegate (MapObject mapObject)
        {
            return true;
        };

        // In Normal mode, a long press on an object enters Drag mode with no callbacks and selects
        // the object, which starts a drag.
        MapObject.onMapObjectLongPress = delegate (MapObject mapObject)
        {
            DragMode(null, null);
            SelectMapObject(mapObject);

            return true;
        };

        SetupBuildingLongPress();

        GameCamera.instance.onEmptySpaceClick = delegate ()
        {
            SelectionHighlight.instance.Hide();
            RoadHighlight.instance.Hide();
        };

        GameCamera.instance.onScroll = delegate ()
        {
            SelectionHighlight.instance.Hide();
            RoadHighlight.instance.Hide();
        };

    }

    /// <summary>
    /// Taps and long presses are accepted but do nothing, the camera's long-press handlers are
    /// removed, and empty taps do nothing. onScroll keeps whatever it had before.
    /// </summary>
    public void TutorialMode()
    {
        currentMode = MapControlMode.Tutorial;
        MapObject.onMapObjectSelect = delegate (MapObject mapObject)
        {
            return true;
        };

        MapObject.onMapObjectLongPress = delegate (MapObject mapObject)
        {
            return true;
        };

        GameCamera.instance.onLongPressStart = null;
        GameCamera.instance.onLongPressCharging = null;
        GameCamera.instance.onLongPressBreak = null;

        GameCamera.instance.onEmptySpaceClick = delegate ()
        {

        };
    }

    /// <summary>
    /// DragMode runs before SelectMapObject, so ShowBubble already sees Drag mode. The object is
    /// snapped to the grid before OnTryObjectDrag(true) records its origin, and that call skips the
    /// screen-point check.
    /// </summary>
    public void StartDrag(MapObject _object, System.Action _onDragConfirm = null, System.Action _onDragCancel = null)
    {
        if (_object != currentMapObject)
            DeselectCurrentMapObject(null, true);

        DragMode(_onDragConfirm, _onDragCancel);

        SelectMapObject(_object);
        SnapToNavGrid(_object);

        OnTryObjectDrag(true);

        GameCamera.instance.GrabMapObject(_object);

        _object.Select();
    }

    /// <summary>
    /// Time when Drag mode was entered, read by onDragEnd. It is -1 after the first drag end.
    /// </summary>
    float DragModeTimer = 0;

    public void DragMode(System.Action _onDragConfirm = null, System.Action _onDragCancel = null)
    {
        currentMode = MapControlMode.Drag;

        OnDragConfirm = _onDragConfirm;
        OnDragCancel = _onDragCancel;
        DragModeTimer = Time.time;

        ShowBubble(currentMapObject);

        // In Drag mode, tapping another object moves the selection to it. Returning false tells
        // MapObject not to run its own handling.
        MapObject.onMapObjectSelect = delegate (MapObject mapObject)
        {
            SelectMapObject(mapObject);
            return false;
        };

        MapObject.onMapObjectLongPress = delegate (MapObject mapObject)
        {
            return false;
        };

        GameCamera.instance.onLongPressStart = null;
        GameCamera.instance.onLongPressCharging = null;
        GameCamera.instance.onLongPressBreak = null;

        // Tapping empty space leaves Drag mode, and NormalMode's DragAccept commits or cancels the
        // drag before deselecting.
        GameCamera.instance.onEmptySpaceClick = delegate ()
        {
            NormalMode();
            DeselectCurrentMapObject(null);
        };
    }
    #endregion

    /// <summary>
    /// Nodes are stored row by row, with index x + y*Width. Coordinates outside the graph give
    /// null, which lets the perimeter walk run past the edges.
    /// </summary>
    private static GridNode GetNode(GridGraph _gg, int x, int y)
    {
        if (x < 0 || x >= _gg.Width || y < 0 || y >= _gg.Depth)
            return null;

        return _gg.nodes[x + y * _gg.Width];
    }

    /// <summary>
    /// Registers mapObject on the nodes inside bounds. It first releases the nodes the object held
    /// before. It then claims free nodes, or all of them when _override is set. For
    /// NormalWithSafety objects it then rebuilds the ring of safety nodes around the occupied
    /// cells. If mapObject is null, the nodes are claimed with null and penalty 0.
    /// </summary>
    public static void ApplyNavArea(Bounds bounds, MapObject mapObject = null, bool _override = false, bool _forceClear = false)
    {
        if (AstarPath.active == null)
        {
            return;
        }

        // Widens x and z by 0.05 before the node query. Y is left as it is.
        bounds.extents = new Vector3(bounds.extents.x + 0.05f, bounds.extents.y, bounds.extents.z + 0.05f);

        GridGraph gg = AstarPath.active.astarData.gridGraph;
        if (mapObject != null)
            Extensions.Execute(OnApplyNavArea, mapObject);

        // Yard units and free walkers change the grid only when _forceClear is set. Otherwise only
        // the OnApplyNavArea event fires.
        if (mapObject != null && (mapObject.ObjectType == MapObject.Type.YardUnit || mapObject.ObjectType == MapObject.Type.FreeWalker))
        {
            if (_forceClear)
            {
                List<GraphNode> nodesInside = gg.GetNodesInArea(bounds);
                if (nodesInside == null) return;
                foreach (GraphNode n in mapObject.Nodes)
                {
                    if (n.mapObject == mapObject)
                    {
                        n.mapObject = null;
                        n.Penalty = 0;
                    }
                }

                foreach (GridNode node in nodesInside)
                {
                    if (node.mapObject == null || _override)
                    {
                        node.mapObject = mapObject;
                        node.Penalty = mapObject ? (uint)mapObject.Penalty : 0;
                    }
                }
                mapObject.Nodes = nodesInside;
            }
            return;
        }


        List<GraphNode> nodes = gg.GetNodesInArea(bounds);
        if (nodes == null) return;
        // The lowest and highest claimed node indexes give the occupied rectangle. Only nodes
        // claimed in this call count.
        int minIndex = int.MaxValue;
        int maxIndex = int.MinValue;

        // reset previous node

        if (mapObject != null)
        {
            foreach (GraphNode n in mapObject.Nodes)
            {
                if (n.mapObject == mapObject)
                {
                    n.mapObject = null;
                    n.Penalty = 0;
                }
            }
        }

        // new assign mapObject and penalty for nodes

        foreach (GridNode node in nodes)
        {
            if (node.mapObject == null || _override)
            {
                node.mapObject = mapObject;
                node.Penalty = mapObject ? (uint)mapObject.Penalty : 0;
                if (node.NodeInGridIndex < minIndex) minIndex = node.NodeInGridIndex;
                if (node.NodeInGridIndex > maxIndex) maxIndex = node.NodeInGridIndex;
            }
        }

        if (mapObject == null) return;
        // Stores every node in the area, including nodes that a different object kept because
        // _override was false.
        mapObject.Nodes = nodes;

        if (mapObject.ObjectType != MapObject.Type.NormalWithSafety)
        {
            return;
        }

        // Converts the row-major indexes back into coordinates. For a 2×2 object on cells x 10–11,
        // y 5–6 in a graph 50 wide: minIndex 260 and maxIndex 311 give minX 10, maxX 11, minY 5,
        // maxY 6.
        int minX = minIndex % gg.Width;
        int maxX = maxIndex % gg.Width;
        int minY = minIndex / gg.Width;
        int maxY = maxIndex / gg.Width;

        // In the example, _width = 11-10+3 = 4 and _height = 4.
        int _width = maxX - minX + 3;
        int _height = maxY - minY + 3;

        steps[0] = _width;
        steps[1] = _height;
        steps[2] = _width;
        steps[3] = _height;

        // The object is removed from its old ring nodes. A list left empty is set to null.
        foreach (GraphNode node in mapObject.SafetyNodes)
        {
            node.SafetyZones.Remove(mapObject);
            if (node.SafetyZones.Count == 0) node.SafetyZones = null;
        }
        mapObject.SafetyNodes.Clear();
        mapObject.BonusNodes.Clear();
        // The walk starts one cell below both minima, which is (9, 4) in the example.
        int x = minX - 1;
        int z = minY - 1;
        sbyte j = 0;
        // Walks four sides. Each side visits steps[j] cells and moves steps[j]-1 times, so the
        // last cell of a side is also the first cell of the next. The Contains check keeps such
        // corners from being added twice.
        do
        {
            int count = 0;
            while (count++ < steps[j])
            {
                GridNode grid = GetNode(gg, x, z);
                // grid2 is the neighbour one step in direction side[j] from the current cell. It
                // becomes a bonus node only while the entity has no fence.
                GridNode grid2 = GetNode(gg, x + gg.neighbourXOffsets[side[j]], z + gg.neighbourZOffsets[side[j]]);

                if (grid2 != null)
                {
                    if (HouseFenceBuilder.Instance.FenceExists(mapObject.data.Entity.ID, -1) == false)
                        mapObject.BonusNodes.Add(grid2);
                }

                if (grid != null && !mapObject.SafetyNodes.Contains(grid))
                {
                    mapObject.BonusNodes.Add(grid);
                    mapObject.SafetyNodes.Add(grid);

                    if (grid.SafetyZones == null)
                        grid.SafetyZones = new List<MapObject>(4);

                    grid.SafetyZones.Add(mapObject);
                }

                // No move after the last cell of a side, so the next side starts from that corner.
                if (count != steps[j])
                {
                    x += gg.neighbourXOffsets[dirs[j]];
                    z += gg.neighbourZOffsets[dirs[j]];
                }

            }
        } while (++j < 4);
    }

    /// <summary>
    /// Computes the same perimeter ring as ApplyNavArea for arbitrary bounds, without writing
    /// anything to the nodes. It returns null when there is no graph or no node inside the bounds.
    /// </summary>
    public static List<GridNode> GetSafetyNodes(Bounds _bounds)
    {
        if (AstarPath.active == null || AstarPath.active.astarData == null)
        {
            return null;
        }

        // With no grid graph yet, the A* data is woken and scanned before the query.
        if (AstarPath.active.astarData.gridGraph == null)
        {
            AstarPath.active.astarData.Awake();
            AstarPath.active.Scan();
        }

        GridGraph gg = AstarPath.active.astarData.gridGraph;
        if (gg == null)
        {
            return null;
        }

        List<GraphNode> nodes = gg.GetNodesInArea(_bounds);
        if (nodes == null || nodes.Count == 0)
        {
            return null;
        }

        int minIndex = int.MaxValue;
        int maxIndex = int.MinValue;
        foreach (GridNode node in nodes)
        {
            if (node.NodeInGridIndex < minIndex) minIndex = node.NodeInGridIndex;
            if (node.NodeInGridIndex > maxIndex) maxIndex = node.NodeInGridIndex;
        }
        int minX = minIndex % gg.Width;
        int maxX = maxIndex % gg.Width;
        int minY = minIndex / gg.Width;
        int maxY = maxIndex / gg.Width;

        int _width = maxX - minX + 3;
        int _height = maxY - minY + 3;

        steps[0] = _width;
        steps[1] = _height;
        steps[2] = _width;
        steps[3] = _height;

        int x = minX - 1;
        int z = minY - 1;
        sbyte j = 0;
        // Capacity is two widths plus two heights plus 4.
        List<GridNode> result = new List<GridNode>((_width + _height) * 2 + 4);

        do
        {
            int count = 0;
            while (count++ < steps[j])
            {
                GridNode grid = GetNode(gg, x, z);
                if (grid != null && !result.Contains(grid))
                {
                    result.Add(grid);
                }

                if (count != steps[j])
                {
                    x += gg.neighbourXOffsets[dirs[j]];
                    z += gg.neighbourZOffsets[dirs[j]];
                }

            }
        } while (++j < 4);

        return result;
    }

    /// <summary>
    /// Архитекторская - Работа с бонусной подстветкой сооружение
    /// </summary>
    private List<Transform> ShowDecorBonus(ComponentMapObjectData map, ref float allBonus)
    {
        // Farms use a decoration's GoodsBonus, and every other category uses CoinBonus. Each
        // occupied bonus node with a decoration adds one bubble and adds to allBonus, and the
        // fence coin bonus is added at the end.
        List<Transform> _bubbles = new List<Transform>();
        
        bool showGoodBonus = map.Entity.EntityData.Category == EntityCategory.Farm;
        foreach (GraphNode node in map.mapObject.BonusNodes)
        {
            
            if (node.mapObject != null)
            {

                var de = node.mapObject.data.Entity as EntityDecoration;
                if (de != null)
                {
                    Transform bubbleTransform = de.BubbleNode;
                    float bonus = showGoodBonus ? de.GoodsBonus : de.CoinBonus;
                    allBonus += bonus;
                    Bubbles.ShowCustom(bubbleTransform, "bonus", Bubbles.BText(bonus));
                    _bubbles.Add(bubbleTransform);
                }
            }
        }

        allBonus += HouseFenceBuilder.Instance.GetCoinBonus(map.Entity.ID);

        return _bubbles;
    }

    public void HideBonusBubble(List<Transform> transforms)
    {
        if (transforms == null) return;
        foreach (Transform tr in transforms)
        {
            Bubbles.Hide(tr, "bonus");
        }
    }

    /// <summary>
    /// Each long press that starts on a draggable object installs closures over that object and a
    /// progress bubble created lazily. Other targets clear the charging and break handlers.
    /// </summary>
    void SetupBuildingLongPress()
    {
        GameCamera.instance.onLongPressStart = (Transform _longPressTarget) =>
        {
            MapObject mo = _longPressTarget.GetComponent<MapObject>();
            if (mo == null || !mo.Draggable)
            {
                GameCamera.instance.onLongPressCharging = null;
                GameCamera.instance.onLongPressBreak = null;
                return;
            }

            ProgressBubble pb = null;
            GameCamera.instance.onLongPressCharging = (Transform _unused, float progress) =>
            {
                if (mo == null) return;

                // The bar appears after progress passes 0.2 and is hidden at 1. Between those
                // points it fills from 0 to 1, so progress 0.6 shows (0.6-0.2)*1.25 = 0.5.
                if (progress >= 1f)
                {
                    Bubbles.Hide(mo.BubbleNode, "longpress");

                }
                else if (progress > 0.2f)
                {
                    if (pb == null)
                    {
                        pb = Bubbles.BProgress();
                        Bubbles.ShowCustom(mo.BubbleNode, "longpress", pb);
                    }
                    pb.Set((progress - 0.2f) * 1.25f);
                }
            };

            GameCamera.instance.onLongPressBreak = delegate ()
            {
                if (pb && mo != null)
                {
                    Bubbles.Hide(mo.BubbleNode, "longpress");
                }
            };
        };
    }

    /// <summary>
    /// A release within 0.25 s of entering Drag mode shows a confirm bubble that offers DragCancel.
    /// Any later release deselects, which goes through DragAccept. BeforeDragEnd can change which
    /// of these happens.
    /// </summary>
    private void onDragEnd()
    {
        if (currentMode != MapControlMode.Drag || !currentMapObject)
            return;

        bool allow = DragModeTimer > 0 && Time.time <= DragModeTimer + 0.25f;

        if (BeforeDragEnd != null)
            BeforeDragEnd(ref allow);

        HouseFenceBuilder.Instance.ReBuild(currentMapObject.data.Entity.ID);

        if (!allow)
            DeselectCurrentMapObject(null);
        else
        {
            Bubbles.ShowConfirm(currentMapObject.BubbleNode, DragCancel);
        }

        // Setting the timer to -1 makes every later release in this Drag mode fail the "> 0" test.
        DragModeTimer = -1;
    }

    #region Utility methods/classes

    /// <summary>
    /// A node must lie in an unlocked Normal-mode area whose group mask shares a bit with the
    /// object's mask, and the mask comes from builder settings when the entity is an EntityBuilder.
    /// Fences only need a built house on the node or a house safety ring. Other objects also need
    /// an Own or OnlyBuiling tag, and then either the object's own predicate or the default rule
    /// below.
    /// </summary>
    public static bool NodeIsAvailable(MapObject mo, GraphNode node)
    {
        Area area = AreaManager.GetArea(node.area);
        uint groupMask = 0;

        var builder = mo.data.Entity as EntityBuilder;
        if (builder != null)
        {
            groupMask = builder.Entity.GetSettings<ComponentMapObjectSettings>().AreaGroupMask;
        }
        else
        {
            groupMask = mo.GroupMask;
        }

        if (area == null || !area.Unlocked || area.Mode != Area.AreaMode.Normal || (area.GroupMask & groupMask) == 0)
        {
            return false;
        }

        builder = mo.data.Entity as EntityBuilder;
        EntityCategory cat = builder != null ? builder.Entity.Category : mo.data.Entity.EntityData.Category;

        if (cat == EntityCategory.Fence)
        {
            // && binds tighter than ||, so a node in any house's safety ring passes even without a
            // house on it.
            if (node.mapObject != null && node.mapObject.data.Entity.EntityData.Category == EntityCategory.House
                && !(node.mapObject.View.Entity is EntityBuilder)
                || node.GetMapObjectBySafetyNode(EntityCategory.House) != null)
                return true;
            else
                return false;
        }

        if (node.Tag != GridNode.Tags.Own && node.Tag != GridNode.Tags.OnlyBuiling) return false;
        if (mo.NodeIsAvailable != null)
            return mo.NodeIsAvailable(mo, mo.data.Entity.EntityData, node);
        // The node must be walkable. It must have no safety zone, or only this object's zone, or
        // the object must be a road, which ignores safety zones. It must also be empty or held by
        // this same object.
        return node.Walkable
            && (node.SafetyZones.CountSafe() == 0 || (node.SafetyZones.Count <= 1 && node.SafetyZones.Contains(mo) || cat == EntityCategory.Road))
            && (!node.mapObject || node.mapObject == mo);
    }

    #endregion


    /// <summary>
    /// Snaps to whole units on axes where the ceiled size is even, and to half units where it is
    /// odd, so that cells line up. For example, x 4.7 with size 2 gives 5, and with size 2.2
    /// (ceiled to 3) gives 4.5. The Y value is zeroed.
    /// </summary>
    public static Vector3 SnapToNavGrid(Vector3 p, Vector3 _size)
    {
        p.y = 0;
        p.x = Mathf.CeilToInt(_size.x) % 2 == 0 ? Mathf.RoundToInt(p.x) : Mathf.FloorToInt(p.x) + 0.5f;
        p.z = Mathf.CeilToInt(_size.z) % 2 == 0 ? Mathf.RoundToInt(p.z) : Mathf.FloorToInt(p.z) + 0.5f;
        return p;
    }

    public static Vector3 SnapToNavGrid(MapObject mapObject)
    {
        if (mapObject != null)
        {
            Vector3 target = SnapToNavGrid(mapObject.transform.position, mapObject.MapSize);
            mapObject.transform.position = target;
            return target;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Draws editor grid lines every GridSize units, offset one unit toward the main camera. With
    /// width 50 and GridSize 12, xmax is 50/12*12/2 = 24, so lines fall at -24, -12, 0, 12 and 24.
    /// </summary>
    void OnDrawGizmos()
    {
        Vector3 cameraHorizonAlignedToNavGridBack = -Camera.main.transform.forward;

        int xmax = width / GridSize * GridSize / 2;
        int ymax = height / GridSize * GridSize / 2;

        Gizmos.color = new Color(1, 1, 1, 0.5f);
        // y
        for (int x = -xmax; x <= xmax; x += GridSize)
        {
            Gizmos.DrawLine(
               new Vector3(x, 0, -ymax) + cameraHorizonAlignedToNavGridBack,
               new Vector3(x, 0, ymax) + cameraHorizonAlignedToNavGridBack);
        }
        // x
        for (int y = -ymax; y <= ymax; y += GridSize)
        {
            Gizmos.DrawLine(
               new Vector3(-xmax, 0, y) + cameraHorizonAlignedToNavGridBack,
               new Vector3(xmax, 0, y) + cameraHorizonAlignedToNavGridBack);
        }
    }
}
