/*
 * Runs a grid-based digging minigame: a window of tile rows that scrolls downward as the player
 * opens the floor. Regenerate builds the window one row at a time with GenerateLine, which grows
 * block clusters into the row above and rolls for ore. It then reveals the top row and makes sure
 * a diggable route exists. Hit lowers tile HP, turns broken ore tiles into OreItems, and reveals
 * newly opened space. When the floor row holds a visible open tile, NextLine shifts every row up
 * and appends a new one. Tiles and ores store a global row, which Global2Local and Local2Global
 * convert against the shared depth counter.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using Random = UnityEngine.Random;


[EntityFriendsSwitchBehaviour(typeof(EntityRepairable))]
public class EntityMine : EntityRepairable
{
	/// <summary>
	/// Cache for the Settings property; it is filled from the entity prefab on first read.
	/// </summary>
	protected EntityMineSettings settings;

	public List<OreItem> Ores = new List<OreItem>();

	/// <summary>
	/// Rows of tiles from top (index 0) to bottom, each GridWidth long. NextLine shifts these rows
	/// up as the view scrolls.
	/// </summary>
	public Tile[][] Tiles;

	/// <summary>
	/// Count of rows generated so far, which is one past the global row of the bottom line. Every
	/// global and local row conversion depends on it.
	/// </summary>
	private int depth;
	/// <summary>
	/// Chance of ore for the next eligible tile. It grows after each tile that cannot hold ore and
	/// drops back to Settings.OreChance when ore is placed.
	/// </summary>
	private float currentOreChance;

	/// <summary>
	/// Length of the unbroken run of destructible tiles that counts as a passable row in
	/// FixInpassibility.
	/// </summary>
	private const int PassRate = 3;

	public event OnLineAddedDelegate OnLineAdded;
	public event OnTilesModifiedDelegate OnTilesModified;
	public event OnTilesModifiedDelegate OnTileVisibilityChanged;

	public event OnOreMinedDelegate OnOreMined;
	public event OnOreGatheredDelegate OnOreGathered;
	public event OnOreMovedDelegate OnOreMoved;

	public event EntityMineSettings.ToolLogic.OnToolUsedDelegate OnToolUsed;

	protected override void Init() // Initialize the object
	{
		base.Init();

		// The tool event is static and shared by all mines, so Destroy must remove this handler
		// again.
		EntityMineSettings.ToolLogic.OnToolUsed += OnToolUsedProxy;

		// Generate mine
		Regenerate();
	}

	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true) // Destroy the object
	{
		EntityMineSettings.ToolLogic.OnToolUsed -= OnToolUsedProxy;

		base.Destroy(_isClearing, _removeViewObject);
	}

	private void OnToolUsedProxy(EntityMineSettings.ToolLogic _logic, Tile _centerTile, Tile[] _targets)
	{
		// Forwards only uses whose centre tile belongs to this mine, because every mine receives
		// the shared static event.
		if (this.OnToolUsed != null && _centerTile != null && _centerTile.Owner == this)
		{
			this.OnToolUsed.Invoke(_logic, _centerTile, _targets);
		}
	}

	public EntityMineSettings Settings
	{
		get
		{
			if (settings == null)
			{
				// Looked up lazily so the cost is paid once per instance.
				settings = EntityData.prefab.GetComponent<EntityMineSettings>();
			}
			return settings;
		}
	}

	public int Depth
	{
		get
		{
			// Equals Local2Global(FloorLevel), the global row just below the floor line.
			return depth - Tiles.Length + Settings.FloorLevel;
		}
	}

	private bool GotTools() // Checks if player has tools required to play with this object
	{
		// Returns true as soon as any one configured tool is held.
		foreach (var tool in Settings.Tools)
		{
			if (Player.Items.ItemCount(tool.Item) > 0)
			{
				return true;
			}
		}
		return false;
	}

	private void ItemsChanged(int _pId, int _pCount, StatisticTag _pStatisticTag)
	{
		// Recomputes the animation only when the changed item is one of the tools.
		for (int i = Settings.Tools.Length - 1; i >= 0; i--)
		{
			if (Settings.Tools[i].Item == _pId)
			{
				PlayAnimation(GotTools());
				break;
			}
		}
	}

	private void PlayAnimation(bool _isEnabled)
	{
		Anim.SetBool("IsEnabled", _isEnabled);
	}

	private void PlayerOnRepaired()
	{
		// One-shot handler: it unsubscribes first, then does the same setup OnViewEnable does for
		// a repaired mine.
		OnRepaired -= PlayerOnRepaired;
		PlayAnimation(GotTools());
		Player.Items.ItemsUpdatedEvent += ItemsChanged;
	}
		
	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		// Tool tracking starts only once the mine is repaired; until then, PlayerOnRepaired waits
		// for the repair event.
		if (IsRepaired)
		{
			PlayAnimation(GotTools());
			Player.Items.ItemsUpdatedEvent += ItemsChanged;
		}
		else
		{
			OnRepaired += PlayerOnRepaired;
		}
	}
	protected override void OnViewDisable()
	{
		base.OnViewDisable();
		// Both handlers are removed whichever branch ran at enable, so both are listed here.
		Player.Items.ItemsUpdatedEvent -= ItemsChanged;
		OnRepaired -= PlayerOnRepaired;
	}

	public void Regenerate()
	{
		// Resetting depth makes the first generated line global row 0.
		depth = 0;
		currentOreChance = Settings.OreChance;

		Tiles = new Tile[Settings.GridHeight][];

		for (int i = 0; i < Settings.GridHeight; i++)
		{
			// Each line after the first is passed its predecessor so clusters can spread upward
			// into it.
			Tiles[i] = GenerateLine(i > 0 ? Tiles[i - 1] : null);
		}

		// Masks are computed only after all rows exist, because each mask reads neighbours in the
		// rows below.
		for (int l = 0; l < Tiles.Length; l++)
		{
			var line = Tiles[l];
			for (int i = line.Length - 1; i >= 0; i--)
			{
				line[i].UpdateTileMask();
				line[i].UpdateShadowMask();
			}
		}


		for (int i = Settings.GridWidth - 1; i >= 0; i--)
		{
			// Visibility starts from the whole top row and floods through open tiles.
			SetVisible(i, 0);
		}

		if (GotHole())
		{
			// The revealed area may already reach the floor, so the view scrolls before the
			// passability check.
			NextLine();
		}

		CheckPassable();
	}

	private void NextLine()
	{
		// Global row of the top line; ores at or above it would scroll out of the window.
		int currentLowestY = Local2Global(0);
		for (int i = Ores.Count - 1; i >= 0; i--)
		{
			OreItem ore = Ores[i];
			if (ore.Y <= currentLowestY) // We need to show this ore, as the hole will never appear there
			{
				// An ore that cannot go into the inventory is dropped as world items near the mine
				// instead of being lost.
				if (!GatherOre(ore))
				{
					foreach (var item in ore.Container)
					{
						ItemObject.Create(item, ViewObjectPosition + Extensions.RandomXZ(Vector3.one, -4f, 4f));
					}
					Ores.Remove(ore);
				}
			}
		}

		// i0 is the bottom row and i1 the row above it; rows 1..i0 move up by one, dropping row 0.
		int i0 = Settings.GridHeight - 1;

		int i1 = Settings.GridHeight - 2;

		for (int i = 0; i < i0; i++)
		{
			Tiles[i] = Tiles[i + 1];
		}

		Tile[] previous = Tiles[i1];
		// The old bottom row, now at i1, is passed in so expansion can also change it.
		Tile[] line = GenerateLine(previous);
		Tiles[i0] = line;
		// Only the last three rows are refreshed, since only the new row and the two above it
		// border changed tiles.
		for (int l = Settings.GridHeight - 3; l < Settings.GridHeight; l++)
		{
			var lineTiles = Tiles[l];
			for (int i = 0; i < line.Length; i++)
			{
				var tile = lineTiles[i];
				tile.UpdateTileMask();
				tile.UpdateShadowMask();
			}
		}

		for (int i = Settings.GridWidth - 1; i >= 0; i--)
		{
			// Visible tiles of the former bottom row re-run the flood so open space spreads into
			// the new line.
			if (previous[i].IsVisible)
			{
				SetVisible(i, i1);
			}
		}

		if (OnLineAdded != null)
		{
			OnLineAdded.Invoke(Tiles[i0], Depth);
		}

		MoveOres();

		if (GotHole())
		{
			// Recurses until the floor row no longer holds a visible open tile.
			NextLine();
		}
	}

	/// <summary>
	/// Builds one row at global row depth, then increments depth. Block types come from weighted
	/// picks, and clusters spread across this row and the optional previous one. Both rows are then
	/// checked for passability before ore is rolled on the new row.
	/// </summary>
	private Tile[] GenerateLine(Tile[] _previousLine = null)
	{
		Tile[] line = new Tile[Settings.GridWidth];

		for (int i = Settings.GridWidth - 1; i >= 0; i--)
		{
			line[i] = new Tile(this, (byte)i, depth, GetRandom(Settings.TileTypes));
		}

		// Expansion works on this one- or two-row array, so clusters never reach rows above the
		// previous line.
		Tile[][] passableLines = _previousLine != null? new[] { _previousLine, line} : new[] { line };

		for (int l = 0; l < passableLines.Length; l++)
		{
			for (int i = 0; i < passableLines[l].Length; i++)
			{
				Expand(passableLines, i, l);
			}
		}

		// The previous line is checked again because expansion from the new row may have blocked
		// it.
		FixInpassibility(_previousLine);
		FixInpassibility(line);

		for (int i = 0; i < Settings.GridWidth; i++)
		{
			var tile = line[i];
			// Tiles that cannot hold ore raise the chance as if a failed roll had happened at the
			// base rate.
			if (tile.Block.OreChanceMultiplier <= 0f || !tile.IsDestructable)
			{
				// Example: with chance 0.1 and base 0.1, the result is 1 - 0.9 * 0.9 = 0.19, then
				// 0.271 after another such tile.
				currentOreChance = 1f - (1f - currentOreChance) * (1f - Settings.OreChance);
				continue;
			}

			// The block's multiplier scales the roll. A miss on an eligible tile leaves the chance
			// unchanged.
			if (Random.value <= currentOreChance * tile.Block.OreChanceMultiplier)
			{
				currentOreChance = Settings.OreChance;
				tile.Ore = GetRandom(Settings.OreTypes);
			}
		}

		depth++;
		return line;
	}

	/// <summary>
	/// Looks for any run of PassRate consecutive destructible tiles. If none exists, each
	/// destructible tile converts the next PassRate - 1 tiles, clipped at the row end, to
	/// TileTypes[0].
	/// </summary>
	private void FixInpassibility(Tile[] _line)
	{
		if (_line == null)
		{
			return;
		}

		int pathsCount = 0;
		foreach (var tile in _line)
		{
			if (tile.IsDestructable)
			{
				pathsCount++;
				if (pathsCount >= PassRate)
				{
					break;
				}
			}
			else
			{
				// A non-destructible tile breaks the run, so only consecutive tiles count.
				pathsCount = 0;
			}
		}

		if (pathsCount < PassRate)
		{
			for (int i = 0; i < _line.Length; i++)
			{
				var tile = _line[i];
				if (tile.IsDestructable)
				{
					for (int l = i + 1; l < Mathf.Min(_line.Length, i + PassRate); l++)
					{
						_line[l].Block = Settings.TileTypes[0];
					}
				}
			}
		}
	}

	/// <summary>
	/// Searches for a route from each visible, destructible top-row tile to below the grid. If none
	/// is found, the deepest point reached is replaced with a TileTypes[1] block so the player can
	/// break through there.
	/// </summary>
	public void CheckPassable()
	{
		MapSimple.Point low = new MapSimple.Point(0, -1);
		// Let's find a way down from the top
		for (int i = Settings.GridWidth - 1; i >= 0; i--)
		{
			var tile = Tiles[0][i];
			if (!tile.IsVisible || !tile.IsDestructable)
			{
				continue;
			}
			MapSimple.Point lowestReached;
			if (FindWayDown(i, 0, out lowestReached))
			{
				return;
			}
			if (lowestReached.Y > low.Y)
			{
				low = lowestReached;
			}
		}

		// When no top tile qualified, low keeps Y = -1, Get returns null and nothing changes.
		var lowestTile = Get(low.X, low.Y);
		if (lowestTile == null)
		{
			return;
		}

		// Setting the lowerst reached to be weak, so it will be easy to break through
		lowestTile.Block = Settings.TileTypes[1];
		lowestTile.HP = lowestTile.Block.HP;
		// Expand is cleared so the new block counts as settled.
		lowestTile.Expand = 0;
		lowestTile.UpdateTileMask();
		lowestTile.UpdateTileMaskNeighbours();
	}

	/// <summary>
	/// Breadth search starting below (_x, _y) that returns true once a point's row reaches
	/// GridHeight. It falls straight down through open or destructible tiles. From a solid,
	/// indestructible point it spreads sideways to open or destructible neighbours not yet reached.
	/// _lowestReached records the deepest point visited.
	/// </summary>
	private bool FindWayDown(int _x, int _y, out MapSimple.Point _lowestReached)
	{
		_lowestReached = new MapSimple.Point(_x, _y);
		List<MapSimple.Point> queue = new List<MapSimple.Point>(2);
		queue.Add(new MapSimple.Point(_x, _y + 1));

		List<MapSimple.Point> reached = new List<MapSimple.Point>();
		reached.Add(_lowestReached);

		while (queue.Count > 0)
		{
			for (int i = queue.Count - 1; i >= 0; i--)
			{
				var sp = queue[i];
				reached.Add(sp);

				queue.RemoveAt(i);

				// Stepping below the last row means the route leads out of the grid.
				if (sp.Y >= Settings.GridHeight)
				{
					return true;
				}
				if (_lowestReached.Y < sp.Y)
				{
					_lowestReached = sp;
				}

				var tile = Tiles[sp.Y][sp.X];
				// Diggable or open cells only continue downward; sideways moves are tried only
				// from blocked cells.
				if (tile.Transparent || tile.IsDestructable)
				{
					queue.Add(new MapSimple.Point(sp.X, sp.Y + 1));
					continue;
				}
				if (sp.X > 0)
				{
					var p = new MapSimple.Point(sp.X - 1, sp.Y);
					var neighbour = Tiles[p.Y][p.X];
					if ((neighbour.IsDestructable || neighbour.Transparent) && !reached.Contains(p))
					{
						queue.Add(p);
					}
				}
				if (sp.X < Settings.GridWidth - 1)
				{
					var p = new MapSimple.Point(sp.X + 1, sp.Y);
					var neighbour = Tiles[p.Y][p.X];
					if ((neighbour.IsDestructable || neighbour.Transparent) && !reached.Contains(p))
					{
						queue.Add(p);
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Spreads the tile's block to its four neighbours when it has Expand left. _y indexes _lines,
	/// not Tiles.
	/// </summary>
	private void Expand(Tile[][] _lines, int _x, int _y)
	{
		Tile tile = _lines[_y][_x];
		if (tile.Expand <= 0)
		{
			return;
		}

		_ExpandInternal(_lines, tile, _x - 1, _y);
		_ExpandInternal(_lines, tile, _x + 1, _y);
		_ExpandInternal(_lines, tile, _x, _y + 1);
		_ExpandInternal(_lines, tile, _x, _y - 1);
	}

	private void _ExpandInternal(Tile[][] _lines, Tile _source, int _x, int _y)
	{
		Tile tile = Get(_lines, _x, _y);
		// Stops at the edge of _lines, at tiles already of this block, and at tiles with more
		// Expand than the source.
		if (tile == null || tile.Block == _source.Block || tile.Expand > _source.Expand)
		{
			return;
		}

		tile.Block = _source.Block;
		// The neighbour copies the source's current HP, not the block's default.
		tile.HP = _source.HP;
		tile.UpdateTileMask();

		if (tile.Ore != null)
		{
			// Ore cannot stay in a tile that became open or indestructible, so it is removed and
			// the ore chance rises as in GenerateLine.
			if (tile.Block.Transparent || !tile.IsDestructable)
			{
				tile.Ore = null;
				currentOreChance = 1f - (1f - currentOreChance) * (1f - Settings.OreChance);
			}
		}

		// Unity's int Random.Range excludes its maximum. Example: Expand 5 with reduction 1..3
		// gives 4 or 3 to the neighbour.
		tile.Expand = Mathf.Max(0, _source.Expand - Random.Range(_source.Block.ExpandReduction.Left, _source.Block.ExpandReduction.Right));
		if (tile.Expand > 0)
		{
			Expand(_lines, _x, _y);
		}
	}

	/// <summary>
	/// Reveals the tile even if it is already visible, so its open neighbours get flooded. Shadow
	/// masks around every revealed tile are then refreshed, and one event reports the whole set.
	/// </summary>
	public void SetVisible(int _x, int _y)
	{
		var tile = Get(Tiles, _x, _y);
		if (tile == null)
		{
			return;
		}

		List<Tile> modifiedTiles = new List<Tile>();

		// Recursively setting tiles around visible
		_SetVisibleInternal(_x, _y, modifiedTiles, true);

		for (int i = modifiedTiles.Count - 1; i >= 0; i--)
		{
			modifiedTiles[i].UpdateShadowMaskkNeighbours();
		}

		if (OnTileVisibilityChanged != null)
		{
			OnTileVisibilityChanged.Invoke(modifiedTiles);
		}
	}

	private void _SetVisibleInternal(int _x, int _y, List<Tile> _tiles, bool _ignoreSelfVisibility = false)
	{
		Tile tile = Get(Tiles, _x, _y);
		// Already visible tiles stop the flood, which keeps the recursion finite.
		if (tile == null || (tile.IsVisible && !_ignoreSelfVisibility))
		{
			return;
		}

		_tiles.Add(tile);
		tile.IsVisible = true;
		// Solid tiles become visible but do not pass visibility on, so walls bordering open space
		// show up.
		if (tile.Transparent)
		{
			_SetVisibleInternal(_x - 1, _y, _tiles);
			_SetVisibleInternal(_x + 1, _y, _tiles);
			_SetVisibleInternal(_x, _y + 1, _tiles);
			_SetVisibleInternal(_x, _y - 1, _tiles);
		}
	}

	/// <summary>
	/// Applies damage to destructible, still-solid tiles, with HP clamped at zero. A tile that
	/// breaks gives its ore up as an OreItem. If anything was hit, visibility, events, ore falling
	/// and scrolling follow.
	/// </summary>
	public void Hit(int _damage, params Tile[] _tiles)
	{
		if (_tiles == null || _tiles.Length == 0)
		{
			return;
		}
		bool gotHit = false;
		foreach (var tile in _tiles)
		{
			if (tile == null || tile.Transparent || !tile.IsDestructable)
			{
				continue;
			}
			tile.HP = Math.Max(0, tile.HP - _damage);

			// Transparent is re-read after the HP change, so this is true only for a tile that
			// just broke.
			if (tile.Transparent)
			{
				// Neighbours now differ in transparency, so their mask bits pointing at this tile
				// are refreshed.
				tile.UpdateTileMaskNeighbours();

				if (tile.Ore != null)
				{
					var ore = new OreItem(this, tile);
					tile.Ore = null;
					Ores.Add(ore);
					SortOres();

					if (OnOreMined != null)
					{
						OnOreMined.Invoke(tile, ore);
					}
				}
			}
			// Counts as a hit even when damage is zero.
			gotHit = true;
		}

		if (!gotHit)
		{
			return;
		}

		foreach (var tile in _tiles)
		{
			if (tile != null)
			{
				// Runs for every listed tile, including ones skipped above.
				SetVisible(tile.X ,tile.YLocal);
			}
		}

		if (OnTilesModified != null)
		{
			OnTilesModified.Invoke(_tiles);
		}

		MoveOres();

		if (GotHole())
		{
			NextLine();
			// Scrolling may have cut off the route, so passability is re-checked.
			CheckPassable();
		}
	}

	/// <summary>
	/// Tries to put all of the ore's items into the inventory, and rejects the whole batch if they
	/// do not fit. On success it grants experience, removes the ore and lets the remaining ores
	/// fall.
	/// </summary>
	public bool GatherOre(OreItem _ore)
	{
		if (Player.Items.AddItems(_ore.Container, ViewGameObject, StatisticTag.DROP, ProcessMethod.Reject, DisplayType.Hidden))
		{
			// Was able to put items
			float exp = 0f;
			foreach (var item in _ore.Container)
			{
				// Experience is ExpOnUse times the stack size, summed and rounded. Example: 3
				// items at 2.5 give 7.5, rounded to 8.
				exp += item.Data.ExpOnUse * item.Count;
			}
			Player.Items.AddItem(ItemDatabase.instance.expId, Mathf.RoundToInt(exp), ViewGameObject, StatisticTag.DROP);
			Ores.Remove(_ore);

			if (OnOreGathered != null)
			{
				OnOreGathered.Invoke(_ore);
			}

			// let's move other items down
			MoveOres();

			return true;
		}
		// We were unable to put items in player's inventory
		return false;
	}

	/// <summary>
	/// Drops each ore down its column through open tiles until the first solid tile or FloorLevel.
	/// Cells held by another ore are skipped, but the ore can still land on a free cell below them.
	/// </summary>
	private void MoveOres()
	{
		foreach (var ore in Ores)
		{
			int baseY = ore.Y, lowestY = baseY;
			for (int i = ore.YLocal + 1; i < Settings.FloorLevel; i++)
			{
				if (!Tiles.IsInRange(i) || !Tiles[i].IsInRange(ore.X))
				{
					var q = Tiles.Get(i);
					Debug.LogError("Tiles [" + ore.X + ", " + i +  "] is not in range of Tiles[" + (q != null ? q.Length.ToString() : "?") + ", " + Tiles.Length + "]");
					continue;
				}

				var tile = Tiles[i][ore.X];
				// A solid tile ends the fall; nothing can pass through it.
				if (!tile.Transparent)
				{
					break;
				}
				var y = Local2Global(i);
				bool occupied = false;
				for (int k = Ores.Count - 1; k >= 0; k--)
				{
					var other = Ores[k];
					if (other != ore && other.X == ore.X && other.Y == y)
					{
						occupied = true;
						break;
					}
				}
				if (!occupied)
				{
					lowestY = tile.Y;
				}
			}
			// Applying Y
			if (lowestY != baseY)
			{
				ore.Y = lowestY;

				if (OnOreMoved != null)
				{
					OnOreMoved.Invoke(ore, baseY);
				}
			}
		}

		SortOres();
	}

	private void SortOres()
	{
		// Orders by global row, deepest first, so lower ores settle before the ones above them in
		// MoveOres.
		Ores.Sort((_l, _r) => Math.Sign(_r.Y - _l.Y));
	}

	/// <summary>
	/// Example: with 10 rows and depth 15, global row 14 is local row 9 and global row 5 is local
	/// row 0.
	/// </summary>
	public int Global2Local(int _y)
	{
		return _y - depth + Tiles.Length;
	}

	public int Local2Global(int _y)
	{
		return _y + depth - Tiles.Length;
	}

	/// <summary>
	/// True when the floor row (local FloorLevel - 1) contains a visible open tile.
	/// </summary>
	private bool GotHole(Tile[] _line = null)
	{
		if (_line == null)
		{
			_line = Tiles[Settings.FloorLevel - 1];
		}
		for (int i = _line.Length - 1; i >= 0; i--)
		{
			var tile = _line[i];
			if (tile.IsVisible && tile.Transparent)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// True if any tile is still solid and destructible, so a hit would do damage.
	/// </summary>
	public bool GotBlock(params Tile[] _tiles)
	{
		if (_tiles == null || _tiles.Length == 0)
		{
			return false;
		}
		foreach (var tile in _tiles)
		{
			if (tile != null && !tile.Transparent && tile.IsDestructable)
			{
				return true;
			}
		}
		return false;
	}

	public static Tile Get( Tile[][] _lines, int _x, int _y)
	{
		// Returns null for rows or columns outside the array, or for a missing row.
		return _y < 0 || _y >= _lines.Length || _lines[_y] == null || _x < 0 || _x >= _lines[_y].Length? null : _lines[_y][_x];
	}

	public Tile Get(int _x, int _y)
	{
		return Get(Tiles, _x, _y);
	}

	/// <summary>
	/// Weighted pick. Example: weights 1 and 3 give a total of 4; a roll of 2.5 passes the first
	/// cumulative 1 and stops at 4, so the second entry is chosen. An empty array returns null.
	/// </summary>
	private static T GetRandom<T>(T[] _array) where T : EntityMineSettings.TypeBase
	{
		float totalWeight = 0f;
		int i;
		for (i = 0; i < _array.Length; i++)
		{
			totalWeight += _array[i].Weight;
		}
		float left = 0f;
		float value = Random.value * totalWeight;
		for (i = 0; i < _array.Length; i++)
		{
			left += _array[i].Weight;
			if (value <= left)
			{
				return _array[i];
			}
		}
		return null;
	}

	// Serialization
	public override JsonObject Serialize()
	{
		JsonObject o = base.Serialize();
		o["c"] = currentOreChance;

		JsonArray ores = new JsonArray(Ores.Count);
		foreach (var ore in Ores)
		{
			ores.Add(ore.Serialize());
		}
		o["o"] = ores;
		// ta ta-ta da-da ~(-_-)~ yee, let's write down all shit we'll need to restore mine.

		// Tiles
		ores = new JsonArray(Settings.GridWidth * Settings.GridHeight);

		for (int i = 0; i < Tiles.Length; i++)
		{
			var line = Tiles[i];
			for (int l = 0; l < line.Length; l++)
			{
				ores.Add(line[l].Serialize());
			}
		}
		o["t"] = ores;

		return o;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);

		// A starting value only; the loop raises it to one past the deepest stored row.
		depth = Settings.GridHeight;
		currentOreChance = JSONHelper.Get(_data, "c", Settings.OreChance);

		Ores.Clear();

		JsonArray ores = JSONHelper.Get<JsonArray>(_data, "o");
		if (ores != null)
		{
			foreach (JsonObject data in ores)
			{
				Ores.Add(new OreItem(this, data));
			}
		}

		ores = JSONHelper.Get<JsonArray>(_data, "t");
		if (ores != null)
		{
			for (int i = 0; i < ores.Count; i++)
			{
				// Row-major split: with width 8, entry 19 goes to row 2, column 3. The stored
				// tiles fill the existing Tiles rows in place.
				int x = i % Settings.GridWidth, y = i / Settings.GridWidth;
				Tile tile = Tiles[y][x];
				tile.Deserialize((JsonObject)ores[i]);
				depth = Math.Max(tile.Y + 1, depth);

				// Open tiles cannot keep ore, so any stale ore reference is cleared.
				if (tile.Transparent && tile.Ore != null)
				{
					tile.Ore = null;
				}
			}
		}

		SortOres();

		for (int l = 0; l < Tiles.Length; l++)
		{
			var line = Tiles[l];
			for (int i = 0; i < line.Length; i++)
			{
				line[i].UpdateTileMask();
				line[i].UpdateShadowMask();
			}
		}

		// Final Step
		CheckPassable();
	}

	/// <summary>
	/// A single grid cell. Y is the global row, converted through the owner's depth whenever the
	/// grid is read.
	/// </summary>
	public class Tile : ISerializable<JsonObject>, TiledGrid.ITile
	{
		public EntityMine Owner;

		public int X;
		public int Y;
		public EntityMineSettings.BlockType Block;

		public EntityMineSettings.OreType Ore;

		public bool IsVisible;

		/// <summary>
		/// Remaining spread strength used by Expand during generation; it is 0 once settled.
		/// </summary>
		public int Expand;
		public int HP = 1;

		public Tile()
		{
		}

		public Tile(EntityMine _owner, int _x, int _y, EntityMineSettings.BlockType _type)
		{
			Owner = _owner;
			X = _x;
			Y = _y;
			Block = _type;
			HP = _type.HP;
			Expand = Random.Range(_type.Expand.Left, _type.Expand.Right + 1);
		}

		public Tile(EntityMine _owner, JsonObject _data)
		{
			Owner = _owner;
			Deserialize(_data);
		}

		public int YLocal
		{
			get
			{
				return Owner.Global2Local(Y);
			}
		}

		/// <summary>
		/// Open when a destructible tile has no HP left, or when the block type itself is
		/// transparent.
		/// </summary>
		public bool Transparent
		{
			get
			{
				return HP <= 0 && IsDestructable || Block.Transparent;
			}
		}

		public bool IsDestructable
		{
			get
			{
				// A negative block HP marks the block as indestructible.
				return Block.HP >= 0;
			}
		}

		/// <summary>
		/// Up, right, down, left; the opposite of index i is (i + 2) % 4.
		/// </summary>
		public static IntPair[] Dir4 = {
			new IntPair(0, -1), 
			new IntPair(1, 0), 
			new IntPair(0, 1), 
			new IntPair(-1, 0)
		};
		/// <summary>
		/// Clockwise from left; the opposite of index i is (i + 4) % 8.
		/// </summary>
		public static IntPair[] Dir8 = {
			new IntPair(-1, 0), 
			new IntPair(-1, -1), 
			new IntPair(0, -1), 
			new IntPair(1, -1), 
			new IntPair(1, 0), 
			new IntPair(1, 1), 
			new IntPair(0, 1), 
			new IntPair(-1, 1)
		};

		/// <summary>
		/// Mask bit i means the Dir4[i] neighbour has the same block and the same transparency.
		/// ShadowMask bit i means the Dir8[i] neighbour is off-grid or hidden.
		/// </summary>
		public int Mask { get; private set; }
		public int ShadowMask { get; private set; }

		public void UpdateTileMask()
		{
			int yLocal = Owner.Global2Local(Y);
			Mask = 0;
			for (int i = Dir4.Length - 1; i >= 0; i--)
			{
				var dir = Dir4[i];
				Mask |= CheckConnection(X + dir.Left, yLocal + dir.Right) ? (1 << i) : 0;
			}
		}

		public void UpdateTileMask(int _directionIndex, bool _isConnected)
		{
			if (_isConnected)
			{
				Mask |= (1 << _directionIndex);
			}
			else
			{
				Mask &= ~(1 << _directionIndex);
			}
		}

		public void UpdateTileMask(int _directionIndex)
		{
			var dir = Dir4[_directionIndex];
			UpdateTileMask(_directionIndex, CheckConnection(X + dir.Left, YLocal + dir.Right));
		}

		public void UpdateTileMaskNeighbours()
		{
			int yLocal = Owner.Global2Local(Y);
			for (int i = Dir4.Length - 1; i >= 0; i--)
			{
				var dir = Dir4[i];
				// Each neighbour updates the bit pointing back here. For example, the right
				// neighbour (index 1) updates its left bit, index 3.
				UpdateTileMaskNeighbours(X + dir.Left, yLocal + dir.Right, (i + 2) % 4);
			}
		}

		private void UpdateTileMaskNeighbours(int _x, int _y, int _direction)
		{
			var tile = Get(Owner.Tiles, _x, _y);
			if (tile == null)
			{
				return;
			}
			tile.UpdateTileMask(_direction, tile.CheckConnection(this));
		}

		private bool CheckConnection(int _x, int _y)
		{
			return CheckConnection(Get(Owner.Tiles, _x, _y));
		}

		private bool CheckConnection(Tile _tile)
		{
			return _tile != null && _tile.Block == Block && _tile.Transparent == Transparent;
		}

		public void UpdateShadowMask()
		{
			int yLocal = Owner.Global2Local(Y);
			ShadowMask = 0;
			for (int i = Dir8.Length - 1; i >= 0; i--)
			{
				var dir = Dir8[i];
				ShadowMask |= CheckShadow(X + dir.Left, yLocal + dir.Right) ? (1 << i) : 0;
			}
		}

		public void UpdateShadowMask(int _directionIndex, bool _gotShadow)
		{
			if (_gotShadow)
			{
				ShadowMask |= (1 << _directionIndex);
			}
			else
			{
				ShadowMask &= ~(1 << _directionIndex);
			}
		}

		public void UpdateShadowMask(int _directionIndex)
		{
			var dir = Dir8[_directionIndex];
			UpdateShadowMask(_directionIndex, CheckShadow(X + dir.Left, YLocal + dir.Right));
		}

		public void UpdateShadowMaskkNeighbours()
		{
			int yLocal = Owner.Global2Local(Y);
			for (int i = Dir8.Length - 1; i >= 0; i--)
			{
				var dir = Dir8[i];
				var tile = Get(Owner.Tiles, X + dir.Left, yLocal + dir.Right);

				if (tile == null)
				{
					continue;
				}
				// The opposite Dir8 bit is set on each neighbour, because its shadow toward this
				// tile has changed.
				tile.UpdateShadowMask((i + 4) % 8, tile.CheckShadow(this));
			}
		}

		private bool CheckShadow(int _x, int _y)
		{
			return CheckShadow(Get(Owner.Tiles, _x, _y));
		}

		private bool CheckShadow(Tile _tile)
		{
			return _tile == null || !_tile.IsVisible;
		}

		public override string ToString()
		{
			return Block.Name + " [" + X + ", " + Y + "]";
		}

		public int NodeInGridIndex
		{
			get
			{
				// Row-major index within the current window. Example: width 8, local row 2, X 3
				// gives 19.
				return X + Owner.Global2Local(Y) * Owner.Settings.GridWidth;
			}
		}

		// Serialization
		public JsonObject Serialize()
		{
			JsonObject o = new JsonObject();

			o["x"] = X;
			o["y"] = Y;
			o["b"] = Block.id; // block id
			if (Ore != null)
			{
				o["o"] = Ore.id; // ore id
			}
			// Fields equal to their defaults are left out, and Deserialize restores those same
			// defaults.
			if (HP != Block.HP)
			{
				o["h"] = HP;
			}
			if (IsVisible)
			{
				o["v"] = true;
			}
			if (Expand > 0)
			{
				o["e"] = Expand;
			}

			return o;
		}

		public void Deserialize(JsonObject _data)
		{
			X = JSONHelper.Get(_data, "x", 0);
			Y = JSONHelper.Get(_data, "y", 0);
			// Block ids are used directly as indexes into TileTypes, so each id must match its
			// position.
			Block = Owner.Settings.TileTypes[JSONHelper.Get(_data, "b", 0)];
			Ore = Owner.Settings.OreTypes.Get(JSONHelper.Get(_data, "o", -1), null);
			HP = JSONHelper.Get(_data, "h", Block.HP);
			IsVisible = JSONHelper.Get(_data, "v", false);

			Expand = JSONHelper.Get(_data, "e", 0);
		}
	}

	/// <summary>
	/// Ore freed from a broken tile. It keeps the global position and the items it will give when
	/// gathered.
	/// </summary>
	public class OreItem : ISerializable<JsonObject>
	{
		public EntityMine Owner;

		public int X;
		public int Y;
		public EntityMineSettings.OreType Ore;
		public List<Item> Container;

		public OreItem(EntityMine _owner, EntityMineSettings.OreType _ore)
		{
			Owner = _owner;
			Ore = _ore;
			Container = _ore.GetItems();
		}

		public OreItem(EntityMine _owner, Tile _tile) : this(_owner, _tile.Ore)
		{
			X = _tile.X;
			Y = _tile.Y;
		}

		public OreItem(EntityMine _owner, JsonObject _data)
		{
			Owner = _owner;
			Deserialize(_data);
		}

		public int YLocal
		{
			get
			{
				return Owner.Global2Local(Y);
			}
		}

		public override string ToString()
		{
			return Ore.Name + " [" + X + ", " + Y + " (" + YLocal + ")]";
		}

		// Serialization
		public JsonObject Serialize()
		{
			JsonObject o = new JsonObject();

			o["x"] = X;
			o["y"] = Y;
			o["o"] = Ore.id; // ore id
			// Only random rewards are saved item by item; other ore types rebuild their items from
			// the ore type on load.
			if (Ore.Type == EntityMineSettings.OreType.RewardType.Random)
			{
				JsonArray ores = new JsonArray(Container.Count);
				foreach (var item in Container)
				{
					ores.Add(item.Serialize());
				}
				o["r"] = ores;
			}

			return o;
		}

		public void Deserialize(JsonObject _data)
		{
			X = JSONHelper.Get(_data, "x", 0);
			Y = JSONHelper.Get(_data, "y", 0);
			Ore = Owner.Settings.OreTypes[JSONHelper.Get(_data, "o", 0)];
			JsonArray items = JSONHelper.Get<JsonArray>(_data, "r", null);
			if (items != null)
			{
				Container = new List<Item>(items.Count);
				foreach (JsonObject data in items)
				{
					Container.Add(new Item(data));
				}
			}
			else
			{
				Container = Ore.GetItems();
			}
		}
	}

	public delegate void OnLineAddedDelegate(IList<Tile> _newLine, int _lineDepth);
	public delegate void OnOreGatheredDelegate(OreItem _ore);
	public delegate void OnOreMinedDelegate(Tile _sourceTile, OreItem _ore);
	public delegate void OnOreMovedDelegate(OreItem _ore, int _yPrevious);
	public delegate void OnTilesModifiedDelegate(IList<Tile> _tiles);
}
