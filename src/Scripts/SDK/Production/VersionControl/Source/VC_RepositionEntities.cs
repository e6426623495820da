/*
 * On upgrade, waits until the entities controller reports loaded, then creates view objects and
 * requests colliders for every entity of the player. It then moves default, clickable entities of
 * the pack's categories and entity types to free map space when their spot is taken. The player
 * and pack are held in static fields between ApplyPack and the one-shot load handler.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public class VCRepositionEntities : VCReactor<VCRepositionEntities.VersionUpdateInfo> {
    private static Player currentPlayer;
    private static VersionUpdateInfo currentPack;

    protected override void ApplyPack( Player _player, VersionUpdateInfo _pack ) {
        currentPlayer = _player;
        currentPack = _pack;
        // Removing before adding avoids a double subscription; when several packs apply, each call
        // overwrites the statics, so the last pack is the one used.
        EntitiesController.OnLoaded-=RepositionOnLoad;
        EntitiesController.OnLoaded+=RepositionOnLoad;
    }

    private static void RepositionOnLoad( EntitiesController entitiesController ) {
        EntitiesController.OnLoaded-=RepositionOnLoad;
        // Every entity gets its view object and colliders before any entity is moved.
        foreach (EntityBase ent in currentPlayer.Entities.GetEntities()) {
            ent.ViewObjectCreate();
            MapObject mo = ent.GetData<ComponentMapObjectData>().mapObject;
            if (mo == null) {
                continue;
            }
            mo.RequestColliders();
        }

        foreach (EntityCategory c in currentPack.Categories) {
            foreach (EntityBase ent in currentPlayer.Entities.GetEntities(c)) {
                ResetEnt(ent);
            }
        }

        foreach (EntityData d in currentPack.Entities) {
            foreach (EntityBase d1 in currentPlayer.Entities.GetEntities(d)) {
                ResetEnt(d1);
            }
        }

        // The statics are cleared once the work is done.
        currentPlayer = null;
        currentPack = null;
    }

    private static void ResetEnt(EntityBase _ent) {
        // Only entities still flagged default and clickable are moved; others keep their place.
        if (!_ent.IsDefault) {
            return;
        }
        Vector3 freeSpace;
        ComponentMapObjectData data = _ent.GetData<ComponentMapObjectData>();
        if (!data.IsClickable) {
            return;
        }
        _ent.ViewObjectCreate();
        // The entity moves only when its spot is occupied and a free spot was found; the new
        // position is then applied to the map.
        if (!Map.CheckFreeSpace(data.mapObject, _ent.ViewObjectWorldPosition) &&
            Map.FindFreeSpace(data.mapObject, _ent.ViewObjectWorldPosition, out freeSpace)) {
            _ent.ViewObjectWorldPosition = freeSpace;
            data.mapObject.ApplyToMap();
        }
    }

    [System.Serializable]
    public class VersionUpdateInfo : VCPackBase {
        public EntityCategory[] Categories = new EntityCategory[1];
        public EntityData[] Entities = new EntityData[0];
    }
}
