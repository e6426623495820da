/*
 * Keeps a grid of cells over the A* grid graph so that clicks can find the static map object under
 * a world point. Start sizes the grid from the graph and works out factors from the camera pitch.
 * ObjectAdd puts an object into every cell its footprint covers. It then adds it to further cells
 * shifted diagonally toward AwayVector, so a tall object can also be picked where its height
 * reaches. nodeLinks records which cells hold each object, so ObjectPut and ObjectRemove can undo
 * the placement. GetObject and GetObjects look only at the cell under the point, while AreaSet and
 * AreaGet tag cells with an area index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapSimple : MonoBehaviour {
    /// <summary>
    /// A null CollisionChecker means any point inside the cell hits the object.
    /// </summary>
    private class NodeElement {
        public IMapObject Object;
        public int Priority;
        public Func<Vector3, bool> CollisionChecker;

        public NodeElement (IMapObject _o, int _priority, Func<Vector3, bool> _collisionChecker = null) {
            Object = _o;
            Priority = _priority;
            CollisionChecker = _collisionChecker;
        }
    }

    private class Node {
        /// <summary>
        /// Kept sorted by descending Priority. Add inserts before the first lower priority, so
        /// equal priorities keep the order they were added in: adding 2 to [3,1] gives [3,2,1],
        /// while adding 1 appends after the existing 1.
        /// </summary>
        private List<NodeElement> Objects = new List<NodeElement>();
        /// <summary>
        /// -1 means no area was ever set on this cell.
        /// </summary>
        public int AreaIndex = -1;

        public void Add (IMapObject _object, int _priority = 0, Func<Vector3, bool> _collisionChecker = null) {
            for (int i = 0; i < Objects.Count; i++) {
                NodeElement element = Objects[i];
                if (_priority > element.Priority) {
                    Objects.Insert(i, new NodeElement(_object, _priority, _collisionChecker));
                    return;
                }
            }
            Objects.Add(new NodeElement(_object, _priority, _collisionChecker));
        }

        public void Remove (IMapObject _object) {
            // Removes just one entry, searching from the end; a node listed twice in nodeLinks
            // gets Remove called twice.
            for (int i = Objects.Count - 1; i >= 0; i--) {
                if (Objects[i].Object == _object) {
                    Objects.RemoveAt(i);
                    return;
                }
            }
        }

        public int Count {
            get {
                return Objects.Count;
            }
        }

        /// <summary>
        /// _depth skips that many leading entries in priority order; it is not compared with
        /// Priority values. Returns the first clickable element whose checker accepts the point, or
        /// null.
        /// </summary>
        public IMapObject GetObject (Vector3 _point, int _depth = 0) {
            for (int i = _depth; i < Objects.Count; i++) {
                NodeElement element = Objects[i];

                if (element == null || element.Object == null) {
                    // Entries with a null object are purged during lookup; i-- keeps the loop on
                    // the element that shifted into this slot.
                    Objects.RemoveAt(i--);
                    continue;
                }
                if (!element.Object.IsClickable)
                    continue;

                if (element.CollisionChecker == null || element.CollisionChecker(_point)) {
                    return element.Object;
                }
            }
            return null;
        }

        /// <summary>
        /// Same filtering as GetObject, but collects every match in priority order.
        /// </summary>
        public List<IMapObject> GetObjects (Vector3 _point, int _depth = 0) {
            List<IMapObject> result = new List<IMapObject>(Objects.Count);
            for (int i = _depth; i < Objects.Count; i++) {
                NodeElement element = Objects[i];

                if (element == null || element.Object == null) {
                    Objects.RemoveAt(i--);
                    continue;
                }
                if (!element.Object.IsClickable)
                    continue;

                if (element.CollisionChecker == null || element.CollisionChecker(_point)) {
                    result.Add(element.Object);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Set in Awake; the static event handlers dereference it.
    /// </summary>
    public static MapSimple Instance {
        get;
        private set;
    }

    private int mapWidth;
    private int mapHeight;
    private Node[,] mapGrid;
    private Vector3 HalfGrid = new Vector3(0.5f, 0, 0.5f);
    /// <summary>
    /// Used only until Start replaces it; mapWidth stays 0 until then, so the indexer returns null
    /// for every cell.
    /// </summary>
    private Bounds sceneBounds = new Bounds(new Vector3(0.5f, 0, 0.5f), Vector3.one * 100);

    /// <summary>
    /// Unit ground direction along (-1, 0, -1), toward which ObjectAdd extends an object's
    /// clickable area according to its height.
    /// </summary>
    private static readonly Vector3 AwayVector;
    /// <summary>
    /// The handlers use Instance directly, so if either event fires before Awake has run, they
    /// throw a NullReferenceException.
    /// </summary>
    static MapSimple () {
        AwayVector = new Vector3(-1, 0, -1).normalized;

        Map.OnApplyNavArea += (MapObject _o) => {
            Instance.ObjectPut(_o);
        };
        MapObject.OnRemove += (MapObject _o) => {
            Instance.ObjectRemove(_o);
        };
    }

    private float heightPerCell;
    private float cameraXKoef;

    private void Awake () {
        Instance = this;
    }

    /// <summary>
    /// Returns null outside the grid; with _createOnNull it creates empty cells lazily.
    /// </summary>
    private Node this[int _x, int _y, bool _createOnNull = false] {
        get {
            if (_x < 0 || _y < 0 || _x >= mapWidth || _y >= mapHeight)
                return null;

            Node result = mapGrid[_x, _y];
            if (result == null && _createOnNull) {
                result = new Node();
                mapGrid[_x, _y] = result;
            }
            return result;
        }
    }
    private Node this[Point _point, bool _createOnNull = false] {
        get {
            return this[_point.X, _point.Y, _createOnNull];
        }
    }

    private void Start () {
        // Without a grid graph the grid stays null and has size 0, so all lookups return null and
        // SetNode places nothing.
        if (AstarPath.active == null || AstarPath.active.astarData == null || AstarPath.active.astarData.gridGraph == null)
            return;

        var gridGraph = AstarPath.active.astarData.gridGraph;
        // Covers Width x Depth cells around the graph centre, shifted by half a cell. With Width
        // 10 and centre x 0, min.x is -5.5.
        sceneBounds = new Bounds {
            extents = new Vector3(gridGraph.Width * 0.5f, 1, gridGraph.Depth * 0.5f),
            center = gridGraph.center - HalfGrid
        };

        mapWidth = gridGraph.Width;
        mapHeight = gridGraph.Depth;

        mapGrid = new Node[mapWidth, mapHeight];

        // The camera pitch, converted to radians.
        float angle = GameCamera.instance.transform.rotation.eulerAngles.x * Mathf.PI / 180.0f;

        // sin/cos is tan(pitch). At 45° this is 1, and heightPerCell is about 1.414, the ground
        // diagonal of one cell.
        cameraXKoef = Mathf.Sin(angle) / Mathf.Cos(angle);
        heightPerCell = Mathf.Sqrt(2) * cameraXKoef;
    }

    public IMapObject GetObject (Vector3 _position, int _depth = 0) {
        Point point = World2Map(_position);
        Node node = this[point.X, point.Y];

        return node != null ? node.GetObject(_position, _depth) : null;
    }

    public List<IMapObject> GetObjects (Vector3 _position, int _depth = 0) {
        Point point = World2Map(_position);
        Node node = this[point.X, point.Y];

        return node != null ? node.GetObjects(_position, _depth) : new List<IMapObject>(0);
    }

    private float Sqr (float _value) {
        return _value * _value;
    }

    public void ObjectAdd (IMapObject _object, int _baseDepth = 0) {
        if (_object == null || _object.IsDynamic)
            return;

        // Appends to any existing list for the object; nothing is cleared here.
        List<Node> links = nodeLinks.GetOrNew(_object);
        Vector3 objectPosition = _object.transform.position;
        // Ground-plane half size, set slightly under 0.5, so a 1x1 object centred in a cell maps
        // both corners to that same cell.
        Vector3 floatHSize = (_object.Size * 0.495f).SetY(0);
        // The ground distance spanned by the object's height when seen at the camera pitch.
        float heightTrans = _object.Size.y / cameraXKoef;

        Func<Vector3, bool> checks = (_vector3) => {
            // Projects the point onto the segment from the object along AwayVector, of length
            // heightTrans. A hit means the point lies within the half size of that projection,
            // i.e. inside the footprint swept along the segment.
            float distanceAlongAwayVector = Mathf.Clamp(Vector3.Dot(_vector3 - objectPosition, AwayVector), 0, heightTrans);
            Vector3 projection = objectPosition + AwayVector * distanceAlongAwayVector;

            if (Mathf.Abs(projection.x - _vector3.x) > floatHSize.x)
                return false;

            if (Mathf.Abs(projection.z - _vector3.z) > floatHSize.z)
                return false;

            return true;
        };

        var p1 = World2Map(objectPosition - floatHSize);
        var p2 = World2Map(objectPosition + floatHSize);

        // Footprint cells get _baseDepth and no checker.
        for (int i = p2.X; i >= p1.X; i--) {
            for (int j = p2.Y; j >= p1.Y; j--) {
                SetNode(i, j, _object, links, _baseDepth);
            }
        }

        // Uses the fractional part of the size: a 1x1 footprint gives 0. C# % keeps the sign, so a
        // size of 2.5 gives -0.5, squared 0.25. For size (1,2,1) at 45°, steps = ceil(2/1.414) =
        // 2.
        float movement = 0.5f * Mathf.Sqrt(Sqr((1 - _object.Size.x) % 1) + Sqr((1 - _object.Size.z) % 1)) * cameraXKoef;
        int steps = Mathf.CeilToInt((_object.Size.y - movement) / heightPerCell);

        if (steps <= 0)
            return;

        // Step i shifts the lower row and the left column i cells toward -x,-z with priority
        // _baseDepth + i, so these cells rank above footprint entries placed at _baseDepth.
        for (int i = 1; i <= steps; i++) {
            int depth = _baseDepth + i;

            // The shifted corner cell gets the exact check only on the last step; on earlier steps
            // the whole cell hits.
            Func<Vector3, bool> check = (steps - i) == 0 ? checks : null;

            for (int j = p2.X; j > p1.X; j--) {
                SetNode(j - i, p1.Y - i, _object, links, depth, checks);
            }

            for (int j = p2.Y; j > p1.Y; j--) {
                SetNode(p1.X - i, j - i, _object, links, depth, checks);
            }

            // The cell just past each shifted edge, which the loops above stop before.
            SetNode(p2.X + 1 - i, p1.Y - i, _object, links, depth, checks);
            SetNode(p1.X - i, p2.Y + 1 - i, _object, links, depth, checks);

            SetNode(p1.X - i, p1.Y - i, _object, links, depth, check);
        }
    }

    /// <summary>
    /// Places the object in the single cell under the position, with no checker and no IsDynamic
    /// test.
    /// </summary>
    public void ObjectAdd (IMapObject _object, Vector3 _position, int _depth = 0) {
        if (_object == null)
            return;

        Point position = World2Map(_position);

        SetNode(position.X, position.Y, _object, nodeLinks.GetOrNew(_object), _depth);
    }

    /// <summary>
    /// Removes the object from every node recorded for it, then runs the footprint placement again.
    /// </summary>
    public void ObjectPut (IMapObject _object, int _baseDepth = 0) {
        if (_object == null)
            return;

        List<Node> nodesWhereObject = nodeLinks.GetOrNew(_object);
        foreach(Node node in nodesWhereObject) {
            node.Remove(_object);
        }
        ObjectAdd(_object, _baseDepth);
    }

    public void ObjectPut (IMapObject _object, Vector3 _position, int _depth = 0) {
        if (_object == null)
            return;

        List<Node> nodesWhereObject = nodeLinks.GetOrNew(_object);
        foreach (Node node in nodesWhereObject) {
            node.Remove(_object);
        }
        ObjectAdd(_object, _position, _depth);
    }

    /// <summary>
    /// Cells outside the grid are skipped and not recorded in _nodeList.
    /// </summary>
    private void SetNode(int _x, int _y, IMapObject _object, List<Node> _nodeList, int _priority = 0, Func<Vector3, bool> _collistionCheck = null) {
        Node mapNode = this[_x, _y, true];
        if (mapNode == null)
            return;

        mapNode.Add(_object, _priority, _collistionCheck);
        _nodeList.Add(mapNode);
    }

    /// <summary>
    /// Objects without recorded nodes are ignored.
    /// </summary>
    public void ObjectRemove (IMapObject _object) {
        if (_object == null)
            return;

        List<Node> links = nodeLinks.GetOrDefault(_object);
        if (links != null) {

            foreach (Node node in links) {
                node.Remove(_object);
            }
           
            nodeLinks.Remove(_object);
        }
    }

    #region Areas

    /// <summary>
    /// Marks every cell between the rounded min and max corners, inclusive, creating cells as
    /// needed; later calls overwrite overlapping cells.
    /// </summary>
    public void AreaSet (Bounds _bounds, int _index) {
        Point a = World2Map(_bounds.min);
        Point b = World2Map(_bounds.max);

        for (int i = b.X; i >= a.X; i--) {
            for (int j = b.Y; j >= a.Y; j--) {
                SetArea(i, j, _index);
            }
        }
    }

    /// <summary>
    /// Returns -1 outside the grid or for cells never created.
    /// </summary>
    public int AreaGet (Vector3 _position) {
        Node node = this[World2Map(_position), false];
        return node != null ? node.AreaIndex : -1;
    }

    private void SetArea (int _x, int _y, int _index) {
        Node node = this[_x, _y, true];
        if (node != null) {
            node.AreaIndex = _index;
        }
    }

    #endregion

    private Dictionary<IMapObject, List<Node>> nodeLinks = new Dictionary<IMapObject, List<Node>>();

    private Point World2Map (Vector3 _point) {
        // Rounds the offset from the grid's min corner: with min.x -5.5, x 0.2 gives 5.7, which
        // rounds to 6.
        return new Point(Mathf.RoundToInt(_point.x - sceneBounds.min.x), Mathf.RoundToInt(_point.z - sceneBounds.min.z));
    }

    private Vector3 Map2World (Point _point) {
        // Reverses the mapping without rounding and puts the point at height 0.
        return new Vector3(sceneBounds.min.x + _point.X, 0, sceneBounds.min.z + _point.Y);
    }

    private void OnDrawGizmos () {
        // Offsets the lines by the reversed camera forward plus half a cell; this needs
        // Camera.main.
        Vector3 c = -Camera.main.transform.forward + HalfGrid;
        Gizmos.color = new Color(1, 1, 1, 0.3f);

        for (float x = sceneBounds.min.x; x <= sceneBounds.max.x; x += 1) {
            Gizmos.DrawLine(new Vector3(x, 0, sceneBounds.min.z) + c, new Vector3(x, 0, sceneBounds.max.z) + c);
        }

        for (float y = sceneBounds.min.z; y <= sceneBounds.max.z; y += 1) {
            Gizmos.DrawLine(new Vector3(sceneBounds.min.x, 0, y) + c, new Vector3(sceneBounds.max.x, 0, y) + c);
        }
    }

    /// <summary>
    /// Integer cell coordinates; Y indexes the world z axis.
    /// </summary>
    public struct Point {
        public int X;
        public int Y;

        public Point (int _x, int _y) {
            X = _x;
            Y = _y;
        }


        public override string ToString () {
            return string.Format("[{0}, {1}]", X, Y);
        }
    }
}
