/*
 * Base for upgrade reactors. While enabled, it listens to the player's before- and
 * after-version-change events. For each pack whose UpdateTo is above the player's loaded version
 * and at or below the running version, it calls BeforeApplyPack and then ApplyPack.
 */
using Mimenia.SDK;
using UnityEngine;

[System.Serializable]
public class VCPackBase {
    public GameVersion UpdateTo;
}

public abstract class VCReactor<TPack> : MonoBehaviour where TPack : VCPackBase {
    public TPack[] Packs = new TPack[0];

    void OnEnable() {
        Player.OnBeforeVersionChanged += CallBeforeVersionChanged;
        Player.OnVersionChanged += CallVersionChanged;
    }

    void OnDisable() {
        Player.OnBeforeVersionChanged -= CallBeforeVersionChanged;
        Player.OnVersionChanged -= CallVersionChanged;
    }

    void CallVersionChanged(Player _player, GameVersion _gameVersion) {
        OnVersionChanged();
        foreach (TPack pack in Packs) {
            // With 1.2 loaded and 1.5 running, packs for 1.3 and 1.5 apply, while packs for 1.2
            // and 1.6 do not.
            if (Player.VersionCurrent >= pack.UpdateTo && _player.VersionLoaded < pack.UpdateTo) {
                ApplyPack(_player, pack);
            }
        }
    }

    void CallBeforeVersionChanged(Player _player, GameVersion gameVersion) {
        foreach (TPack pack in Packs) {
            if (Player.VersionCurrent >= pack.UpdateTo && _player.VersionLoaded < pack.UpdateTo) {
                BeforeApplyPack(_player, pack);
            }
        }
    }

    protected virtual void OnVersionChanged() {
    }

    protected virtual void BeforeApplyPack(Player _player, TPack _pack) {
    }

    protected virtual void ApplyPack(Player _player, TPack _pack) {
    }
}
