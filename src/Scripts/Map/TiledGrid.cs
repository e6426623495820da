/*
 * Builds one mesh for a set of tiles on a rectangular grid. Each listed cell first gets a pattern
 * type from which of its four sides, or else which diagonal, borders an empty cell. Runs of equal
 * cells can then be merged into wider or taller quads. Each cell's pattern quad is emitted into
 * one submesh per layer. Init must run before any apply, and the patterns array is indexed by
 * pattern type value. The finished mesh replaces the filter's mesh, with an optional cross-fade
 * from the old one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class TiledGrid : MonoBehaviour
{
    /// <summary>
    /// The flat cell index x + y * width, used for every grid lookup.
    /// </summary>
    public interface ITile
    {
        int NodeInGridIndex { get; }
    }

    [Serializable]
    public class Pattern
    {
        /// <summary>
        /// UVs and Vertex are parallel four-entry arrays with corners in the order min-min,
        /// max-min, min-max, max-max.
        /// </summary>
        public Vector2[] UVs;
        public Vector3[] Vertex;
        /// <summary>
        /// Ratio divides the run length under OptimizedRepeat; Tiling scales the number of
        /// sub-quads under OptimizedTiled.
        /// </summary>
        public float Ratio = 1;
        public float Tiling = 1;

        #region Constructors

        /// <summary>
        /// Copies the arrays, so the copy can be rotated without changing its source.
        /// </summary>
        public Pattern(Pattern _source)
        {
            UVs = _source.UVs.ToArray();
            Vertex = _source.Vertex.ToArray();
            Ratio = _source.Ratio;
            Tiling = _source.Tiling;
        }

        public Pattern(Sprite _sprite) : this(_sprite.UVs())
        {
        }

        /// <summary>
        /// Builds a unit quad centred on the origin in the XZ plane, so CreateMesh can scale it by
        /// the cell's size; Ratio is the rect's width over height.
        /// </summary>
        public Pattern(Rect _rect)
        {
            UVs = new Vector2[4];
            UVs[0] = new Vector2(_rect.xMin, _rect.yMin);
            UVs[1] = new Vector2(_rect.xMax, _rect.yMin);
            UVs[2] = new Vector2(_rect.xMin, _rect.yMax);
            UVs[3] = new Vector2(_rect.xMax, _rect.yMax);
            Ratio = _rect.width / _rect.height;

            Vertex = new Vector3[4];
            Vertex[0] = new Vector3(-0.5f, 0, -0.5f);
            Vertex[1] = new Vector3(0.5f, 0, -0.5f);
            Vertex[2] = new Vector3(-0.5f, 0, 0.5f);
            Vertex[3] = new Vector3(0.5f, 0, 0.5f);
        }

        #endregion

        public bool IsInitialized()
        {
            return UVs != null && UVs.Length > 0;
        }

        /// <summary>
        /// Rotates the vertices in place around the Y axis and returns this same instance; UVs are
        /// left unchanged.
        /// </summary>
        public Pattern Rotate(float _angle)
        {
            var rot = Quaternion.AngleAxis(_angle, Vector3.up);
            for (var i = Vertex.Length - 1; i >= 0; i--)
            {
                Vertex[i] = rot * Vertex[i];
            }
            return this;
        }
    }

    public enum OptimizationType
    {
        Tiled,
        OptimizedSimple,
        OptimizedRepeat,
        OptimizedTiled
    }

    /// <summary>
    /// Indexed by (int)PatternType, so it needs at least 21 slots to reach Background; a null slot
    /// means that type draws nothing.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    Pattern[] patterns;

    /// <summary>
    /// One layer of a cell: its pattern and how many cells it spans after merging.
    /// </summary>
    protected class GridElement
    {
        public PatternType Pattern = PatternType.Empty;
        public int XScale = 1;
        public int YScale = 1;

        public void Reset(PatternType _type = PatternType.Empty)
        {
            Pattern = _type;
            XScale = 1;
            YScale = 1;
        }
    }

    /// <summary>
    /// The four low bits mark which sides face an empty cell: 1 right, 2 bottom, 4 left, 8 top.
    /// Corners set two bits, e.g. 3 = right and bottom, and 15 sets all four. Unnamed combinations
    /// such as left plus right (5) still index their own pattern slot. Values 16 to 20 are plain
    /// indices, not flag combinations.
    /// </summary>
    [Flags]
    protected enum PatternType
    {
        Center = 0,
        Border0 = 1,
        Border90 = 2,
        Border180 = 4,
        Border270 = 8,
        Corner0 = 3,
        Corner90 = 6,
        Corner180 = 12,
        Corner270 = 9,
        Empty = 15,
        InvCorner0 = 16,
        InvCorner90 = 17,
        InvCorner180 = 18,
        InvCorner270 = 19,
        Background = 20
    }

    public bool BackgroundAsSubmesh;
    public bool DoAnimate;
    /// <summary>
    /// widthReal is the row stride of the flat grid array; Init makes both real sizes equal to
    /// width and depth.
    /// </summary>
    protected int width;
    protected int depth;
    protected int widthReal;
    protected int depthReal;

    MeshFilter _filter;
    protected GameObject HighlightPrefab;
    [HeaderAttribute("Optimization")] public OptimizationType OptimizeCenter = OptimizationType.OptimizedSimple;
    public OptimizationType OptimizeSides = OptimizationType.OptimizedSimple;
    public bool EmptyOutsideBorders = true;
    /// <summary>
    /// One array per cell, indexed x + y * widthReal, with one element per layer: layer 0 for the
    /// shaped tile, layer 1 for the background.
    /// </summary>
    protected GridElement[][] grid;
    protected Vector3 startPosition;
    protected Vector3 widthSize;
    protected Vector3 heightSize;
    /// <summary>
    /// Number of layers processed and submeshes built: 2 with BackgroundAsSubmesh, else 1.
    /// </summary>
    protected int gridDepth = 1;
    protected IList currentList;

    protected MeshFilter Filter
    {
        get
        {
            if (_filter == null)
            {
                _filter = GetComponent<MeshFilter>();
            }
            return _filter;
        }
    }

    /// <summary>
    /// Uninitialized patterns become null so CreateMesh skips them. The inactive child built here
    /// is cloned by the fade to show the previous mesh with the same material, and its clones also
    /// start inactive.
    /// </summary>
    protected virtual void Awake()
    {
        for (var i = patterns.Length - 1; i >= 0; i--)
        {
            if (patterns[i] != null && !patterns[i].IsInitialized())
            {
                patterns[i] = null;
            }
        }

        HighlightPrefab = new GameObject();
        HighlightPrefab.name = "Copy";
        HighlightPrefab.SetActive(false);
        HighlightPrefab.transform.SetParent(transform);
        HighlightPrefab.transform.position = transform.position;
        HighlightPrefab.AddComponent<MeshFilter>().sharedMesh = null;
        var meshRend = HighlightPrefab.AddComponent<MeshRenderer>();
        meshRend.material = GetComponent<MeshRenderer>().sharedMaterial;
        HighlightPrefab.gameObject.AddComponent<MonoBase>();
    }

    /// <summary>
    /// Each apply creates a new Mesh, so the one left on the filter is freed here.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (Filter.sharedMesh != null)
        {
            DestroyObject(Filter.sharedMesh);
        }
    }

    #region Initialization

    public bool IsInitialized
    {
        get { return grid != null; }
    }

    /// <summary>
    /// Outside play mode every cell gets two layers whatever BackgroundAsSubmesh says; in play mode
    /// only gridDepth layers are made. New elements start Empty. widthSize and heightSize are unit
    /// steps along X and Z.
    /// </summary>
    public void Init(Vector2 _startPoint, int _width, int _depth)
    {
        gridDepth = BackgroundAsSubmesh ? 2 : 1;

        width = _width;
        depth = _depth;
        widthReal = width;
        depthReal = depth;
        var depthCount = Application.isPlaying ? gridDepth : 2;

        grid = new GridElement[widthReal * depthReal][];
        for (var i = grid.Length - 1; i >= 0; i--)
        {
            grid[i] = new GridElement[depthCount];
            for (var j = depthCount - 1; j >= 0; j--)
            {
                grid[i][j] = new GridElement();
            }
        }

        startPosition = new Vector3(_startPoint.x, 0, _startPoint.y);
        widthSize = new Vector3(1, 0, 0);
        heightSize = new Vector3(0, 0, 1);

        ResetCurrentList();
    }

    int GetNodeIndex(ITile _node)
    {
        return _node.NodeInGridIndex;
    }

    #endregion

    #region Apply

    void ApplyToNode(ITile _node, PatternType _type, int _depth = 0)
    {
        grid[_node.NodeInGridIndex][_depth].Pattern = _type;
    }

    GridElement[] Get(int _x, int _y)
    {
        return grid[_x + _y * widthReal];
    }

    /// <summary>
    /// Out-of-range coordinates get a shared static element: Empty when EmptyOutsideBorders is set,
    /// so tiles at the grid edge get borders, otherwise Center.
    /// </summary>
    GridElement[] GetSafe(int _x, int _y)
    {
        if (_x < 0 || _x >= widthReal || _y < 0 || _y >= depthReal)
        {
            return EmptyOutsideBorders ? emptyElement : centerElement;
        }
        return grid[_x + _y * widthReal];
    }

    /// <summary>
    /// Only layer 0 is read and written. Example: with the left and top neighbours empty, 4 | 8 =
    /// 12 gives Corner180. A tile open on all four sides gets 15, the same value as Empty.
    /// </summary>
    void CalculateType(int _nodeIndex)
    {
        var x = _nodeIndex % widthReal;
        var y = _nodeIndex / widthReal;
        var left = GetSafe(x - 1, y)[0].Pattern == PatternType.Empty;
        var right = GetSafe(x + 1, y)[0].Pattern == PatternType.Empty;
        var bottom = GetSafe(x, y - 1)[0].Pattern == PatternType.Empty;
        var top = GetSafe(x, y + 1)[0].Pattern == PatternType.Empty;
        var type = (PatternType)((left ? (int)PatternType.Border180 : 0) |
                                 (right ? (int)PatternType.Border0 : 0) |
                                 (bottom ? (int)PatternType.Border90 : 0) |
                                 (top ? (int)PatternType.Border270 : 0));
        // With no open side, the first empty diagonal in the order bottom-left, bottom-right,
        // top-right, top-left picks the inner corner; if none is empty the tile stays Center.
        if (type == PatternType.Center)
        {
            if (GetSafe(x - 1, y - 1)[0].Pattern == PatternType.Empty)
            {
                type = PatternType.InvCorner270;
            }
            else if (GetSafe(x + 1, y - 1)[0].Pattern == PatternType.Empty)
            {
                type = PatternType.InvCorner180;
            }
            else if (GetSafe(x + 1, y + 1)[0].Pattern == PatternType.Empty)
            {
                type = PatternType.InvCorner90;
            }
            else if (GetSafe(x - 1, y + 1)[0].Pattern == PatternType.Empty)
            {
                type = PatternType.InvCorner0;
            }
        }
        grid[_nodeIndex][0].Pattern = type;
    }

    /// <summary>
    /// Pumps the enumerator so every step runs within this call; only the optional fade in
    /// SwitchMeshes continues over later frames.
    /// </summary>
    public void Apply<T>(List<T> _nodes)
        where T : ITile
    {
        var routine = ApplyRoutine(_nodes);
        while (routine.MoveNext()) { }
        routine.MoveNext();
    }

    /// <summary>
    /// Spreads the work over frames. Stopping all coroutines first cancels any apply still in
    /// progress, and any running fade too.
    /// </summary>
    public void ApplySoft<T>(List<T> _nodes)
        where T : ITile
    {
        StopAllCoroutines();
        StartCoroutine(ApplyRoutine(_nodes));
    }

    /// <summary>
    /// Resets every layer of each previously applied cell to Empty with scale 1, so cells missing
    /// from the new list read as empty neighbours.
    /// </summary>
    void ResetCurrentList()
    {
        if (currentList != null)
        {
            foreach (ITile node in currentList)
            {
                var element = grid[node.NodeInGridIndex];
                for (var i = element.Length - 1; i >= 0; i--)
                {
                    element[i].Reset();
                }
            }
        }
        currentList = null;
    }

    IEnumerator ApplyRoutine<T>(List<T> _nodes)
        where T : ITile
    {
        yield return null;
        ResetCurrentList();
        currentList = _nodes;

        yield return null;
        // All nodes are marked Center before any type is computed, so CalculateType sees every
        // listed neighbour as filled whatever the list order.
        foreach (var node in _nodes)
        {
            ApplyToNode(node, PatternType.Center);
            if (BackgroundAsSubmesh)
            {
                ApplyToNode(node, PatternType.Background, 1);
            }
        }

        yield return null;
        foreach (var node in _nodes)
        {
            CalculateType(node.NodeInGridIndex);
        }

        yield return null;
        // Merging runs when any optimization is on or a background layer exists. Background always
        // merges; Center and the sides merge only when their setting is not Tiled.
        if (OptimizeCenter != OptimizationType.Tiled ||
            OptimizeSides != OptimizationType.Tiled ||
            BackgroundAsSubmesh)
        {
            // Horizontal optimize
            foreach (var node in _nodes)
            {
                var element = grid[node.NodeInGridIndex];
                var x = node.NodeInGridIndex % widthReal;
                var y = node.NodeInGridIndex / widthReal;
                // A cell absorbs its left neighbour when the pattern matches, marking it Empty and
                // adding its width. The run chains only when a row's nodes come in increasing x:
                // cells at x 0, 1, 2 in that order end as one cell at x 2 with XScale 3, while
                // reverse order leaves x 2 with width 2 and x 0 alone.
                for (var i = gridDepth - 1; i >= 0; i--)
                {
                    var currentType = element[i];
                    switch (currentType.Pattern)
                    {
                        // Only patterns whose edge runs along X merge sideways: Center, the bottom
                        // and top borders, and Background.
                        case PatternType.Center:
                        case PatternType.Border90:
                        case PatternType.Border270:
                        case PatternType.Background:
                            switch (currentType.Pattern)
                            {
                                case PatternType.Center:
                                    if (OptimizeCenter == OptimizationType.Tiled)
                                    {
                                        // This continue moves on to the next layer, not just out
                                        // of the switch.
                                        continue;
                                    }
                                    break;
                                case PatternType.Border90:
                                case PatternType.Border270:
                                    if (OptimizeSides == OptimizationType.Tiled)
                                    {
                                        continue;
                                    }
                                    break;
                            }
                            var neighbour = GetSafe(x - 1, y)[i];
                            // The x > 0 test keeps the shared static out-of-range elements from
                            // being changed.
                            if (x > 0 && neighbour.Pattern == currentType.Pattern)
                            {
                                neighbour.Pattern = PatternType.Empty;
                                currentType.XScale += neighbour.XScale;
                            }
                            break;
                    }
                }
            }

            yield return null;
            // Vertical optimize
            foreach (var node in _nodes)
            {
                var x = node.NodeInGridIndex % widthReal;
                var y = node.NodeInGridIndex / widthReal;
                var element = grid[node.NodeInGridIndex];
                for (var i = gridDepth - 1; i >= 0; i--)
                {
                    var currentType = element[i];
                    switch (currentType.Pattern)
                    {
                        // Vertical merging covers Center, the left and right borders and
                        // Background, and it needs equal XScale so the result stays a rectangle:
                        // two stacked rows of width 3 become one cell with XScale 3 and YScale 2.
                        case PatternType.Center:
                        case PatternType.Border0:
                        case PatternType.Border180:
                        case PatternType.Background:
                            switch (currentType.Pattern)
                            {
                                case PatternType.Center:
                                    if (OptimizeCenter == OptimizationType.Tiled)
                                    {
                                        continue;
                                    }
                                    break;
                                case PatternType.Border0:
                                case PatternType.Border180:
                                    if (OptimizeSides == OptimizationType.Tiled)
                                    {
                                        continue;
                                    }
                                    break;
                            }
                            var neighbour = GetSafe(x, y - 1)[i];
                            if (y > 0 && neighbour.Pattern == currentType.Pattern && neighbour.XScale == currentType.XScale)
                            {
                                neighbour.Pattern = PatternType.Empty;
                                currentType.YScale += neighbour.YScale;
                            }
                            break;
                    }
                }
            }

            yield return null;
        }

        yield return null;
        // Starting capacities assume one quad per node and layer; tiled sides add more and the
        // lists grow.
        var vertex = new List<Vector3>(_nodes.Count * 4 * gridDepth);
        yield return null;

        var uvs = new List<Vector2>(_nodes.Count * 4 * gridDepth);
        yield return null;

        var triangles = new List<int>[gridDepth];
        for (var i = gridDepth - 1; i >= 0; i--)
        {
            triangles[i] = new List<int>(_nodes.Count * 6);
        }
        yield return null;

        // All layers share the vertex and UV lists, while each layer's triangles go to its own
        // list, which becomes submesh i.
        for (var i = _nodes.Count - 1; i >= 0; i--)
        {
            CreateMesh(_nodes[i].NodeInGridIndex, vertex, uvs, triangles);
        }
        yield return null;

        var mesh = new Mesh();
        mesh.subMeshCount = gridDepth;
        mesh.SetVertices(vertex);
        mesh.SetUVs(0, uvs);
        for (var i = 0; i < gridDepth; i++)
        {
            mesh.SetTriangles(triangles[i], i);
        }
        mesh.RecalculateBounds();

        // Subclasses can inspect or change the finished mesh here before it is swapped in.
        MeshCalculated(mesh);

        SwitchMeshes(mesh, Filter.sharedMesh);
    }

    protected virtual void MeshCalculated(Mesh _mesh)
    { }

    /// <summary>
    /// Destroy is not allowed outside play mode, so edit mode uses DestroyImmediate.
    /// </summary>
    protected static void DestroyObject(UnityEngine.Object _object)
    {
        if (_object == null)
        {
            return;
        }
        if (Application.isPlaying)
        {
            Destroy(_object);
        }
        else
        {
            DestroyImmediate(_object);
        }
    }

    /// <summary>
    /// The new mesh shows at once. With a fade, the previous mesh goes to the routine, which frees
    /// it later; otherwise it is destroyed now.
    /// </summary>
    protected virtual void SwitchMeshes(Mesh _meshNew, Mesh _meshPrevious)
    {
        Filter.sharedMesh = _meshNew;
        if (Application.isPlaying && DoAnimate)
        {
            StartCoroutine(SwitchMeshesRoutine(_meshPrevious));
        }
        else
        {
            Filter.sharedMesh = _meshNew;
            if (_meshPrevious != null)
            {
                DestroyObject(_meshPrevious);
            }
        }
    }

    protected void SwitchMeshes(Mesh _meshNew)
    {
        SwitchMeshes(_meshNew, Filter.sharedMesh);
    }

    Mesh prevMesh;
    GameObject tempObj;

    /// <summary>
    /// Only one previous mesh is held, so a newer swap destroys the one still fading. The old mesh
    /// shows on the clone while alpha rises from 0 to 1 on this renderer and falls on the clone.
    /// Time grows by three times the frame time, so the fade lasts about a third of a second.
    /// </summary>
    IEnumerator SwitchMeshesRoutine(Mesh _meshPrevious)
    {
        if (_meshPrevious == null)
        {
            yield break;
        }

        if (prevMesh != null)
        {
            DestroyObject(prevMesh);
        }
        prevMesh = _meshPrevious;

        if (tempObj == null)
        {
            tempObj = Instantiate(HighlightPrefab);
        }

        tempObj.GetComponent<MeshFilter>().sharedMesh = _meshPrevious;
        var rndTemp = tempObj.GetComponent<MeshRenderer>();
        var rnd = GetComponent<MeshRenderer>();

        tempObj.SetActive(true);
        var time = 0f;
        while (time < 1)
        {
            rnd.material.color = new Color(1, 1, 1, time);
            rndTemp.material.color = new Color(1, 1, 1, 1 - time);
            time += Time.deltaTime * 3;
            yield return null;
        }
        rnd.material.color = new Color(1, 1, 1, 1);

        tempObj.SetActive(false);
        DestroyObject(prevMesh);
        prevMesh = null;
    }

    /// <summary>
    /// Two layers each, so indexing [i] works for either grid depth.
    /// </summary>
    static GridElement[] emptyElement = new[]
                                        {
                                            new GridElement {Pattern = PatternType.Empty, XScale = 1, YScale = 1},
                                            new GridElement {Pattern = PatternType.Empty, XScale = 1, YScale = 1}
                                        };

    static GridElement[] centerElement = new[]
                                         {
                                             new GridElement {Pattern = PatternType.Center, XScale = 1, YScale = 1},
                                             new GridElement {Pattern = PatternType.Center, XScale = 1, YScale = 1}
                                         };

    /// <summary>
    /// A merged run keeps its right-top end cell, and geometry extends back from there. Position is
    /// the cell's coordinates plus (1, 0, 1); the unit pattern quad spans position minus tileScale
    /// up to position. Example: start x 0 and a cell at x 2 with XScale 3 give position x 3 and a
    /// quad from x 0 to 3, covering columns 0 to 2.
    /// </summary>
    void CreateMesh(int _gridIndex, List<Vector3> _vertex, List<Vector2> _uv, List<int>[] _triangles)
    {
        var cell = grid[_gridIndex];
        var position = startPosition + widthSize * (_gridIndex % widthReal) + heightSize * (_gridIndex / widthReal) + new Vector3(1, 0, 1);
        for (var k = gridDepth - 1; k >= 0; k--)
        {
            var item = cell[k];

            var pattern = patterns[(int)item.Pattern];
            if (pattern == null)
            {
                continue;
            }

            var uvTile = Vector2.one;
            var tileCount = new Int2(1, 1);
            switch (item.Pattern)
            {
                case PatternType.Border0:
                case PatternType.Border180:
                    switch (OptimizeSides)
                    {
                        case OptimizationType.OptimizedRepeat:
                            // OptimizedRepeat repeats the UVs along u by the run length over
                            // Ratio: YScale 4 and Ratio 2 give uvTile (2, 1).
                            uvTile = new Vector2(Mathf.Round(item.YScale / pattern.Ratio), 1);
                            break;
                        case OptimizationType.OptimizedTiled:
                            // OptimizedTiled splits the run into sub-quads instead: YScale 3 with
                            // Tiling 1 gives three quads, and the count never drops below 1.
                            tileCount = new Int2(1, Mathf.Max(1, Mathf.RoundToInt(item.YScale * pattern.Tiling)));
                            break;
                    }
                    break;
                case PatternType.Border90:
                case PatternType.Border270:
                    switch (OptimizeSides)
                    {
                        case OptimizationType.OptimizedRepeat:
                            uvTile = new Vector2(Mathf.Round(item.XScale / pattern.Ratio), 1);
                            break;
                        case OptimizationType.OptimizedTiled:
                            tileCount = new Int2(Mathf.Max(1, Mathf.RoundToInt(item.XScale * pattern.Tiling)), 1);
                            break;
                    }
                    break;
                case PatternType.Center:
                    // Under OptimizedSimple the UVs stay unscaled, stretching one copy of the
                    // pattern over the merged area; OptimizedRepeat repeats it once per cell.
                    if (OptimizeCenter == OptimizationType.OptimizedRepeat)
                    {
                        uvTile = new Vector2(item.XScale, item.YScale);
                    }
                    break;
                case PatternType.Background:
                    uvTile = new Vector2(item.XScale, item.YScale);
                    break;
            }



            var triangles = _triangles[k];
            // tileScale is one sub-quad's size. Sub-quad (x, y) is shifted back x widths and y
            // depths from the first, e.g. XScale 4 split in two gives quads of width 2 at offsets
            // 0 and -2.
            var tileScale = new Vector3(item.XScale / (float)tileCount.x, 0, item.YScale / (float)tileCount.y);
            var basePosition = position - tileScale * 0.5f;
            for (var x = tileCount.x - 1; x >= 0; x--)
            {
                for (var y = tileCount.y - 1; y >= 0; y--)
                {
                    var index = _vertex.Count;
                    // Corners are added from 3 down to 0, so index holds pattern corner 3 and
                    // index + 3 holds corner 0; the two triangles below rely on that order.
                    for (var i = 3; i >= 0; i--)
                    {
                        _vertex.Add(basePosition + Vector3.Scale(pattern.Vertex[i] - (x * widthSize) - (y * heightSize), tileScale));
                        _uv.Add(Vector2.Scale(pattern.UVs[i], uvTile));
                    }

                    triangles.Add(index);
                    triangles.Add(index + 2);
                    triangles.Add(index + 1);

                    triangles.Add(index + 2);
                    triangles.Add(index + 3);
                    triangles.Add(index + 1);
                }
            }
        }
    }

    #endregion
}
