/*
 * Keeps a map object fixed in place, and returns no save data while it still sits at its default
 * position.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using UnityEngine;

public class EntityStatic : EntityBase {
	protected ComponentMapObjectData Map;

	protected override void Init() {
		base.Init();

		Map = GetData<ComponentMapObjectData>();
		if (Map != null) {
			Map.IsDraggable = false;
		}
	}

	public override JsonObject Serialize() {
		Vector3? def = EntitiesController.GetDefaultPosition(ID);
		if (def != null) {
			// A squared distance below 0.05 (about 0.22 units) counts as unmoved, so null is
			// returned instead of data.
			if ((def.Value - ViewObjectPosition).sqrMagnitude < .05f) {
				return null;
			}
		}

		return base.Serialize();
	}
}
