/*
 * Replaces the plain gather with a chest sequence: play "open", wait out the rest of that clip,
 * spawn InsidesPrefab at the chest's spot and fly it to the indicator, then shrink the chest to
 * nothing over one second and destroy it.
 */
using System.Collections;
using UnityEngine;

public class UIMineChest : UIMineItem {

    public Animator Anim;
    public UIMineItem InsidesPrefab;

    protected override IEnumerator PlayGatherAnimator( ResourceIndicator _target ) {
        
        Anim.Play( "open" );
        
        yield return null;
        
        var state = Anim.GetCurrentAnimatorStateInfo( 0 );
        
        // One frame after Play the state reflects "open"; e.g. a 1.2 s clip at normalized time
        // 0.25 leaves 0.9 s.
        yield return new WaitForSeconds( state.length * ( 1 - state.normalizedTime ) );
        
        var gatherObject = Instantiate( InsidesPrefab.gameObject ).GetComponent< UIMineItem >();
        gatherObject.transform.SetParent( transform.parent, true );
        gatherObject.transform.position = transform.position;

        gatherObject.Init( Target );
        
        yield return gatherObject.PlayGather( _target );
        
        var time = 0f;
        while ( time < 1 ) {
            time = Mathf.Min( 1, time + Time.deltaTime );
            transform.localScale = Vector3.one * Easing.easeInOutCirc( 1, 0, time );
            yield return null;
        }
        
        Destroy( gameObject );
    }
}
