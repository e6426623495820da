/*
 * Builds a box-shaped tent from sprite pieces sized in grid cells and plays its drop, idle, open
 * and close animations. Setting Size calls Regenerate. Regenerate rebuilds every piece under a new
 * holder and wraps that holder in a billboard root, leaving Trans3D pointing at the geometry and
 * Trans at the root. When enabled, the component hooks the events of the ITent found on the same
 * object's EntityView: a confirm drops the tent into place, and the final click opens it. Opening
 * and closing share one guard and wait for the current idle move to end. Each then scatters the
 * pieces, calls the owner's Build and finally destroys this object.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Candlelight;

/// <summary>
/// Сборка тента.
/// </summary>
public class TentGenerator : MonoBehaviour
{
    /// <summary>
    /// Contract of the entity behind this view. OnConfirm(true) triggers the drop animation,
    /// OnFinalClick triggers the open animation, and Build is called after the pieces have been
    /// thrown off during open or close.
    /// </summary>
    public interface ITent
    {
        event System.Action<bool> OnConfirm;
        event System.Action OnFinalClick;

        void Build();
    }

    /// <summary>
    /// Lets a piece run its own break-up during opening instead of being turned into a flying
    /// particle.
    /// </summary>
    public interface ITentPart
    {
        void PlayDestroy(TentGenerator _owner);
    }

    [Tooltip("Размер тента в клетках")]
    [SerializeField]
    [PropertyBackingField( "Size" )]
    private Vector3 size;
    /// <summary>
    /// Setting it rounds X and Z up to whole cells with a minimum of 1, keeps Y (the height)
    /// unchanged and rebuilds the whole tent. For example, (2.3, 1.5, 0.4) becomes (3, 1.5, 1).
    /// </summary>
    public Vector3 Size
    {
        get { return size; }
        set
        {
            value = new Vector3( Mathf.Max( Mathf.Ceil( value.x ), 1 ), value.y, Mathf.Max( 1, Mathf.Ceil( value.z ) ) );
            size = value;
            Regenerate();
        }
    }

    [Header( "Tent" )]
    public Sprite TentUp;
    public Sprite TentSideOverlay;
    public Sprite TentSide;
    public Sprite TentShadow;
    public GameObject ShadowBox;
    
    [Header( "Pegs" )]
    public Sprite MiddlePeg;
    public Sprite SidePeg;

    [Header( "Ribbon" )]
    public Sprite RibbonUp;
    public Sprite RibbonSide;
    public Sprite RibbonMain;
    public GameObject BalloonsPrfab;

    /// <summary>
    /// Write-only switch for every renderer collected in RibbonParts; it does nothing while
    /// RibbonParts is null. While playing on an active object it also starts or stops the fade-in
    /// and idle coroutines by name. Starting them by string is what lets
    /// StopCoroutine("animateIdle") elsewhere stop the idle loop.
    /// </summary>
    public bool RibbonVisible
    {
        set
        {
            if ( RibbonParts == null )
            {
                return;
            }
            foreach ( var o in RibbonParts )
            {
                o.gameObject.SetActive( value );
            }
            if ( gameObject.activeSelf && Application.isPlaying )
            {
                if ( value )
                {
                    StartCoroutine( "animateRibbon" );
                    StartCoroutine( "animateIdle" );
                }
                else
                {
                    StopCoroutine( "animateRibbon" );
                    StopCoroutine( "animateIdle" );
                }
            }
        }        
    }

    [Header( "Misc" )]
    public SpriteRenderer Shine;
    public SpriteRenderer ShinePart;
    public SpriteRenderer BoomEffect;
    public ParticleSystem[] DustEffects;

    [SerializeField]
    private bool ShowInternalFields;

    [ConditionVisible( "ShowInternalFields", "true" )]
    [SerializeField]
    private Transform Trans;

    [ConditionVisible( "ShowInternalFields", "true" )]
    [SerializeField]
    private Transform Trans3D;

    [ConditionVisible( "ShowInternalFields", "true" )]
    [SerializeField]
    private Transform Insides;

    [ConditionVisible( "ShowInternalFields", "true" )]
    [SerializeField]
    private List<Transform> Parts;
    [ConditionVisible( "ShowInternalFields", "true" )]
    [SerializeField]
    private List<Transform> PartsTop;
    [ConditionVisible( "ShowInternalFields", "true" )]
    [SerializeField]
    private List<Transform> PartsSide;

    [ConditionVisible( "ShowInternalFields", "true" )]
    [SerializeField]
    private SpriteRenderer[] RibbonParts;

    /// <summary>
    /// Entity taken from the EntityView in OnEnable. It stays null when the view is missing or the
    /// cast fails; then no events are hooked and Build is skipped.
    /// </summary>
    private ITent owner;

    /// <summary>
    /// Set by the first AnimateOpen or AnimateClose and never cleared, so only one of the two ever
    /// runs on a given tent.
    /// </summary>
    private bool isAnimated;
    /// <summary>
    /// Spread in degrees over which the opening shine rays are fanned.
    /// </summary>
    private const float range = 100f;
    /// <summary>
    /// Random jitter in degrees for each shine ray. It is also reused as the shine's spin speed in
    /// degrees per second.
    /// </summary>
    private const float random = 30f;

    /// <summary>
    /// Multiplies the width and depth of each side panel, but not its height or its placement.
    /// </summary>
    public float sideScale = 1;

    /// <summary>
    /// False only while animateIdle is in the middle of a move. Open and close wait for it to
    /// become true, so the idle loop is stopped between moves rather than halfway through a tween.
    /// </summary>
    private bool waitAnimationFinished = true;

    private void OnEnable()
    {
        // Dust stays hidden until a drop, open or close plays it.
        foreach ( var p in DustEffects )
        {
            p.gameObject.SetActive( false );
        }
        var view = GetComponent<EntityView>();
        if ( view == null )
        {
            return;
        }
        owner = view.Entity as ITent;
        if ( owner == null )
        {
            return;
        }
        owner.OnConfirm += OnConfirm;
        owner.OnFinalClick += AnimateOpen;
    }


    private void OnDisable()
    {
        if ( owner == null )
        {
            return;
        }
        owner.OnConfirm -= OnConfirm;
        owner.OnFinalClick -= AnimateOpen;
    }

    /// <summary>
    /// Only a positive confirmation plays the drop.
    /// </summary>
    private void OnConfirm( bool b_ )
    {
        if ( b_ )
        {
            StartCoroutine( animatePut() );
        }
    }

    /// <summary>
    /// Waits one frame first so particle systems just told to Play report isPlaying. It then polls
    /// each frame until none is playing and hides them all again. Open and close yield on it before
    /// destroying the object.
    /// </summary>
    private IEnumerator WaitForDust()
    {
        yield return null;
        while ( true )
        {
            bool playing = false;
            foreach ( var dust in DustEffects )
            {
                if ( dust.isPlaying )
                {
                    playing = true;
                    break;
                }
            }
            if ( !playing )
                break;
            yield return null;
        }
        foreach ( var p in DustEffects )
            p.gameObject.SetActive( false );
    }

    /// <summary>
    /// Trans3D falls onto its resting position over about a third of a second, since time grows
    /// three times faster than real time. The offset is (0.8 − ((time − 0.38)·1.497)³)·0.5. At time
    /// 0 it is about 0.49 units up and at time 1 about 0, so the cubic gives a slow start and a
    /// fast landing.
    /// </summary>
    private IEnumerator animatePut()
    {
        var init = Trans3D.localPosition;
        float time = 0;
        while ( time < 1f )
        {
            Trans3D.localPosition = init + Vector3.up * ( 0.8f - Mathf.Pow( ( -0.38f + time ) * 1.497f, 3f ) ) * 0.5f;
            time += Time.deltaTime * 3f;
            yield return null;
        }

        // The landing: dust, a short camera shake, then a squash-and-stretch on scale. Position
        // and scale are reset before the tween so it starts from rest.
        foreach ( var p in DustEffects )
        {
            p.gameObject.SetActive( true );
            p.Play();
        }
        GameCamera.SetCameraShake( 1000, true, 0.3f );
        
        Trans3D.localPosition = init;
        Trans3D.localScale = Vector3.one;

        TweenScaleMulti.Begin( Trans3D.gameObject, 0.5f, Vector3.one, new Vector3( 1.3f, 0.6f, 1.3f ),
            new Vector3( 0.9f, 1.2f, 0.9f ),
            Vector3.one );


        StartCoroutine( WaitForDust() );
    }

    /// <summary>
    /// Fades every ribbon renderer from transparent to opaque white over one second. It forces full
    /// white at the end because the last frame's alpha stays below 1.
    /// </summary>
    private IEnumerator animateRibbon()
    {
        float time = 0;
        while ( time < 1 )
        {
            Color clr = Color.white;
            clr.a = time;
            foreach ( var ribbon in RibbonParts )
            {
                ribbon.color = clr;
            }
            time += Time.deltaTime;
            yield return null;
        }
        foreach ( var ribbonPart in RibbonParts )
        {
            ribbonPart.color = Color.white;
        }
        yield break;
    }
    /// <summary>
    /// Loops for as long as the coroutine runs: one randomly chosen wobble, then a rest of 2 to 4
    /// seconds.
    /// </summary>
    private IEnumerator animateIdle()
    {
        var posMid = Trans3D.localPosition;
        while ( true )
        {
            waitAnimationFinished = false;
            int actionType = Random.Range( 1, 3 );
            switch ( actionType )
            {
                case 0:
                    var posCurrent = Trans3D.localPosition;
                    float time = 0;
                    TweenScaleMulti.Begin( Trans3D.gameObject, 1f, Vector3.one,
                        Vector3.one, new Vector3( 1.03f, 0.99f, 1.03f ), Vector3.one );
                    var posTarget = posMid + Vector3.one.RandomXZ( -0.1f, 0.1f );

                    while ( time <= 1 )
                    {
                        Trans3D.localPosition = Vector3.Lerp( posCurrent, posTarget, time );
                        time += Time.deltaTime;
                        yield return null;
                    }
                    break;
                case 1:
                    TweenScaleMulti.Begin( Trans3D.gameObject, 1f, Vector3.one,
                        Vector3.one, new Vector3( 0.98f, 1.10f, 0.98f ), new Vector3( 0.97f, 1.12f, 0.97f ),
                        new Vector3( 1.02f, 0.93f, 1.02f ), Vector3.one );
                    break;
                // Jump: a short squash, then a stretch while the body rises along a sine arc
                // peaking 0.8 units up over about two thirds of a second, then a landing squash.
                // The waits on twn.enabled keep the next tween from overriding the one still
                // running.
                case 2:
                    var twn = TweenScaleMulti.Begin( Trans3D.gameObject, 0.15f, Vector3.one,
                        Vector3.one, new Vector3( 1.05f, 0.95f, 1.05f ) );
                    while ( twn.enabled )
                    {
                        yield return null;
                    }
                    TweenScaleMulti.Begin( Trans3D.gameObject, 0.3f, Vector3.one,
                        new Vector3( 1.05f, 0.95f, 1.05f ), new Vector3( 0.9f, 1.15f, 0.9f ), new Vector3( 0.95f, 1.1f, 0.95f ) );
                    time = 0;
                    var pos = Trans3D.localPosition;
                    while ( time <= 1 )
                    {
                        Trans3D.localPosition = pos + Vector3.up * Mathf.Sin( time * Mathf.PI ) * 0.8f;
                        time += Time.deltaTime * 1.5f;
                        yield return null;
                    }
                    Trans3D.localPosition = pos;
                    twn = TweenScaleMulti.Begin( Trans3D.gameObject, 0.6f, Vector3.one,
                        new Vector3( 1.05f, 0.95f, 1.05f ), new Vector3( 1.09f, 0.88f, 1.09f ),
                        new Vector3( 0.98f, 1.05f, 0.98f ), Vector3.one );
                    while ( twn.enabled )
                    {
                        yield return null;
                    }
                    break;
            }
            // Set before the rest pause, so open or close never waits through the 2–4 second gap.
            waitAnimationFinished = true;
            yield return new WaitForSeconds( Random.Range( 2.0f, 4f ) );
        }
    }

    /// <summary>
    /// Ignored once any open or close has started. _onOpen runs after the pieces are thrown off and
    /// the owner is built.
    /// </summary>
    public void AnimateOpen( System.Action _onOpen )
    {
        if ( isAnimated )
        {
            return;
        }
        isAnimated = true;
        StartCoroutine( animateOpen( _onOpen ) );
    }

    public void AnimateOpen()
    {
        AnimateOpen( null );
    }

    /// <summary>
    /// Waits out any idle move, fans three shine rays and grows the tent for one second. It then
    /// throws off every piece, builds the owner, plays the boom and dust, and destroys this object
    /// once the dust has settled.
    /// </summary>
    private IEnumerator animateOpen( System.Action _onOpen = null )
    {
        while ( !waitAnimationFinished )
            yield return null;
        StopCoroutine( "animateIdle" );

        var shineTrans = Shine.transform;
        var inMat = Insides != null ? Insides.GetComponent<MeshRenderer>().material : null;
        var subshines = new SpriteRenderer[3];
        var angles = new List<float>( subshines.Length );
        // Base angles for the three rays are 50, 0 and −50 degrees (−50 + i·100/2), each moved by
        // up to ±30. Each ray then takes one angle at random and removes it, so no two rays share
        // one.
        for ( int i = subshines.Length - 1; i >= 0; i-- )
        {
            angles.Add( -50 + i * ( range / ( subshines.Length - 1 ) ) + Random.Range( -random, random ) );
        }
        var whiteZero = new Color( 1, 1, 1, 0 );
        for ( int i = subshines.Length - 1; i >= 0; i-- )
        {
            var sh = Instantiate( ShinePart.gameObject ).GetComponent<SpriteRenderer>();
            sh.transform.SetParent( transform, false );
            sh.transform.localPosition = Vector3.zero;
            Billboard.ApplyBillboardRotation( sh.transform, GameCamera.instance.camera, false, false, true );
            var n = Random.Range( 0, angles.Count );
            sh.transform.Rotate( 0, 0, angles[n] );
            angles.RemoveAt( n );
            sh.color = whiteZero;
            sh.gameObject.SetActive( true );
            subshines[i] = sh;
        }
        var clrSource = inMat ? inMat.color : Color.white;
        float time = 0;
        while ( time <= 1f )
        {
            // The body stretch grows quickly at first, since time^0.2 is already about 0.87 at
            // time 0.5. It reaches (1.2, 1.4, 1.2) at the end.
            Trans3D.localScale = Vector3.one + new Vector3( 0.2f, 0.4f, 0.2f ) * Mathf.Pow( time, 0.2f );
            if ( inMat != null )
                inMat.color = Color.Lerp( clrSource, Color.white, time );
            for ( int i = subshines.Length - 1; i >= 0; i-- )
            {
                // Staggers the rays: each starts at time i/4 and is full at (i+1)/4. At time 0.5,
                // ray 1 has t = 1 and ray 0 has t = 2, which the next line turns into 1 + 0.1 =
                // 1.1, so a finished ray keeps widening slowly. Width is 2t and height is 3/(0.8t
                // + 0.2), which goes from 15 at t 0 to 3 at t 1.
                var t = time * ( subshines.Length + 1 ) - i;
                t = Mathf.Min( 1, t ) + ( Mathf.Max( t, 1 ) - 1 ) * 0.1f;
                subshines[i].color = Color.Lerp( whiteZero, Color.white, t );
                subshines[i].transform.localScale = new Vector3( 2 * t, 3 / ( Mathf.Min( 1, t ) * 0.8f + 0.2f ), 1 );
            }

            time += Time.deltaTime * 1.0f;
            yield return null;
        }

        for ( int i = subshines.Length - 1; i >= 0; i-- )
        {
            Destroy( subshines[i].gameObject );
        }

        Trans.localScale = Vector3.one;
        // Each piece is moved to world space and its sorting orders are zeroed, so it no longer
        // depends on the billboard root's sorting group. Plain pieces get a particle that flies
        // outward at four times their offset from the root, plus 9 upward, with gravity of 10
        // downward.
        foreach ( var p in Parts )
        {
            p.SetParent( null, true );
            foreach ( var renderer_ in p.GetComponentsInChildren<Renderer>() )
            {
                renderer_.sortingOrder = 0;
            }
            foreach ( var rendererGroup_ in p.GetComponentsInChildren<UnityEngine.Rendering.SortingGroup>() )
            {
                rendererGroup_.sortingOrder = 0;
            }
            var part = p.GetComponent<ITentPart>();
            if ( part == null )
            {
                var op = p.gameObject.AddComponent<ObjectParticle>();
                op.Life = Random.Range( 1.3f, 2f );
                op.AngleSpeed = Vector3.one.RandomXYZ( -270, 270 );
                op.Speed = 4 * ( p.position - Trans.position ) + Vector3.up * 9;
                op.Gravity = Vector3.down * 10;
            }
            else
            {
                part.PlayDestroy( this );
            }
        }
        GameCamera.SetCameraShake( 3000, true, 0.1f );
        // Detaches this object from its parent, keeping its world pose, before the owner builds.
        transform.SetParent( null, true );
        if(owner!=null)
            owner.Build();
        _onOpen.Execute();
        if ( Insides != null )
            Destroy( Insides.gameObject );
        var boomTrans = BoomEffect.transform;
        BoomEffect.gameObject.SetActive( true );
        Shine.gameObject.SetActive( true );

        foreach ( var p in DustEffects )
        {
            p.gameObject.SetActive( true );
            p.Play();
        }
        // Runs from 1 to π, about 2.14 seconds. The boom scale is log2(√(time−1)+1)·10, e.g. 10 at
        // time 2, and its alpha falls by 2 per second from 2, reaching 0 at time 2. The shine
        // scale follows sin(time)·4, peaking at 4 near time 1.57 and ending at 0, while the shine
        // turns 30 degrees per second.
        for ( time = 1f; time <= Mathf.PI; time += Time.deltaTime )
        {
            boomTrans.localScale = Vector3.one * Mathf.Log( Mathf.Sqrt( time - 1 ) + 1, 2f ) * 10f;
            BoomEffect.color = new Color( 1, 1, 1, 2 - ( time - 1f ) * 2 );
            shineTrans.localScale = Vector3.one * Mathf.Sin( time ) * 4;
            shineTrans.Rotate( new Vector3( 0, 0, Time.deltaTime * random ), Space.Self );
            yield return null;
        }

        yield return StartCoroutine( WaitForDust() );
        Destroy( gameObject );
    }

    
    public void AnimateClose()
    {
        AnimateClose( null, null );
    }


    /// <summary>
    /// Same guard as AnimateOpen. _onOpen runs after the owner is built. _nullTransform becomes the
    /// parent of the ribbon pieces, the sorting holders and this object once they leave the tent.
    /// </summary>
    public void AnimateClose( System.Action _onOpen = null, Transform _nullTransform = null)
    {
        if ( isAnimated )
        {
            return;
        }
        isAnimated = true;
        StartCoroutine( animateClose( _onOpen, _nullTransform ) );
    }

    private IEnumerator animateClose( System.Action _onOpen = null, Transform _nullTransform = null )
    {
        // Makes the map object unclickable and clears the map selection before anything waits, so
        // the tent cannot be selected again while it closes.
        var ent = owner as Mimenia.SDK.Entities.EntityBase;
        if ( ent != null )
        {
            ent.GetData<Mimenia.SDK.Entities.ComponentMapObjectData>()
                .mapObject.isClickable = false;
        }
		Map.instance.DeselectCurrentMapObject (null);


        while ( !waitAnimationFinished )
            yield return null;
        StopCoroutine( "animateIdle" );

        var inMat = Insides ? Insides.GetComponent<MeshRenderer>().material : null;

        // A one-second squash while the insides fade to white.
        TweenScaleMulti.Begin( Trans3D.gameObject, 1f, Vector3.one,
            Vector3.one, new Vector3( 1.05f, 0.85f, 1.05f ));
        var clrSource = inMat ? inMat.color : Color.white;
        float time = 0;
        while ( time < 1f )
        {
            if ( inMat )
                inMat.color = Color.Lerp( clrSource, Color.white, time );

            time += Time.deltaTime;

            yield return null;
        }

        if ( Insides )
            Destroy( Insides.gameObject );
        GameCamera.SetCameraShake( 3000, true, 0.1f );

        transform.SetParent( _nullTransform, true );
        if ( owner != null )
            owner.Build();

        _onOpen.Execute();

        // Ribbon pieces fly off as particles, starting from their world pose.
        foreach ( var rb in RibbonParts )
        {
            var tr = rb.transform;
            tr.SetParent( _nullTransform, true );
            var op = rb.gameObject.AddComponent<ObjectParticle>();
            op.Life = Random.Range( 1.3f, 2f );
            op.AngleSpeed = Vector3.one.RandomXYZ( -270, 270 );
            op.Speed = 4 * ( tr.position - Trans.position ) + Vector3.up * 9;
            op.Gravity = Vector3.down * 10;
        }
        foreach ( var p in DustEffects )
        {
            p.gameObject.SetActive( true );
            p.Play();
        }
        StartCoroutine( ShineAnimation() );
        TweenScaleMulti.Begin( Trans3D.gameObject, 0.3f, Vector3.one,
            new Vector3( 1.05f, 0.95f, 1.05f ), new Vector3( 0.9f, 1.15f, 0.9f ), new Vector3( 0.95f, 1.1f, 0.95f ) );

        // Top pieces: null entries are skipped and inactive ones destroyed. The rest fly off in
        // world space and live longer (2.5 to 3 s) than the ribbon pieces.
        foreach ( var item in PartsTop )
        {
            if ( item == null )
                continue;
			if ( !item.gameObject.activeInHierarchy )
			{
				Destroy (item.gameObject);
				continue;
			}
            var tr = item;
            tr.SetParent( null, true );
            var op = tr.gameObject.AddComponent<ObjectParticle>();
            op.Life = Random.Range( 2.5f, 3f );
            op.AngleSpeed = Vector3.one.RandomXYZ( -270, 270 );
            op.Speed = 4 * ( tr.position - Trans.position ) + Vector3.up * 9;
            op.Gravity = Vector3.down * 10;
        }

        // Buckets the pieces by sorting order. Each bucket, except orders below −1, which stay
        // where they are, gets a holder at the average position of its members, with a
        // SortingGroup of that order. This way each layer keeps drawing as one unit after leaving
        // the billboard root.
        var elems = new Dictionary<int, List<Transform>>();
        foreach ( var t in Parts )
        {
            var sr = t.GetComponent<SpriteRenderer>();
            elems.GetOrNew( sr.sortingOrder ).Add( t );
        }

        foreach ( var keyValuePair in elems )
        {
            if ( keyValuePair.Key < -1 )
                continue;
            var pos = Vector3.zero;
            foreach ( var v in keyValuePair.Value )
            {
                pos += v.position;
            }
            pos /= keyValuePair.Value.Count;
            var holder = new GameObject( keyValuePair.Key.ToString() );
            var ht = holder.transform;
            ht.SetParent( _nullTransform, false );
            ht.position = pos;
            holder.AddComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = keyValuePair.Key;
            foreach ( var e_ in keyValuePair.Value )
            {
                e_.SetParent( ht, true );
            }
        }

        var twn = TweenScaleMulti.Begin( Trans3D.gameObject, 0.6f, Vector3.one,
            new Vector3( 1.05f, 0.95f, 1.05f ), new Vector3( 1.09f, 0.88f, 1.09f ),
            new Vector3( 0.98f, 1.05f, 0.98f ), Vector3.one );
        while ( twn.enabled )
        {
            yield return null;
        }
        Trans.localScale = Vector3.one;

        // Lays the sides outward by 90 degrees in total over about 0.56 s. The eased angle 1 −
        // cos(π/2·time)^0.8 is applied as per-frame deltas because Rotate is relative. At time 0.5
        // the angle is about 0.24, roughly 22 degrees.
        time = 0; float angle = 0;

        while ( time < 1f )
        {
            time = Mathf.Min( 1, time + Time.deltaTime * 1.8f );
            var next = 1 - Mathf.Pow( Mathf.Max( 0, Mathf.Cos( Mathf.PI / 2 * time ) ), 0.8f );
            var delta = next - angle;
            angle = next;
            foreach ( var part in PartsSide )
            {
                part.Rotate( delta * 90, 0, 0, Space.Self );
            }
            yield return null;
        }

        // Pieces still in Parts get a particle with no speed, so they just live out 0.8 to 1.4
        // seconds. Null entries are skipped and inactive ones are destroyed.
        foreach ( var p in Parts )
        {
            if ( p == null )
                continue;
            if ( !p.gameObject.activeInHierarchy )
            {
                Destroy( p.gameObject );
                continue;
            }
            var op = p.gameObject.AddComponent<ObjectParticle>();
            op.Life = Random.Range( 0.8f, 1.4f );
        }

        yield return StartCoroutine( WaitForDust() );
        
        Destroy( gameObject );
    }

    /// <summary>
    /// Shows the shine and pulses its scale along sin(time)·4 for π seconds while turning it 30
    /// degrees per second, then hides it.
    /// </summary>
    private IEnumerator ShineAnimation()
    {
        Shine.gameObject.SetActive( true );
        var shineTrans = Shine.transform;
        var time = 0f;
        while ( time < Mathf.PI )
        {
            time += Time.deltaTime;
            shineTrans.localScale = Vector3.one * Mathf.Sin( time ) * 4;
            shineTrans.Rotate( new Vector3( 0, 0, Time.deltaTime * random ), Space.Self );
            yield return null;
        }
        Shine.gameObject.SetActive( false );
    }

    private void Regenerate( bool generateRibbon = true )
    {
        // Shine is taken out first because destroying the previous root would destroy it too.
        // After the first build, Trans is the billboard root, so this removes every old piece at
        // once.
        Shine.transform.SetParent( null, false );
        if ( Trans != null )
        {
            DestroyImmediate( Trans.gameObject );
        }
        var holder = new GameObject( "holder" );
        Trans = holder.transform;

        // The capacities are only hints; the lists grow as pieces are added.
        PartsTop = new List<Transform>( Mathf.CeilToInt( Size.x ) * Mathf.CeilToInt( Size.z ) );
        PartsSide = new List<Transform>( 2 * Mathf.CeilToInt( Size.x ) + 2 * Mathf.CeilToInt( Size.z ) );
        Parts = new List<Transform>( PartsTop.Capacity + PartsSide.Capacity );
        Insides = MakeInsides();
        // Number of side segments along each axis: at most half the length and about length over
        // height, never below 1. For Size (6, 1, 3), xCount = min(3, 6) = 3 and zCount = min(1, 3)
        // = 1. The segments are then 2 and 3 units wide, and the overlays get height scale 3, the
        // wider segment.
        var xCount = Mathf.Max( 1, Mathf.Min( Mathf.FloorToInt( Size.x / 2f ), Mathf.RoundToInt( Size.x / Size.y ) ) );
        var zCount = Mathf.Max( 1, Mathf.Min( Mathf.FloorToInt( Size.z / 2f ), Mathf.RoundToInt( Size.z / Size.y ) ) );
        float xScale = Size.x / xCount;
        float zScale = Size.z / zCount;
        float totalScale = Mathf.Max( xScale, zScale );
        // Each segment is a base side sprite at order 1 with an overlay at order 2 drawn above it.
        for ( int i = 0; i < xCount; i++ )
        {
            MakeSideRight( i * xScale, 0, TentSide, xScale, 1 );
            var t = MakeSideRight( i * xScale, 0, TentSideOverlay, xScale, 2 );
            t.localScale = t.localScale.SetY( totalScale );
        }
        for ( int i = 0; i < zCount; i++ )
        {
            MakeSideLeft( 0, i * zScale, TentSide, zScale, 1 );
            var t = MakeSideLeft( 0, i * zScale, TentSideOverlay, zScale, 2 );
            t.localScale = t.localScale.SetY( totalScale );
        }
        MakeTop( TentUp, 3 );
        // The holder has no parent yet, so the position set here is in world space: this object's
        // position plus half the footprint. The holder is also turned 180 degrees about Y.
        Trans.localRotation = Quaternion.Euler( 0, 180, 0 );
        Trans.localPosition = transform.position + new Vector3( size.x * 0.5f, 0, size.z * 0.5f );

        // Pegs: a middle peg at the origin corner, drawn at order 21, and side pegs just outside
        // the far X and far Z corners. The last peg is billboarded with both flip flags set.
        var p = MakePart( MiddlePeg, -0.1f, -0.1f, 21 );
        Billboard.ApplyBillboardRotation( p, Camera.main, false, false, true );
        p = MakePart( SidePeg, Size.x + 0.1f, -0.1f );
        Billboard.ApplyBillboardRotation( p, Camera.main, false, false, true );
        p = MakePart( SidePeg, -0.1f, Size.z + 0.1f );
        Billboard.ApplyBillboardRotation( p, Camera.main, true, true, true );

        if ( generateRibbon )
            GenerateRibbon();

        Shine.transform.SetParent( Trans, false );

        // The billboard root carries a SortingGroup so all pieces sort as one object. After the
        // swap, Trans3D is the holder that the tweens animate and Trans is this root, which the
        // next Regenerate destroys.
        var bboard = new GameObject( "BBoard" );
        bboard.AddComponent<Billboard>();
        bboard.transform.SetParent( transform, false );
        bboard.transform.localPosition = Vector3.zero;

        Trans.SetParent( bboard.transform, true );
        bboard.transform.localScale = Vector3.one;
        bboard.AddComponent<UnityEngine.Rendering.SortingGroup>();

        Trans3D = Trans;
        Trans = bboard.transform;

        Shine.transform.position = Trans.position;
        // The ribbon shows in the editor and starts hidden at runtime until something sets
        // RibbonVisible to true.
        RibbonVisible = !Application.isPlaying;
    }

    /// <summary>
    /// Adds the ribbon: vertical strips at the middle of the X and Z edges (order 10), and flat
    /// strips across the top from each edge to the centre (order 11). A billboarded main piece sits
    /// just above the centre (order 12), plus two balloon sets at sorting order 30 if a prefab is
    /// set. Every sprite renderer created is stored in RibbonParts, so all of them are shown,
    /// hidden, faded and thrown off together.
    /// </summary>
    private void GenerateRibbon()
    {
        var parts = new List<SpriteRenderer>();

        Transform part;

        part = MakePart( RibbonSide, Size.x * 0.5f, 0, 10 );
        part.Rotate( 0, 0, 0 );
        part.localScale = new Vector3( 1, size.y + 0.1f, 1 );
        parts.Add( part.GetComponent<SpriteRenderer>() );

        part = MakePart( RibbonSide, 0, Size.z * 0.5f, 10 );
        part.Rotate( 0, -90, 0 );
        part.localScale = new Vector3( 1, size.y + 0.1f, 1 );
        parts.Add( part.GetComponent<SpriteRenderer>() );

        part = MakePart( RibbonUp, Size.x * 0.5f, Size.z, 11 );
        part.Translate( 0, Size.y + 0.1f, 0 );
        part.Rotate( 90, 180, 0 );
        part.localScale = new Vector3( -1, Size.z * 0.5f, 1 );
        parts.Add( part.GetComponent<SpriteRenderer>() );

        part = MakePart( RibbonUp, Size.x, Size.z * 0.5f, 11 );
        part.Translate( 0, Size.y + 0.1f, 0 );
        part.Rotate( -90, 90, 0 );
        part.localScale = new Vector3( -1, Size.x * 0.5f, 1 );
        parts.Add( part.GetComponent<SpriteRenderer>() );

        part = MakePart( RibbonMain, Size.x * 0.5f, Size.z * 0.5f, 12 );
        part.Translate( 0, Size.y + 0.15f, 0 );
        part.gameObject.AddComponent<Billboard>();
        parts.Add( part.GetComponent<SpriteRenderer>() );

        if ( BalloonsPrfab != null )
        {
            part = MakePart( Instantiate( BalloonsPrfab ), Size.x * 0.5f, -0.45f );
            Billboard.ApplyBillboardRotation( part, Camera.main, false, false, true );
            part.localScale = new Vector3( 1, 1, 1 );
            part.GetComponentInChildren< UnityEngine.Rendering.SortingGroup >(true).sortingOrder = 30;
            parts.AddRange( part.GetComponentsInChildren<SpriteRenderer>(true) );

            part = MakePart( Instantiate( BalloonsPrfab ), -0.45f, Size.z * 0.5f );
            Billboard.ApplyBillboardRotation( part, Camera.main, false, false, true );
            part.localScale = new Vector3( 1, 1, 1 );
            part.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>(true).sortingOrder = 30;
            parts.AddRange( part.GetComponentsInChildren<SpriteRenderer>(true) );
        }



        RibbonParts = parts.ToArray();
    }

    /// <summary>
    /// Creates a sprite piece with the shared sprite material at the given sorting order.
    /// </summary>
    private Transform MakePart( Sprite _sprite, float _x, float _y, int _order = 0 )
    {
        var gobj = new GameObject( "part" );
        var sr = gobj.AddComponent<SpriteRenderer>();
        sr.sprite = _sprite;
        sr.material = Materials.Get( MaterialType.Sprite );
        sr.sortingOrder = _order;
        return MakePart( gobj, _x, _y );
    }
    /// <summary>
    /// The second coordinate becomes local Z. Each piece goes under Trans and into Parts, so Trans
    /// must still be the holder, which is only true during Regenerate. Everything in Parts is later
    /// thrown off or regrouped.
    /// </summary>
    private Transform MakePart( GameObject _object, float _x, float _y )
    {
        var t = _object.transform;
        t.SetParent( Trans, false );
        t.localPosition = new Vector3( _x, 0, _y );
        Parts.Add( t );

        return t;
    }

    /// <summary>
    /// Side along the Z edge: raised to the top, moved half a segment so it is centred on its slot,
    /// and turned 90 degrees (Choose with a single value returns that value). Its height scale is
    /// the tent height, and its width and depth are multiplied by sideScale. It is listed in
    /// PartsSide so closing can lay it down.
    /// </summary>
    private Transform MakeSideLeft( float _x, float _y, Sprite _image, float _scale = 1, int _order = 0 )
    {
        var t = MakePart( _image, _x, _y, _order );
        t.Translate( 0f, size.y, 0.5f * _scale );
        t.Rotate( 0, Choose( 90f ), 0 );
        _scale *= sideScale;
        t.localScale = new Vector3( _scale, size.y, _scale );
        PartsSide.Add( t );
        return t;
    }
    /// <summary>
    /// Same as MakeSideLeft but for the X edge, turned 180 degrees.
    /// </summary>
    private Transform MakeSideRight( float _x, float _y, Sprite _image, float _scale = 1, int _order = 0 )
    {
        var t = MakePart( _image, _x, _y, _order );
        t.Translate( 0.5f * _scale, size.y, 0f );
        t.Rotate( 0, Choose( 180f ), 0 );
        _scale *= sideScale;
        t.localScale = new Vector3( _scale, size.y, _scale );
        PartsSide.Add( t );
        return t;
    }
    /// <summary>
    /// Flat roof centred on the top and stretched to the full footprint.
    /// </summary>
    private Transform MakeTop( Sprite _image, int _order = 0 )
    {
        var t = MakePart( _image, size.x * 0.5f, Size.z * 0.5f, _order );
        t.Translate( 0, size.y, 0 );
        t.Rotate( 90, 0, 0 );
        t.localScale = new Vector3( Size.x, Size.z, 1 );
        PartsTop.Add( t );
        return t;
    }
    /// <summary>
    /// Shadow sprite laid flat just above the ground and scaled by Size.
    /// </summary>
    private void MakeBottom( int _order = 0 )
    {
        var t = MakePart( TentShadow, 0, 0, _order );
        t.Translate( 0, 0.05f, 0 );
        t.Rotate( 90, 0, 0 );
        t.localScale = Size;
    }
    /// <summary>
    /// Instantiates the ShadowBox prefab under the holder, centred at 0.52 of Size and slightly
    /// smaller than the tent, or returns null when no prefab is set. Its material is the
    /// per-renderer instance, which open and close fade to white.
    /// </summary>
    private Transform MakeInsides(int _order = 0 )
    {
        if ( ShadowBox == null )
            return null;
        var shb = Instantiate( ShadowBox );
        var rend = shb.GetComponent<Renderer>();
        if ( rend != null )
            rend.sortingOrder = _order;
        var t = shb.transform;
        t.SetParent( Trans, false );
        t.localPosition = size * 0.52f;
        t.localScale = size * 0.95f - new Vector3( 0.1f, 0.25f, 0.1f );
        return t;
    }

    /// <summary>
    /// Picks one value uniformly. Random.Range with ints excludes the upper bound, so the index is
    /// valid for any non-empty array.
    /// </summary>
    private T Choose<T>( params T[] _values )
    {
        var n = Random.Range( 0, _values.Length );
        return _values[n];
    }
}
