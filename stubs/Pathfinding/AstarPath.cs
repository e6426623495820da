// Stand-in for the A* Pathfinding Project (3.x API): the scene component that holds the graphs.
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData astarData = new AstarData();

    private void Awake()
    {
        active = this;
        Scan();
    }

    private void OnDestroy()
    {
        if (active == this)
            active = null;
    }

    public void Scan()
    {
        astarData.Awake();
        foreach (var graph in astarData.graphs)
            graph.Scan();
    }
}

namespace Pathfinding
{
    [System.Serializable]
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        public GridGraph gridGraph { get; private set; }

        public void Awake()
        {
            gridGraph = null;
            foreach (var graph in graphs)
            {
                gridGraph = graph as GridGraph;
                if (gridGraph != null)
                    break;
            }
        }
    }

    public abstract class NavGraph
    {
        public abstract void Scan();
    }
}
