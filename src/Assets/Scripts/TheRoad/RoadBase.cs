/*
 * Keeps a road as a set of grid cells keyed by their truncated coordinates, draws it as one flat
 * mesh with a textured quad per cell, and saves and loads that set as JSON. Editing goes through
 * CurrentPoint: SelectRoadPart picks it from the cursor, AutomaticBuild adds it and marks it
 * unconfirmed, and CancelChanges or ConfirmChanges later drops those cells or writes pathfinding
 * tags for all cells. ReBuild recomputes each cell's neighbour mask before choosing its settings
 * entry, so changes to Points show only after ReBuild runs. Subclasses supply tagging, crossing
 * checks, pricing and flag handling.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Fences;
using Mimenia.SDK.GUI;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Road
{
 [RequireComponent(typeof(MeshFilter))]
 [RequireComponent(typeof(MeshRenderer))]
 public abstract class RoadBase : MonoBehaviour
 {
  protected const string DeleteRoadTag = "delete_road";
  public float CellWidth;
  public float CellHeight;
  public RoadPoint[] InitPoints;
  [HideInInspector]
  public List<RoadPoint> UnconfirmedPoints = new List<RoadPoint>();
  [SerializeField] 
  public RoadPointSettings[] Settings;
  /// <summary>
  /// Keyed by PointAddress, so two points whose coordinates truncate to the same integers share one
  /// slot and the later one wins.
  /// </summary>
  public Dictionary<string, RoadPoint> Points = new Dictionary<string, RoadPoint>();
  private Mesh _mesh;
  public RoadPoint CurrentPoint { get; set; }
  /// <summary>
  /// Looked up on each read, so it follows the edit window opening and closing without any cached
  /// flag.
  /// </summary>
  public bool EditMode => GUIManager.Instance.GetWindow<UIRoadEditInterface>().IsOpened;
  public EntityRoadBuilder RoadBuilder { get; set; }

  /// <summary>
  /// Replaces the whole set; each point is re-parented to this road, and duplicates by address
  /// overwrite earlier ones. Null or empty input leaves the road empty.
  /// </summary>
  public virtual void Init(IList<RoadPoint> pPoints)
  {
      Points.Clear();
      if (pPoints != null && pPoints.Count > 0)
       foreach (var point in pPoints)
       {
        point.Road = this;
        AddPoint(point);
       }
  }

  /// <summary>
  /// Same as the list overload, but builds fresh RoadPoints from raw coordinates.
  /// </summary>
  public virtual void Init(Vector2[] pPoints)
  {
      Points.Clear();
      if (pPoints != null && pPoints.Length > 0)
       foreach (var point in pPoints)
       {
        var roadPoint = new RoadPoint(point,this);
        AddPoint(roadPoint);
       }
  }

  public void AddPoint(RoadPoint pPoint)
  {
      if (pPoint == null)
          return;

      // Indexer assignment rather than Add, so re-adding a cell replaces it instead of throwing.
      Points[PointAddress(pPoint.Point)] = pPoint;
  }

  protected void RemovePoint(RoadPoint pPoint)
  {
      if (pPoint == null)
          return;
      Points.Remove(PointAddress(pPoint.Point));
  }

 
  /// <summary>
  /// Collects the straight run of cells through roadPoint. If the start has a left or right
  /// neighbour the run is horizontal, otherwise vertical; from the start it walks each way while
  /// the next cell exists, is not NotDeleted and has no neighbour across the run. On a row of three
  /// cells whose middle one also has a cell above, a walk from the left end stops before the middle
  /// and returns only the left cell. The start is always first, and a null or NotDeleted start
  /// gives an empty list.
  /// </summary>
  public List<RoadPoint> GetLine(RoadPoint roadPoint)
  {
   var results = new List<RoadPoint>();
   if (roadPoint == null || roadPoint.NotDeleted)
    return results;
   results.Add(roadPoint);
   RoadPoint lastPoint;
   if (HavePoint(roadPoint.Point + Vector2.left * CellWidth) || HavePoint(roadPoint.Point + Vector2.right * CellWidth))
   {
    Points.TryGetValue(
     PointAddress(roadPoint.Point + Vector2.left * CellWidth),
     out lastPoint);
    while (lastPoint != null && !lastPoint.NotDeleted &&
           !HavePoint(lastPoint.Point + Vector2.up * CellHeight) &&
           !HavePoint(lastPoint.Point + Vector2.down * CellHeight))
    {
     results.Add(lastPoint);
     Points.TryGetValue(
      PointAddress(lastPoint.Point + Vector2.left * CellWidth),
      out lastPoint);
    }

    Points.TryGetValue(
     PointAddress(roadPoint.Point + Vector2.right * CellWidth),
     out lastPoint);
    while (lastPoint != null && !lastPoint.NotDeleted &&
           !HavePoint(lastPoint.Point + Vector2.up * CellHeight) &&
           !HavePoint(lastPoint.Point + Vector2.down * CellHeight))
    {
     results.Add(lastPoint);
     Points.TryGetValue(
      PointAddress(lastPoint.Point + Vector2.right * CellWidth),
      out lastPoint);
    }
   }
   else
   {
    Points.TryGetValue(
     PointAddress(roadPoint.Point + Vector2.up * CellWidth),
     out lastPoint);
    while (lastPoint != null && !lastPoint.NotDeleted &&
           !HavePoint(lastPoint.Point + Vector2.right * CellHeight) &&
           !HavePoint(lastPoint.Point + Vector2.left * CellHeight))
    {
     results.Add(lastPoint);
     Points.TryGetValue(
      PointAddress(lastPoint.Point + Vector2.up * CellHeight),
      out lastPoint);
    }

    Points.TryGetValue(
     PointAddress(roadPoint.Point + Vector2.down * CellHeight),
     out lastPoint);
    while (lastPoint != null && !lastPoint.NotDeleted &&
           !HavePoint(lastPoint.Point + Vector2.right * CellHeight) &&
           !HavePoint(lastPoint.Point + Vector2.left * CellHeight))
    {
     results.Add(lastPoint);
     Points.TryGetValue(
      PointAddress(lastPoint.Point + Vector2.down * CellHeight),
      out lastPoint);
    }
    
   }

   return results;
  }

  protected void SelectRoadPart()
  {
      var worldPoint = GameCamera.instance.ScreenPointToNavCoord();
      var roadPoint = GetRoadPoint(worldPoint);
      // Set even when the cursor is off the road, which clears it to null; the highlight is shown
      // only for a hit.
      CurrentPoint = roadPoint;
      if (roadPoint != null)
      {
       var result = GetLine(roadPoint).ToArray();
       if (result.Length != 0)
       {
        RoadHighlight.instance.HighlightLine(result);
       }
      }
  }
  
  /// <summary>
  /// Clears the tag on every graph node under the cell.
  /// </summary>
  protected virtual void DeleteTags(RoadPoint roadPoint)
  {
   var nodesWithTag = roadPoint.GetPointNodes();
   foreach (var node in nodesWithTag)
   {
    node.Tag = 0;
   }
  }

  /// <summary>
  /// Waits one frame first, then adds CurrentPoint only if its cell is new, so clicking an existing
  /// cell just refreshes the mesh, the price text and the flags. A new cell gets CheckCross before
  /// it is recorded as unconfirmed.
  /// </summary>
  protected virtual IEnumerator AutomaticBuild(List<GraphNode> disabledNodes = null)
  {
      yield return null;
      if (CurrentPoint == null)
          yield break;
      if (!HavePoint(CurrentPoint.Point))
      {
       AddPoint(CurrentPoint);
       CheckCross(CurrentPoint);
       UnconfirmedPoints.Add(CurrentPoint);
      }
      ReBuild();
      GUIManager.Instance.GetWindow<UIRoadEditInterface>().UpdateText(GetPrice());
      RefreshFlags();
  }
  public abstract IEnumerator Delete();
  public abstract void SetTags(RoadPoint roadPoint);
  protected abstract int GetPrice();

  protected abstract void CheckCross(RoadPoint roadPoint);

  protected abstract void RefreshFlags();

  protected abstract void EditModeOn();

  protected abstract void EditModeOff();


  /// <summary>
  /// Truncates toward zero, so (2.7, -1.5) becomes "2_-1". Every lookup in Points goes through this
  /// key.
  /// </summary>
  public static string PointAddress(Vector2 pPoint)
  {
      return (int)pPoint.x + "_" + (int)pPoint.y;
  }


  public bool HavePoint(Vector2 pPoint)
  {
      return Points.ContainsKey(PointAddress(pPoint));
  }

  /// <summary>
  /// Builds a RoadPoint from the world position with the same constructor used for new cells, then
  /// scans for a cell with an equal Point; returns null if none matches.
  /// </summary>
  protected RoadPoint GetRoadPoint(Vector3 worldPoint)
  {
      var roadPointToFind = new RoadPoint(worldPoint, this);
      foreach (var roadPoint in Points.Values)
      {
          if (roadPoint.Point == roadPointToFind.Point)
              return roadPoint;
      }

      return null;
  }

  /// <summary>
  /// Encodes neighbours as a bitmask in Type: right 1, left 2, lower y 4, higher y 8. A cell with
  /// cells to its right and at higher y gets 9. CrossRailway cells keep their type, and a neighbour
  /// counts whatever its NotDeleted flag.
  /// </summary>
  protected virtual void ReCalPointTypes()
  {
      foreach (var point in Points.Values)
      {
          if (point.Type == RoadPointType.CrossRailway)
              continue;
          
          point.Type = RoadPointType.None;
          if (HavePoint(point.Point + new Vector2(CellWidth, 0)))
              point.Type += 1;

          if (HavePoint(point.Point + new Vector2(-CellWidth, 0)))
              point.Type += 2;

          if (HavePoint(point.Point + new Vector2(0, -CellHeight)))
              point.Type += 4;

          if (HavePoint(point.Point + new Vector2(0, CellHeight)))
              point.Type += 8;
      }
  }

  /// <summary>
  /// Linear search by Type; when nothing matches, the first settings entry is used.
  /// </summary>
  private RoadPointSettings GetPointSetting(RoadPointSettings[] Settings, RoadPoint pPoint)
  {
      foreach (var setting in Settings)
      {
          if (setting.Type == pPoint.Type) return setting;
      }

      return Settings[0];
  }
  /// <summary>
  /// Bubble sort of all cells by distance to currentPoint, nearest first, taking O(n²) steps in the
  /// cell count; if currentPoint is itself in Points it comes first at distance zero.
  /// </summary>
  protected virtual List<RoadPoint> GetSortedByDistancePoints(RoadPoint currentPoint)
  {
   RoadPoint[] sorted = new RoadPoint[Points.Count];
   Points.Values.CopyTo(sorted, 0);
   for(int x = 0; x < sorted.Length - 1; x++)
   {
    for (int i = 0; i < sorted.Length - x - 1; i++)
    { 
     if (Vector2.Distance(sorted[i].Point, currentPoint.Point) > Vector2.Distance(sorted[i + 1].Point, currentPoint.Point))
     { 
      var t = sorted[i];
      sorted[i] = sorted[i + 1];
      sorted[i + 1] = t;
     }
    }
 
   }
   return sorted.ToList();
  }

  /// <summary>
  /// True when any of the four edge neighbours exists; diagonals are not checked.
  /// </summary>
  public virtual bool HaveNeiberhoods(RoadPoint roadPoint)
  {
   if (HavePoint(roadPoint.Point + new Vector2(CellWidth, 0))
       || HavePoint(roadPoint.Point + new Vector2(-CellWidth, 0))
       || HavePoint(roadPoint.Point + new Vector2(0, -CellHeight))
       || HavePoint(roadPoint.Point + new Vector2(0, CellHeight)))
    return true;
   return false;
  }

  /// <summary>
  /// For each node with a nonzero tag, adds every cell whose nodes include it, so a cell covering
  /// several tagged nodes appears once per node.
  /// </summary>
  public virtual List<RoadPoint> FindRoadInNodes(List<GraphNode> nodes)
  {
      var results = new List<RoadPoint>();
      foreach (var graphNode in nodes)
      {
       if(graphNode.Tag == 0)
        continue;
       foreach (var p in Points.Values)
       {
        if (p.GetPointNodes().Contains(graphNode))
         results.Add(p);
       }
      }

      return results;
  }
  /// <summary>
  /// Takes the cell nearest to CurrentPoint, asks a RoadSearcher started there for a path to
  /// CurrentPoint, and drops that start cell from the result. An empty path becomes just
  /// CurrentPoint; no CurrentPoint or an empty road gives an empty list.
  /// </summary>
  protected List<RoadPoint> GetRoadForPoint()
  {

      var roadPoints = new List<RoadPoint>();
      var point = CurrentPoint;
      if (CurrentPoint == null)
          return roadPoints;
      var points = GetSortedByDistancePoints(CurrentPoint);
      if (points.Count == 0)
          return roadPoints;
      point = points.First();
      var roadSearcher = new RoadSearcher(this, point);
      roadPoints = roadSearcher.FindPath(CurrentPoint);
      if (point != null && roadPoints.Contains(point))
       roadPoints.Remove(point);
      if (roadPoints != null)
       if (roadPoints.Count == 0) roadPoints.Add(CurrentPoint);
      return roadPoints;
  }
  

  /// <summary>
  /// Removes unconfirmed cells from Points only; the mesh keeps showing them until ReBuild is
  /// called.
  /// </summary>
  public virtual void CancelChanges()
  {
      var allPoints = new RoadPoint[Points.Count];
      Points.Values.CopyTo(allPoints,0);
      
      foreach (var unconfirmedPoint in UnconfirmedPoints)
      {
       Points.Remove(RoadBase.PointAddress(unconfirmedPoint.Point));
      }
      UnconfirmedPoints.Clear();
  }

  /// <summary>
  /// Writes tags for every cell, not just new ones, then rebuilds the house fences.
  /// </summary>
  public virtual void ConfirmChanges(bool forced = false)
  {
      foreach (var point in Points.Values)
      {
        SetTags(point);
      }
      UnconfirmedPoints.Clear();
      HouseFenceBuilder.Instance.ReBuild();
  }

  /// <summary>
  /// Reuses one mesh, created on the first call and held through the MeshFilter's sharedMesh, and
  /// refills it from Points. Each cell adds 4 vertices and 6 indices, so the second cell writes
  /// vertices 4 to 7 and triangles 6,5,4 and 4,7,6. Pass false to keep the stored types.
  /// </summary>
  public void ReBuild(bool _autoUpdateTypes = true, RoadPointSettings[] settings = null)
  {
      if (settings != null)
          Settings = settings;
      if (_mesh == null)
      {
          var meshFilter = gameObject.GetComponent<MeshFilter>();
          meshFilter.sharedMesh = new Mesh();
          _mesh = meshFilter.sharedMesh;
      }
      _mesh.Clear();

      
      var pointCount = Points.Count;

      // Must run before the loop, because each cell's settings entry is chosen by its recalculated
      // Type.
      if (_autoUpdateTypes) ReCalPointTypes();

      var vertices = new Vector3[pointCount * 4];
      var triangles = new int[pointCount * 6];
      var uv = new Vector2[pointCount * 4];
      var vCounter = 0;
      var uvCounter = 0;
      var tCounter = 0;
      foreach (var coordPair in Points.Values)
      {
          var pointSetting = GetPointSetting(Settings,coordPair);
          var coordRect = coordPair.GetPointRect();
          triangles[tCounter++] = vCounter + 2;
          triangles[tCounter++] = vCounter + 1;
          triangles[tCounter++] = vCounter + 0;
          triangles[tCounter++] = vCounter + 0;
          triangles[tCounter++] = vCounter + 3;
          triangles[tCounter++] = vCounter + 2;
          // Corners go counter-clockwise from the lower-left in the XZ plane at height 0, and uv0
          // to uv3 below map to these same four corners.
          vertices[vCounter++] = new Vector3(coordRect.xMin, 0, coordRect.yMin);
          vertices[vCounter++] = new Vector3(coordRect.xMax, 0, coordRect.yMin);
          vertices[vCounter++] = new Vector3(coordRect.xMax, 0, coordRect.yMax);
          vertices[vCounter++] = new Vector3(coordRect.xMin, 0, coordRect.yMax);

          var spriteRect = pointSetting.sprite.UVs(Vector2.one*0.5f);
          var uv0 = new Vector2(spriteRect.xMin, spriteRect.yMin);
          var uv1 = new Vector2(spriteRect.xMax, spriteRect.yMin);
          var uv2 = new Vector2(spriteRect.xMax, spriteRect.yMax);
          var uv3 = new Vector2(spriteRect.xMin, spriteRect.yMax);
          Vector2 temp;
          // A right rotation moves each UV one corner back (corner 0 takes corner 3's), a left one
          // moves it forward; only one of the two applies, while the flips can stack on top of
          // either.
          if (pointSetting.rotateRight)
          {
              temp = uv0;
              uv0 = uv3;
              uv3 = uv2;
              uv2 = uv1;
              uv1 = temp;
          }
          else if (pointSetting.rotateLeft)
          {
              temp = uv0;
              uv0 = uv1;
              uv1 = uv2;
              uv2 = uv3;
              uv3 = temp;
          }

          // Mirrors horizontally by swapping the left and right UV of each row; flipY below swaps
          // the lower and upper UV of each column.
          if (pointSetting.flipX)
          {
              temp = uv3;
              uv3 = uv2;
              uv2 = temp;
              temp = uv0;
              uv0 = uv1;
              uv1 = temp;
          }

          if (pointSetting.flipY)
          {
              temp = uv3;
              uv3 = uv0;
              uv0 = temp;
              temp = uv2;
              uv2 = uv1;
              uv1 = temp;
          }

          uv[uvCounter++] = uv0;
          uv[uvCounter++] = uv1;
          uv[uvCounter++] = uv2;
          uv[uvCounter++] = uv3;
      }

      _mesh.vertices = vertices;
      _mesh.triangles = triangles;
      _mesh.uv = uv;
      _mesh.RecalculateNormals();
      _mesh.RecalculateBounds();
  }

  

  /// <summary>
  /// Writes each cell that is not NotDeleted as [x, y, IsCross] into an array stored under key;
  /// Deserialize re-adds the flagged cells from InitPoints.
  /// </summary>
  protected JsonObject Serialize(RoadPoint[] points, string key)
  {
      var pointsToSerialize = new JsonArray(points.Length);
      var counter = 0;
      foreach (var point in points)
      {
          if (point.NotDeleted)
              continue;
          var pointList1 = new float[2] {point.Point.x, point.Point.y};
          var pointList = new JsonArray
              {pointList1[0], pointList1[1],point.IsCross};
          pointsToSerialize.Add(pointList);
          ++counter;
      }

      var jDict = new JsonObject();
      jDict.Add(key, pointsToSerialize);
      return jDict;
  }

  /// <summary>
  /// Drops tags and cells, then reloads cells from the array under key, skipping entries with fewer
  /// than three values or whose world position gets a negative result from MapSimple.AreaGet.
  /// Stored x and y are offsets from the transform along x and z.
  /// </summary>
  protected virtual void Deserialize(JsonObject _data, string key)
  {
      foreach (var roadPoint in Points.Values)
      {
       DeleteTags(roadPoint);
      }
      Points.Clear();
      
      var pointsDict = _data.Get<JsonArray>(key);
      if (pointsDict != null)
         foreach (JsonArray pointDict in pointsDict)
         {
             if (pointDict.Count < 3)
             {
                 Debug.LogError("Error when deserializting the road. Point doesn't have 3 values: " + pointDict);
                 continue;
             }

             var offset = new Vector3(pointDict[0].Cast<float>(0), 0, pointDict[1].Cast<float>(0));
             var tilePosition = MapSimple.Instance.AreaGet(transform.position + offset);
             if (tilePosition < 0)
                 continue;
             var pointToAdd = new RoadPoint(offset.xz(),this);
             pointToAdd.IsCross = pointDict[2].Cast<bool>(false);
             AddPoint(pointToAdd);
         }
      // Merges InitPoints into the loaded cells: a cell already present takes its NotDeleted flag
      // and, for CrossRailway, its type; a missing NotDeleted one is added. Without saved data the
      // road is just InitPoints.
      if (pointsDict != null)
         foreach (var roadPoint in InitPoints)
         {
             RoadPoint p;
             if (Points.TryGetValue(PointAddress(roadPoint.Point), out p))
             {
                 if (roadPoint.Type == RoadPointType.CrossRailway)
                     p.Type = roadPoint.Type;
                 p.NotDeleted = roadPoint.NotDeleted;
             }
             else if(roadPoint.NotDeleted)
             {
                 roadPoint.Road = this;
                 AddPoint(roadPoint);
             }
         }
      else
      {
          Init(InitPoints);
      }
  }
 }
}
