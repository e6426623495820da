/*
 * Shows a mine entity as a grid of pooled tile views with ore views on top, and turns the entity's
 * events into a queue of animation steps that one coroutine plays in priority order. Open stores
 * the target. OnOpen subscribes to its events and calls Init, which rebuilds the grid while
 * TargetChanged is set. OnClose unsubscribes and drops any queued steps. Handlers only enqueue
 * work, so Tiles, local2global and the scroller change when a step runs, not when the event fires.
 * When a line is added, tile rows shift up one row, the scroller slides back from one tile lower,
 * and the old top row returns to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMine : WindowBase {
	
	[Tooltip("Объект, хранящий все тайлы")]
	public RectTransform Layout;
	[Tooltip("Объект, хранящий все руды")]
	public RectTransform OresLayout;
	[Tooltip("Скролл для смещения обзора шахты")]
	public RectTransform Scroller;
	[Tooltip("Префаб тайла шахты")]
	public UIMineTile TilePrefab;
	[Tooltip("Счётчик текущей глубины")]
	public Text DepthCounter;
	[Tooltip("Эффект пыли при углублении шахты")]
	public ParticleSystem DustParticles;
	[Tooltip("Список инструментов")]
	public GUIList Tools;
	[Tooltip("Индикатор. в который летят все полученные предметы")]
	public ResourceIndicator Box;
    
	[Tooltip("Части тайлов тени. Центр, Стороны, Угол, Внутренний угол")]
	public Sprite[] ShadowParts = new Sprite[ 4 ];

	/// <summary>
	/// Read from the prefab's rect in Awake; every grid position is built from these two sizes.
	/// </summary>
	private float tileWidth;
	private float tileHeight;
	/// <summary>
	/// Centres the grid in Layout and points at tile centres; e.g. Layout width 500 with 4 tiles
	/// 100 wide gives (500 - 400) * 0.5 + 50 = 100, so column 0 sits at x 100 and column 3 at x
	/// 400.
	/// </summary>
	private float offsetX;
	private float offsetY;
	private Vector3 tileHeightOffset;
	/// <summary>
	/// Row offset between the entity's numbering and grid rows; set on reset and by each line-added
	/// step, then subtracted when placing ores.
	/// </summary>
	private int local2global = 0;
	private int GridWidth = 0;
	private int GridHeight = 0;
	/// <summary>
	/// Starts true so the first Init builds the grid.
	/// </summary>
	private bool TargetChanged = true;
	/// <summary>
	/// Indexed [x, y]; row 0 is the top on screen and row GridHeight - 1 is the floor row.
	/// </summary>
	private UIMineTile[,] Tiles;
	private Vector2 scrollerDefaultPosition;
	private List<UIMineTile> activeTiles = new List<UIMineTile>();
	private List<UIMineItem> Ores = new List<UIMineItem>();
	private Stack<UIMineTile> TilePool = new Stack<UIMineTile>();
	/// <summary>
	/// Remembers the views lit by SetHighlight so HideHighlight can clear exactly those; slots may
	/// be null.
	/// </summary>
	private UIMineTile[] currentHighlight;

	private Coroutine animationRoutine;
	/// <summary>
	/// Kept sorted by ascending Priority; equal priorities stay in insertion order.
	/// </summary>
	private List<AnimationQueueElement> animationQueue = new List<AnimationQueueElement>();

	private AudioObject descendSound;

	public EntityMine Target { get; private set; }

	/// <summary>
	/// A failed cast gives null; in that case, or when the base Open() returns false, Target is
	/// cleared so a failed open leaves no target behind.
	/// </summary>
	public override bool Open(Mimenia.SDK.Entities.EntityBase _entity) {

		var _target = _entity as EntityMine;

		if ( Target != _target ) {
			Target = _target;
			TargetChanged = true;
		}

		if ( Target != null && Open() )
			return true;

		Target = null;

		return false;
	}

	protected override bool TryOpen() {
		return Target != null;
	}

	public override void OnOpen() {

		Target.OnLineAdded += OnLineAdded;
		Target.OnTilesModified += OnTilesModified;
		Target.OnTileVisibilityChanged += OnVisibilityChanged;
		Target.OnOreMined += OreMined;
		Target.OnOreMoved += OreMoved;
		Target.OnOreGathered += OreGathered;
		Target.OnToolUsed += OnToolUsed;

		Init();
	}

	/// <summary>
	/// Stopping mid-queue drops the pending steps, so TargetChanged is raised to make the next Init
	/// rebuild from entity state, and StopDescending ends dust or sound that may still be playing.
	/// </summary>
	public override void OnClose() {

		if ( Target != null ) {
			Target.OnLineAdded -= OnLineAdded;
			Target.OnTilesModified -= OnTilesModified;
			Target.OnTileVisibilityChanged -= OnVisibilityChanged;
			Target.OnOreMined -= OreMined;
			Target.OnOreMoved -= OreMoved;
			Target.OnOreGathered -= OreGathered;
			Target.OnToolUsed -= OnToolUsed;
		}

		if ( animationRoutine != null ) {
			this.StopCoroutine( ref animationRoutine );
			
			TargetChanged = true;
			animationQueue.Clear();
			
			StopDescending();
		}
	}

	/// <summary>
	/// Tile size is read from the prefab before it is hidden; TilePop activates each clone, since
	/// clones of the inactive prefab start inactive.
	/// </summary>
	protected override void Awake() {
	
		base.Awake();
		
		var _tileRect = ((RectTransform)TilePrefab.transform).rect;
		tileWidth = _tileRect.width;
		tileHeight = _tileRect.height;
		
		TilePrefab.gameObject.SetActive( false );

		// Rest position that OnLineAddedRoutine slides back to and ResetTiles restores.
		scrollerDefaultPosition = Scroller.anchoredPosition;

		tileHeightOffset = new Vector3( 0, tileHeight, 0 );
	}

	void Init() {

		if ( TargetChanged ) {
			// The grid's height comes from FloorLevel, so the floor row is GridHeight - 1.
			GridWidth = Target.Settings.GridWidth;
			GridHeight = Target.Settings.FloorLevel;
			
			offsetX = ( Layout.rect.width - GridWidth * tileWidth ) * 0.5f + tileWidth * 0.5f;
			offsetY = -tileHeight * 0.5f;

			Tiles = new UIMineTile[ GridWidth, GridHeight ];
		}

		// Tools are refilled on every open, while tiles are rebuilt only when TargetChanged is
		// set.
		Tools.Clear();
		foreach ( var _tool in Target.Settings.Tools ) {
			var tool = Tools.GetItem< UIMineTool >();
			tool.Init( _tool );
		}

		if ( TargetChanged ) {
			ResetTiles();
		}
	}

	UIMineTile TilePop() {

		if ( TilePool.Count > 0 ) {
			
			UIMineTile result = null;
			// Pooled views that were destroyed compare equal to null under Unity's == overload, so
			// they are skipped until a live one is found or the pool is empty.
			while ( result == null && TilePool.Count > 0 )
				result = TilePool.Pop();

			if ( result != null ) {
				result.gameObject.SetActive( true );
				activeTiles.Add( result );
				return result;
			}
		}

		{
			var result = Instantiate( TilePrefab.gameObject ).GetComponent< UIMineTile >();
			// False keeps the prefab's local layout under Layout.
			result.transform.SetParent( Layout.transform, false );
			result.gameObject.SetActive( true );
			activeTiles.Add( result );
			return result;
		}
	}

	/// <summary>
	/// Moves the view to the last sibling so pooled, inactive views sit behind active ones; callers
	/// overwrite its Tiles slot themselves.
	/// </summary>
	void TilePush( UIMineTile _tile ) {
		_tile.Deinit();
		_tile.gameObject.SetActive( false );
		_tile.transform.SetSiblingIndex( _tile.transform.parent.childCount - 1 );
		TilePool.Push( _tile );
		activeTiles.Remove( _tile );
	}

    public void SetHighlight( EntityMine.Tile[] _tiles, UIMineTile.HighlightType _highlight ) {

	    HideHighlight();

	    if ( _tiles != null && _tiles.Length > 0 ) {
		    
		    currentHighlight = new UIMineTile[ _tiles.Length ];

		    // Adding Global2Local(0) to an entity Y gives the grid row.
		    var offset = Target.Global2Local( 0 );

		    for ( int i = _tiles.Length - 1; i >= 0; i-- ) {
				var tile = _tiles[ i ];
				var uiTile = Tiles.Get( tile.X, tile.Y + offset );
			    
				if ( uiTile != null )
					uiTile.ShowHighlight( _highlight );

				currentHighlight[ i ] = uiTile;
		    }
	    }
	}

	public void HideHighlight() {

		if ( currentHighlight == null )
			return;
		
		for ( int i = currentHighlight.Length - 1; i >= 0; i-- ) {
			var uiTile = currentHighlight[ i ];

			if ( uiTile != null )
				uiTile.HideHightlight();
		}

		currentHighlight = null;
	}

	/// <summary>
	/// False while any queued step is playing, including the two lead-in frames.
	/// </summary>
	public bool IsInteractable => animationRoutine == null;

	private void AddAnimation( Func <IEnumerator> _routineCaller, int _priority = 100, object _reference = null, bool _overrideReference = true ) {
		_AddAnimation( new AnimationQueueElement( _routineCaller, _priority, _reference ), _overrideReference );
	}

	private void AddAnimation( Action _actionCaller, int _priority = 100, object _reference = null, bool _overrideReference = true ) {
		_AddAnimation( new AnimationQueueElement( _actionCaller, _priority, _reference ), _overrideReference );
	}

	/// <summary>
	/// A queued element with the same Reference is removed when _overrideReference is set;
	/// otherwise the new one is dropped. String literals are interned, so the reference match works
	/// for "StartDescending". The new element goes right after the last element whose priority is
	/// not higher; e.g. queue [100, 100, 101] plus 100 inserts at index 2, and plus 102 appends.
	/// </summary>
	private void _AddAnimation( AnimationQueueElement _animation, bool _overrideReference ) {
		
		for ( int i = animationQueue.Count - 1; i >= 0; i-- ) {
			var element = animationQueue[ i ];
			if ( _animation.Reference != null && element.Reference == _animation.Reference ) {
				
				if ( _overrideReference )
					animationQueue.RemoveAt( i );
				else
					return;
			}
		}
		
		bool inserted = false;
		for ( int i = animationQueue.Count - 1; i >= 0; i-- ) {
			var element = animationQueue[ i ];
			
			if ( !inserted && _animation.Priority >= element.Priority ) {
				animationQueue.Insert( i + 1, _animation );
				inserted = true;
			}
		}

		if ( !inserted )
			animationQueue.Insert( 0, _animation );
		
		// Only one player coroutine exists; steps added while it runs are picked up by its loop.
		if ( animationRoutine == null )
			animationRoutine = StartCoroutine( PlayAnimationRoutine() );
    }

    class AnimationQueueElement {
	    public int Priority;
	    public Func < IEnumerator > Function;
	    public Action Action;
	    public object Reference;
	    public AnimationQueueElement( Func< IEnumerator > _function, int _priority, object _reference = null ) {
		    Function = _function;
		    Priority = _priority;
		    Reference = _reference;
        }
	    public AnimationQueueElement( Action _action, int _priority, object _reference = null ) {
		    Action = _action;
		    Priority = _priority;
		    Reference = _reference;
	    }
    }

    IEnumerator PlayAnimationRoutine() {
	    yield return null; // wait for any blocks to recognize the fact of animation process starting
	    yield return null;
	    
	    // The head is taken each pass, so steps queued during playback still run in priority
	    // order.
	    while ( animationQueue.Count > 0 ) {
		    var routineCaller = animationQueue[ 0 ];
		    animationQueue.RemoveAt( 0 );
		    
		    if ( routineCaller.Function != null ) {
			    var routine = routineCaller.Function();
				// Coroutine steps are drained on this same coroutine, and their yields are passed
				// through, so a WaitForSeconds or Coroutine inside a step delays the whole queue.
				while ( routine.MoveNext() )
					yield return routine.Current;
		    } else {
			    routineCaller.Action.Execute();
		    }
	    }

	    // Cleared so the next AddAnimation starts a new player and IsInteractable turns true.
	    animationRoutine = null;
    }
    
	void OnLineAdded( IList< EntityMine.Tile > _tiles, int _depth ) {

		// The floor row and offset are read now, so the deferred step uses entity state from this
		// event even if more lines arrive before it runs.
		var newOffset = Target.Local2Global( 0 );
		var floorLine = Target.Tiles[ GridHeight - 1 ];

		// With the override off, one start and one stop are kept however many lines are queued,
		// and 101 keeps the stop after the line steps.
		AddAnimation( StartDescending, _reference: "StartDescending", _overrideReference: false );
		AddAnimation( () => OnLineAddedRoutine( floorLine, _depth, newOffset ) );
		AddAnimation( StopDescending, 101, _reference: "StopDescending", _overrideReference: false ); // 101 is a trick for StopDescending to start playing after everything
	}

	void StartDescending() {

		DustParticles.Play();
		
		// Any earlier descend sound is stopped first so only one plays; the null checks cover Play
		// returning no object.
		if ( descendSound != null )
			descendSound.Stop();
		
		descendSound = AudioController.Play( "MineDescend" );
		
		if ( descendSound != null )
			descendSound.FadeIn( 0.15f );
	}

	void StopDescending() {
		
		DustParticles.Stop();

		if ( descendSound != null ) {
			descendSound.Stop( 0.4f );
			descendSound = null;
		}
	}

	IEnumerator OnLineAddedRoutine( EntityMine.Tile[] _newLine, int _depth, int _newOffset ) {
		
		// Captured before NextLine moves every child up one tile, so moving the scroller one tile
		// down cancels that jump on screen.
		var posStart = Scroller.anchoredPosition + Vector2.down * tileHeight;
		
		local2global = _newOffset;
		var previousLine = NextLine( _newLine );

		Scroller.anchoredPosition = posStart;

		float time = 0;
		// Slides back to rest over 0.5 s (time grows by 2 per second), with a random offset of up
		// to 1 unit each frame for a shake.
		while ( time < 1 ) {
			Scroller.anchoredPosition = Vector2.Lerp( posStart, scrollerDefaultPosition, time ) + Vector2.one.RandomXY( -1, 1 );
			time += Time.deltaTime * 2;
			yield return null;
		}

		Scroller.anchoredPosition = scrollerDefaultPosition;

		DepthCounter.text = _depth.ToString();
		
		// The old top row is pooled only after the slide, so it stays visible while it scrolls
		// off.
		foreach ( var _tile in previousLine )
			TilePush( _tile );
	}

	void OnToolUsed( EntityMineSettings.ToolLogic _logic, EntityMine.Tile _tile, EntityMine.Tile[] _tiles ) {
		AddAnimation( () => UIMineToolAnimation.PlayAnimation( this, _tile, _logic.Settings, _tiles ) );
	}

	void OnTilesModified( IList <EntityMine.Tile> _tiles ) {
		
		AddAnimation( () => RefreshTiles( _tiles ) );
	}

	/// <summary>
	/// Shadows depend on neighbours, so each changed tile's 3x3 block is refreshed, using
	/// local2global as it stands when the step runs.
	/// </summary>
	void OnVisibilityChanged( IList <EntityMine.Tile> _tiles ) {

		AddAnimation( () => {
			
			var block = new List< UIMineTile >();
			
			foreach ( var tile in _tiles ) {
				var globalY = tile.Y - local2global;
				for ( int yy = globalY - 1; yy <= globalY + 1; yy++ ) {
					for ( int xx = tile.X - 1; xx <= tile.X + 1; xx++ ) {
						
					    var bTile = GetTile( xx, yy );
					    if ( bTile != null )
					    	block.AddOnce( bTile );
					}
				}
			}
			
			foreach ( var b in block ) {
				b.RefreshShadowMask();
				b.RefreshOre();
			}
		} );
	}

	UIMineItem OreCreate( EntityMine.OreItem _ore ) {
		return OreCreate( _ore, _ore.X, _ore.Y );
	}

	UIMineItem OreCreate( EntityMine.OreItem _ore, int _x, int _y ) {

		var oreObject = Instantiate( _ore.Ore.Prefab.gameObject ).GetComponent< UIMineItem >();
		
		var trans = (RectTransform)oreObject.transform;
		
		trans.SetParent( OresLayout, false );
		// The entity row minus local2global gives the grid row.
		trans.anchoredPosition = GetGridPosition( _x, _y - local2global );
		
		oreObject.Init( _ore );
		
		Ores.Add( oreObject );

		// Plays for every created view, including each ore rebuilt by ResetTiles.
		AudioController.Play( "PickOre" );
		
		return oreObject;
	}

	/// <summary>
	/// Null is ignored; passing false only unregisters the view and leaves its object alive.
	/// </summary>
	void OreDestroy( UIMineItem _item, bool _destroyPrefab = true ) {
		if ( _item == null )
			return;

		Ores.Remove( _item );
		
		if ( _destroyPrefab )
			Destroy( _item.gameObject );
	}

	public UIMineItem OreFind( EntityMine.OreItem _oreItem ) {
		for ( int i = Ores.Count - 1; i >= 0; i-- ) {
			var ore = Ores[ i ];
			if ( ore.Target == _oreItem )
				return ore;
		}
		
		return null;
	}

	/// <summary>
	/// Searches the entity's ores rather than the views; with duplicates, the one latest in the
	/// list is returned.
	/// </summary>
	public EntityMine.OreItem OreFind( int _x, int _y ) {
		for ( int i = Target.Ores.Count - 1; i >= 0; i-- ) {
			var ore = Target.Ores[ i ];
			if ( ore.X == _x && ore.Y == _y )
				return ore;
		}
		return null;
	}

	void OreMined( EntityMine.Tile _tile, EntityMine.OreItem _oreItem ) {

		// Coordinates are copied now, so the view is created where the ore was mined; a later
		// OreMoved animates it from there.
		var x = _oreItem.X;
		var y = _oreItem.Y;
		
		AddAnimation( () => { OreCreate( _oreItem, x, y ); } );
	}

	void OreGathered( EntityMine.OreItem _oreItem ) {
		AddAnimation( () => GatherAnim( _oreItem ) );
	}

	IEnumerator GatherAnim( EntityMine.OreItem _oreItem ) {

		var ore = OreFind( _oreItem );
		
		if ( ore == null )
			yield break;
		
		// Unregistered before the flight so OreFind and ResetTiles no longer touch it; the view
		// destroys itself when its gather ends.
		Ores.Remove( ore );
		
		ore.PlayGather( Box );
		
		// Only 0.1 s is held, so following steps overlap the flight.
		yield return new WaitForSeconds( 0.1f );
	}

	void OreMoved( EntityMine.OreItem _oreItem, int _yFrom ) {

		// Priority 102 puts moves after StopDescending and default steps; with the ore as the
		// reference and the override off, a second move for the same ore is dropped while one is
		// still queued.
		AddAnimation( () => OreMovedRoutine( _oreItem, _yFrom ), _priority: 102, _reference: _oreItem, _overrideReference: false );
	}

	IEnumerator OreMovedRoutine( EntityMine.OreItem _oreItem, int _yFrom ) {
		
		var ore = OreFind( _oreItem );

		if ( ore == null )
			yield break;
		
		// Duration is 0.3 s per row plus 0.3; e.g. falling 2 rows takes 0.9 s. Yielding the
		// Coroutine holds the queue until the move finishes.
		yield return ore.Move( GetGridPosition( _oreItem.X, _yFrom - local2global ), GetGridPosition( _oreItem.X, _oreItem.Y - local2global ), Mathf.Abs( _oreItem.Y - _yFrom ) * 0.3f + 0.3f );
	}

	private void ResetTiles() {

		local2global = Target.Local2Global( 0 );
		// Restores the scroller in case a slide was cut off.
		Scroller.anchoredPosition = scrollerDefaultPosition;

		for ( int i = activeTiles.Count - 1; i >= 0; i-- )
			TilePush( activeTiles[ i ] );
		
		activeTiles.Clear();

		for ( int i = Ores.Count - 1; i >= 0; i-- )
			OreDestroy( Ores[ i ] );

		for ( int y = 0; y < GridHeight; y++ ) {
			for ( int x = 0; x < GridWidth; x++ ) {
				var tile = Target.Tiles[ y ][ x ];
				AddTile( tile, x, y );
			}
		}
		
		foreach ( var ore in Target.Ores )
			OreCreate( ore );

		// very important. tiles must be sorted after they're created
		SortTiles();
		
		DepthCounter.text = Target.Depth.ToString();
	}

	/// <summary>
	/// Saves the top row, shifts array rows up one, and moves every child of both layouts, pooled
	/// ones included, up one tile. It then fills the floor row and returns the saved row for the
	/// caller to pool.
	/// </summary>
	UIMineTile[] NextLine( EntityMine.Tile[] _newLine ) {

		var result = new UIMineTile[ GridWidth ];
		for ( int i = result.Length - 1; i >= 0; i-- )
			result[ i ] = Tiles[ i, 0 ];
		
		for ( int y = 1; y < GridHeight; y++ ) {
			for ( int x = 0; x < GridWidth; x++ )
				Tiles[ x, y - 1 ] = Tiles[ x, y ];
		}

		
		foreach ( RectTransform _gridTile in Layout )
			_gridTile.localPosition += tileHeightOffset;

		// ores
		foreach ( RectTransform _gridOre in OresLayout )
			_gridOre.localPosition += tileHeightOffset;

		
		int depth = GridHeight - 1;
		for ( int i = 0; i < _newLine.Length; i++ ) {
			AddTile( _newLine[ i ], i, depth );

			// Refreshes the three rows above each new floor tile so their blocks account for the
			// new neighbour; this needs GridHeight of at least 4, since j starts at depth - 3.
			for ( int j = depth - 3; j < depth; j++ )
				Tiles[ i, j ].RefreshBlock();
		}
		
		// very important. tiles must be sorted after they're created
		SortTiles();
		
		return result;
	}

	void AddTile( EntityMine.Tile _tile, int _x, int _y ) {
		var uiTile = TilePop();
		Tiles[ _x, _y ] = uiTile;
		uiTile.Init( _tile );
		((RectTransform)uiTile.transform).anchoredPosition = GetGridPosition( _x, _y );
	}

	/// <summary>
	/// Each modified tile and its four Dir4 neighbours are refreshed, with Left and Right used as x
	/// and y offsets; null entries are skipped.
	/// </summary>
	public void RefreshTiles( IList <EntityMine.Tile> _tiles ) {
		
		var block = new List< UIMineTile >();
		var globalOffset = Target.Global2Local( 0 );
		
		foreach ( var tile in _tiles ) {
			if ( tile == null )
				continue;
			var globalY = tile.Y + globalOffset;
			var uiTile = GetTile( tile.X, globalY );
			if ( uiTile != null )
				block.Add( uiTile );
			
			foreach ( var iter in EntityMine.Tile.Dir4 ) {
				uiTile = GetTile( tile.X + iter.Left, globalY + iter.Right );
				if ( uiTile != null ) 
					block.AddOnce( uiTile );
			}
		}

		foreach ( var uiTile in block )
			uiTile.RefreshBlock();		
	}

	/// <summary>
	/// Rows go downward on screen; e.g. with tileHeight 100, offsetY is -50 and row 2 lands at y
	/// -250. Passing false converts an entity row by subtracting local2global.
	/// </summary>
	public Vector2 GetGridPosition( int _x, int _y, bool _isLocal = true ) {

		if ( !_isLocal )
			_y -= local2global;

		return new Vector2( offsetX + tileWidth * _x, offsetY - tileHeight * _y );
	}
	
	UIMineTile GetTile( int _x, int _y ) {

		// Out-of-range cells, such as neighbours of edge tiles, give null instead of throwing.
		if ( _x < 0 || _x >= GridWidth || _y < 0 || _y >= GridHeight )
			return null;

		return Tiles[ _x, _y ];
	}

	private void SortTiles() {

		activeTiles.Sort( ( _l, _r ) => Math.Sign( GetTileDepth( _l ) - GetTileDepth( _r ) ) );
		
		for ( int i = 0; i < activeTiles.Count; i++ ) {
			// Sibling order sets draw order, so tiles with a higher depth are drawn on top.
			activeTiles[ i ].transform.SetSiblingIndex( i );
		}
	}

	/// <summary>
	/// Block id times 1000 outweighs position while row * GridWidth + x stays below 1000; e.g.
	/// GridWidth 8, x 3, row 5, id 2 gives 3 + 40 + 2000 = 2043.
	/// </summary>
	int GetTileDepth( UIMineTile _tile ) {
		return _tile.Target.X + ( _tile.Target.Y + local2global ) * GridWidth + _tile.Target.Block.id * 1000;
	}
}
