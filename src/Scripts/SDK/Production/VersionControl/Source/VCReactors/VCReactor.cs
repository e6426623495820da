/*
 * Non-generic reactor that calls OnVersionChanged only when the reported previous version is below
 * TargetVersion and the running version has reached it.
 */
using Mimenia.SDK;
using UnityEngine;

public abstract class VCReactor : MonoBehaviour {
    public GameVersion TargetVersion;

    protected virtual void OnEnable() {
        Player.OnVersionChanged += CallVersionChanged;
    }

    protected virtual void OnDisable() {
        Player.OnVersionChanged -= CallVersionChanged;
    }

    void CallVersionChanged( Player _player, GameVersion _gameVersion ) {
        if ( _gameVersion < TargetVersion && GameVersion.Current >= TargetVersion ) {
            OnVersionChanged( _player );
        }
    }

    protected virtual void OnVersionChanged( Player _player ) {
    }

    protected virtual void Reset() {
        TargetVersion = GameVersion.Current;
    }
}
