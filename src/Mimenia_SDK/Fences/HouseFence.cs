/*
 * Serializable link between a placed building and a fence from the database, keeping the tiles
 * built for it out of the inspector.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Plugins;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Fences {
    [Serializable]
    public class HouseFence {
        [Tooltip("Packed Id здания в сцене")]
        public ushort HouseId;
        [Tooltip("Id забора из БД")]
        public int FenceID;
        [HideInInspector] public List<FenceTile> FenceTiles = new List<FenceTile>();
    }
}
