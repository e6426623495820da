/*
 * Keeps a producer's map footprint as a 2D yard size and gives access to the unit path carried by
 * its view object.
 */
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	[RequireComponent(typeof(ComponentFilter))]
	public class EntityFarm : EntityProducer
	{
	    public Vector2 YardSize;
		protected override void Init()
		{
			base.Init();
		    var map   = this.GetData<ComponentMapObjectData>();
		    // MapSize has three axes and only x and z are kept, so a size of (4, 1, 6) gives a
		    // yard of (4, 6).
		    YardSize = new Vector2(map.MapSize.x, map.MapSize.z);
		}

		public UnitPath GetPath()
		{
			// Returns null when there is no view object or no UnitPathMono below it.
			if(ViewObject == null) return null;
			var mono = ViewObject.GetComponentInChildren<UnitPathMono>();
			return mono != null ? mono.Path : null;
		}

		protected override void OnViewEnable()
		{
			base.OnViewEnable();
		}
	}
}
