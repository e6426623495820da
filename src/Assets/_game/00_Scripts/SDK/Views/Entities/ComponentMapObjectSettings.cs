/*
 * Holds placement settings for a map object (footprint size, an optional height override, entrance
 * points and an area group mask) and picks a drag-validation rule for it. GetDragLogic returns a
 * delegate that decides whether a dragged object may sit over a given pathfinding node. Yard units
 * must land on a yard that accepts their type and has room. Decorations only need an empty node or
 * one they already occupy. Any other object gets null.
 */
using System;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public class
		ComponentMapObjectSettings : ComponentSettingsBase
	{
		[SettingCategoryGlobal]
		public MapObject.Type ObjectType;

		public Vector3 Size;

		[SettingCategoryGlobal]
		public bool Storeable;

		[SerializeField]
		private float tentHeight;

		[SerializeField]
		private bool IsUsedTentHeight;

		[SettingCategoryGlobal]
		public bool SpecifyEntrance;

		[SettingCategoryGlobal]
		public uint AreaGroupMask = uint.MaxValue;

		public Vector3 EntrancePosition = Vector3.zero;
		public Vector3 PreEntrancePosition = Vector3.zero;

		public Vector3 WorldSize
		{
			get { return new Vector3(Size.x, TentHeight, Size.z); }
		}

		public float TentHeight {
			// With the override flag off, the footprint's own Y is the height, so WorldSize then
			// equals Size.
			get { return IsUsedTentHeight ? tentHeight : Size.y; }
		}

		public Func<MapObject, EntityData, Pathfinding.GraphNode, bool> GetDragLogic ()
		{
			if (ObjectType == MapObject.Type.YardUnit) {
				return ByYard;
			}

			if (((EntityData) Data).Category == EntityCategory.Decoration) {
				return IgnoreSafety;
			}

			return null;
		}

		private static bool IgnoreSafety (MapObject _objectDragging, EntityData _entityDragging,
			Pathfinding.GraphNode _nodeUnder)
		{
			return _nodeUnder.mapObject == _objectDragging || _nodeUnder.mapObject == null;
		}

		private static bool ByYard (MapObject _objectDragging, EntityData _entityDragging, Pathfinding.GraphNode _nodeUnder)
		{
			if (_nodeUnder.mapObject == null) {
				return false;
			}

			EntityYard yard = _nodeUnder.mapObject.data.Entity as EntityYard;

			if (yard == null) {
				return false;
			}

			if (yard.UnitType != _entityDragging) {
				return false;
			}

			// A missing or non-positive "max" (default -1) means no unit limit; with max 3 and 3
			// units already in the yard, the drop is rejected.
			int max = FilterValues.GetValue (yard.EntityData, "max", -1);

			return max <= 0 || yard.Units.Count < max;
		}
	}
}
