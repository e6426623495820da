/*
 * Plays a one-off strike effect for a tool on a mine tile. The coroutine spawns the tool's prefab
 * in the ore layer at the tile's grid position, plays its sound if one is set, waits for its
 * Duration and then destroys it. Duration and Sound are read from the spawned copy, not from any
 * shared instance.
 */
using System.Collections;
using UnityEngine;

public class UIMineToolAnimation : MonoBehaviour {

    [Tooltip("Длительность анимации удара")]
    public float Duration = 0.5f;
    [Tooltip("Звуковой эффект удара")]
    public string Sound = string.Empty;

    public static IEnumerator PlayAnimation( UIMine _mine, EntityMine.Tile _tile, EntityMineSettings.Tool _tool, EntityMine.Tile[] _targets ) {
        if ( _tool.ToolPrefab == null || _tile == null )
            yield break;

        var strike = Instantiate( _tool.ToolPrefab.gameObject ).GetComponent< UIMineToolAnimation >();
        var trans = (RectTransform)strike.transform;
        trans.SetParent( _mine.OresLayout, false );
        trans.anchoredPosition = _mine.GetGridPosition( _tile.X, _tile.Y, false );

        if ( !string.IsNullOrEmpty( strike.Sound ) )
            AudioController.Play( strike.Sound );

        yield return new WaitForSeconds( strike.Duration );

        Destroy( strike.gameObject );
    }
}
