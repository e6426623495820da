using UnityEngine;

/// <summary>
/// Holds the vehicle route as an ordered list of node transforms.
/// </summary>
public class BezierPath : MonoBehaviour
{
    /// <summary>
    /// The nodes of the path.
    /// </summary>
    public Transform[] nodes;

    /// <summary>
    /// Gets the node at the index.
    /// </summary>
    /// <param name="index">The index of the node.</param>
    public Vector3 this[int index]
    {
        get
        {
            return nodes[index].position;
        }
    }

    /// <summary>
    /// Gets the number of nodes.
    /// </summary>
    public int count
    {
        get
        {
            return nodes.Length;
        }
    }

    /// <summary>
    /// Gets transform containing the reverse path nodes.
    /// </summary>
    public Transform[] reverseNodes
    {
        get
        {
            // Builds a new reversed array on every call; the node transforms themselves are
            // shared.
            Transform[] temprary = new Transform[nodes.Length];
            for(int i = 0; i < nodes.Length; i++)
            {
                temprary[i] = nodes[nodes.Length - 1 - i];
            }
            return temprary;
        }
    }

    /// <summary>
    /// When the component is reset in the editor, the nodes are refilled from the child transforms
    /// in hierarchy order.
    /// </summary>
    private void Reset()
    {
        nodes = new Transform[transform.childCount];
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            nodes[i] = transform.GetChild(i);
        }
    }
}
