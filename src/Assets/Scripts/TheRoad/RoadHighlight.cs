/*
 * A single shared highlight that fades a sprite in over a road cell or a straight run of cells,
 * first fading out any highlight already shown.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Road;
using UnityEngine;

public class RoadHighlight : MonoBehaviour
{
    public static RoadHighlight instance;

    [SerializeField] private Transform highlight;
    [SerializeField] private UnityEngine.UI.Image sprite;
    [SerializeField] private TweenAlpha alphaTweener;
    RoadPoint currentPoint;
    void Awake()
    {
     instance = this;
    }

    void OnDestroy()
    {
     instance = null;
    }
    void Start () {
        alphaTweener.duration = 0.2f;
    }

    public void HighlightEnableRoad(RoadPoint goalPoint)
    {
        // Skips re-highlighting the cell already shown, and highlights only in edit mode and for
        // cells that report themselves available.
        if (currentPoint == null || currentPoint.Point != goalPoint.Point)
        {
         if (goalPoint.Road.EditMode && goalPoint.IsAvailible())
         {
          ShowHighlight(new Vector3(goalPoint.PointToWorld.x,0,goalPoint.PointToWorld.y),new Vector2(goalPoint.Road.CellWidth,goalPoint.Road.CellHeight));
          currentPoint = goalPoint;
         }
        }
    }

    public void HighlightLine(RoadPoint[] roadPoints)
    {
        if (roadPoints.Length == 0)
         return;
     var first = roadPoints.First();
     var road = first.Road;
     // The run counts as horizontal when its first cell has a left or right neighbour, matching
     // GetLine. Three horizontal cells of width 1 starting at x 5 give size (3, 1) and a centre x
     // of 5 + (3 - 1) / 2 = 6.
     var sizeVector = road.HavePoint(first.Point + Vector2.left * road.CellWidth) || road.HavePoint(first.Point + Vector2.right * road.CellWidth)
      ? new Vector2(road.CellWidth * roadPoints.Length, road.CellHeight) 
      : new Vector2(road.CellWidth, road.CellHeight * roadPoints.Length);
     
     var minX = float.MaxValue;
     var minY = float.MaxValue;
     foreach (var roadPoint in roadPoints)
     {
      if (roadPoint.PointToWorld.x < minX)
       minX = roadPoint.PointToWorld.x;
      if (roadPoint.PointToWorld.y < minY)
       minY = roadPoint.PointToWorld.y;
     }
     var position = new Vector3(minX + (sizeVector.x - road.CellWidth) / 2f, 0, minY + (sizeVector.y - road.CellHeight) / 2f);
     ShowHighlight(position, sizeVector);

    }
    public void HideDeleteButton()
    {
    if (TheRoad.Instance != null)
    {
     TheRoad.Instance.DeleteButton.gameObject.SetActive(false);
    }
    if (Path.Instance != null)
    {
     Path.Instance.DeleteButton.gameObject.SetActive(false);
    }
    }

    /// <summary>
    /// The sprite is sized at 200 per world unit, and the transform is raised by 0.1 on each axis.
    /// </summary>
    void ShowHighlight(Vector3 position, Vector2 size)
    {
        
        StartCoroutine(ShowRoutine(() =>
        {
         sprite.gameObject.SetActive(true);
         // Cleared so the fade-in does not trigger the hide callback that Hide sets.
         alphaTweener.onFinished = null;
         alphaTweener.PlayForward();
         sprite.rectTransform.sizeDelta = new Vector2(200f * size.x, 200f * size.y);
         highlight.position = new Vector3(position.x,position.y,position.z)  +new Vector3(0.1f,0.1f,0.1f);
        }));
      
    }

    delegate void EventHandler();
    /// <summary>
    /// Waits until any running fade-out has deactivated the sprite before showing the new one.
    /// </summary>
    IEnumerator ShowRoutine(EventHandler onShow)
    {
     if (sprite.gameObject.activeSelf)
     {
      Hide();
     }
     while (sprite.gameObject.activeSelf)
     {
      yield return null;
     }
     onShow.Invoke();
    }
    public void Hide()
    {
     // Replaces the finish callback so the sprite is turned off only once the reverse fade ends.
     alphaTweener.onFinished = new List<EventDelegate>
     {
      new EventDelegate(delegate
      {
       sprite.gameObject.SetActive(false);
      })
     };
     alphaTweener.PlayReverse();
    }
}
