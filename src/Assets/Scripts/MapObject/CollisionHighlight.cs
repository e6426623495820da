/*
 * Marks the grid nodes where a map object cannot be placed, with one pooled cell marker per node.
 * The latest Awake sets the shared instance, and OnDestroy clears it.
 */
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class CollisionHighlight : MonoBehaviour
{
    public static CollisionHighlight instance;

    [SerializeField] private Transform cellPrefab;
    private readonly List<Transform> cells = new List<Transform>();

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    public void ShowCollisions(MapObject _mapObject, List<GraphNode> _nodes, bool _smart)
    {
        HideCollisions();
        List<GraphNode> blocked = _nodes.FindAll(t => !Map.NodeIsAvailable(_mapObject, t));
        // When the check is not smart, one blocked node marks the whole footprint. For example,
        // one blocked node out of four shows all four cells.
        if (!_smart && blocked.Count > 0)
            blocked = _nodes;
        for (int i = 0; i < blocked.Count; i++)
        {
            // Cells are reused across calls and the pool only grows, by one new cell each time the
            // index reaches the current pool size.
            if (i == cells.Count)
                cells.Add(Instantiate(cellPrefab, transform));
            cells[i].position = (Vector3)blocked[i].position;
            cells[i].gameObject.SetActive(true);
        }
    }

    public void HideCollisions()
    {
        foreach (Transform cell in cells)
            cell.gameObject.SetActive(false);
    }
}
