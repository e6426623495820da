/*
 * Adds grid-node helpers. One steps from a node to its neighbour in the active A* grid graph. The
 * other scans the map objects whose safety zones cover a node and returns the first one of a given
 * entity category.
 */
using Mimenia.SDK.Entities;
using Pathfinding;

public static partial class Extensions
{
	// UP is +z, RIGHT is +x on the grid
	public static GraphNode GetNeighboor(this GraphNode _node, Direction _direction)
	{
		GridGraph _graph = AstarPath.active != null ? AstarPath.active.astarData.gridGraph : null;
		GridNode _gridNode = _node as GridNode;
		if (_graph == null || _gridNode == null) return null;
		// The flat node index is row-major. With Width 10, index 23 gives x 3 and z 2.
		int _x = _gridNode.NodeInGridIndex % _graph.Width;
		int _z = _gridNode.NodeInGridIndex / _graph.Width;
		switch (_direction)
		{
			case Direction.UP: return _graph.GetNode(_x, _z + 1);
			case Direction.DOWN: return _graph.GetNode(_x, _z - 1);
			case Direction.LEFT: return _graph.GetNode(_x - 1, _z);
			// Covers RIGHT and any other direction value.
			default: return _graph.GetNode(_x + 1, _z);
		}
	}

	// the map object of that category whose safety zone covers the node
	public static MapObject GetMapObjectBySafetyNode(this GraphNode _node, EntityCategory _category)
	{
		if (_node == null || _node.SafetyZones == null) return null;
		foreach (MapObject _object in _node.SafetyZones)
		{
			EntityBase _entity = _object != null && _object.data != null ? _object.data.Entity : null;
			if (_entity == null) continue;
			EntityBuilder _builder = _entity as EntityBuilder;
			if ((_builder != null ? _builder.Entity.Category : _entity.EntityData.Category) == _category) return _object;
		}
		return null;
	}
}
