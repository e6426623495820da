/*
 * Map placement component that links entity categories to the windows opened when such an entity
 * is clicked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public class ComponentMapObject : ComponentBase<ComponentMapObjectSettings, ComponentMapObjectData>
	{
		[Serializable]
		public class WindowLink
		{
			public EntityCategory Category;
			public TypeSerialized Window;
		}

		public List<WindowLink> Windows = new List<WindowLink>();

		public override string NameShort()
		{
			return "MAP";
		}

		public override string NameFull()
		{
			return "Map Object";
		}

		public static Bounds? GetBounds(EntityBase _entity, bool _ceiled)
		{
			var data = _entity.GetData<ComponentMapObjectData>();
			if (data == null)
			{
				return null;
			}
			var size = _ceiled ? data.MapSize.CeilXZ() : data.MapSize;
			// The centre sits half the height above the view position, so the box rests on it:
			// size (2,3,2) puts the centre 1.5 up.
			return new Bounds(_entity.ViewObjectWorldPosition + Vector3.up * size.y * 0.5f, size);
		}
	}
}
