/*
 * Serializable data holding a single entity prefab reference.
 */
using System;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Entities {
	[Serializable]
	public class EntityLevelData {
		public EntityBase entityLevelPrefab;
	}
}
