/*
 * On upgrade, sets the view position of every default entity in the pack's categories and entity
 * types back to its stored default position.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;

public class VCResetEntities : VCReactor<VCResetEntities.VersionUpdateInfo> {
    protected override void ApplyPack(Player _player, VersionUpdateInfo _pack) {
        foreach (EntityCategory c in _pack.Categories) {
            foreach (EntityBase ent in _player.Entities.GetEntities(c)) {
                ResetEnt(ent);
            }
        }

        foreach (EntityData d in _pack.Entities) {
            foreach (EntityBase d1 in _player.Entities.GetEntities(d)) {
                ResetEnt(d1);
            }
        }
    }

    void ResetEnt(EntityBase _ent) {
        // Entities not flagged default, or without stored defaults, are left untouched.
        if (!_ent.IsDefault || _ent.Defaults == null) {
            return;
        }
        _ent.ViewObjectPosition = _ent.Defaults.Position;
    }

    [System.Serializable]
    public class VersionUpdateInfo : VCPackBase {
        public EntityCategory[] Categories = new EntityCategory[1];
        public EntityData[] Entities =  new EntityData[0];
    }
}
