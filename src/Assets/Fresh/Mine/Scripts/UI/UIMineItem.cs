/*
 * Drives one ore's on-screen motion: Move animates a fall between grid positions with a sound on
 * each landing, and PlayGather flies the item to a resource indicator and destroys it. Each call
 * keeps its coroutine so OnDisable can react to whichever one is still running.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIMineItem : MonoBehaviour {

    [Tooltip("Изображение предмета, котоый игрок получит при сборе. Не обязательно указывать")]
    public Image ItemImage;
    
    private Coroutine moveRoutine;
    private Coroutine playGatherRoutine;
    
    
    [Tooltip("Звуковой эффект для сбора предмета")]
    public string GatherSound = string.Empty;
    
    
    public EntityMine.OreItem Target { get; private set; }

    public virtual void Init( EntityMine.OreItem _ore ) {
        Target = _ore;
        
        if ( ItemImage != null )
            ItemImage.sprite = _ore.Container[ 0 ].Data.icon;
    }

    /// <summary>
    /// An interrupted move snaps back to zero, and an item disabled during its gather is destroyed,
    /// since its own routine would otherwise destroy it at the end.
    /// </summary>
    void OnDisable() {
        
        if ( moveRoutine != null ) {
            StopCoroutine( moveRoutine );
            moveRoutine = null;
            ((RectTransform)transform).anchoredPosition = Vector3.zero;
        }
        
        if ( playGatherRoutine != null ) {
            Destroy( gameObject );
        }
    }

    public Coroutine Move( Vector2 _positionStart, Vector2 _positionEnd, float _time ) {
        return moveRoutine = StartCoroutine( MoveRoutine( _positionStart, _positionEnd, _time ) );
    }

    IEnumerator MoveRoutine( Vector2 _start, Vector2 _end, float _time ) {

        var trans = (RectTransform)transform;
        
        var time = 0f;
        // Converts duration to a per-second rate; e.g. 0.9 s gives about 1.11, so time reaches 1
        // after 0.9 s.
        var timestep = 1 / _time;

        var gotSound = !string.IsNullOrEmpty( GatherSound );
        var moveDirection = 1;
        
        while ( time < 1 ) {
            time = Mathf.Min( 1, time + Time.deltaTime * timestep );

            var pos = Vector2.Lerp( _start, _end, Easing.easeOutBounce( 0, 1, time ) );
            
            if ( gotSound ) {
                var posDirection = Math.Sign( pos.y - trans.anchoredPosition.y );
                // Sound plays each time motion stops going downward, as at each landing of the
                // easing, and once more at the end.
                if ( posDirection != moveDirection && moveDirection < 0 )
                    AudioController.Play( GatherSound );

                moveDirection = posDirection;
            }
            
            trans.anchoredPosition = pos;

            yield return null;
        }

        if ( gotSound )
            AudioController.Play( GatherSound );
        
        moveRoutine = null;
    }

    public Coroutine PlayGather( ResourceIndicator _target ) {
        return playGatherRoutine = StartCoroutine( PlayGatherAnimator( _target ) );
    }

    /// <summary>
    /// Reparented beside the indicator with world position kept, the item rises on an arc peaking 3
    /// units above the line at mid-flight. Scale stays 1 until time 0.75, then shrinks linearly to
    /// 0; e.g. time 0.875 gives 0.5.
    /// </summary>
    protected virtual IEnumerator PlayGatherAnimator( ResourceIndicator _target ) {
        var trans = transform;
        var startPosition = trans.position;
        var endPosition = _target.transform.position + Vector3.up;
        
        trans.SetParent( _target.transform.parent, true );
        
        var images = GetComponentsInChildren< Image >();
        foreach ( var image in images )
            image.material = Materials.Get( MaterialType.UIPostDraw );

        float time = 0;

        while ( time < 1 ) {
            time = Mathf.Min( 1, time + Time.deltaTime );
            trans.position = Vector3.Lerp( startPosition, endPosition, time ) + Vector3.up * Mathf.Sin( time * Mathf.PI ) * 3f;
            trans.localScale = Mathf.Min( 1, 4 * ( 1 - time ) ) * Vector3.one;
            
            yield return null;
        }

        if ( !string.IsNullOrEmpty( GatherSound ) )
            AudioController.Play( GatherSound );
            
        _target.FinalPulse();
        Destroy( gameObject );
    }
}
