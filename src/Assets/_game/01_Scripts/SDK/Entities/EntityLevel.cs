using System;
using Mimenia.SDK.Entities.Delegates;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Keys;
using UnityEngine;

namespace Mimenia.SDK.Entities {
	[Serializable]
	public class EntityLevelData {
		public EntityBase entityLevelPrefab;
	}
}
