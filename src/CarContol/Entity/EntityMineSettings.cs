/*
 * Holds the inspector settings for a mining grid: its size, block and ore types, damage sprites
 * and tools. Block and ore types get their ids from their array position, and those ids decide
 * equality. An ore is turned into items either directly or through a generated quest. Each Tool
 * lazily creates a ToolLogic subclass that picks target tiles on an EntityMine, checks placement
 * against the tool's flags, and on use raises OnToolUsed and then hits the targets with the tool's
 * damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;

public class EntityMineSettings : MonoBehaviour
{
	[Header("Сетка")]
	[Tooltip("Ширина сетки")]
	public int GridWidth = 7;
	[Tooltip("Высота сетки")]
	public int GridHeight = 7;
	[Tooltip("Обзор будет снижаться чтобы на указанном уровне не было дыр в полу")]
	public int FloorLevel = 7;

	[Header("Блоки")]
	[Tooltip("Типы земли")]
	public BlockType[] TileTypes = new BlockType[0];
	[Tooltip("Кадрый урона. Начиная с самого сильного.")]
	public Sprite[] DamageFrames = new Sprite[0];

	[Header("Руда")]
	[Tooltip("Типы руды")]
	public OreType[] OreTypes = new OreType[0];
	[Tooltip("Шанс на спавн руды")]
	public float OreChance = 0.05f;

	[Header("Инструменты")]
	[Tooltip("Типы инструментов")]
	public Tool[] Tools = new Tool[0];



	private void OnValidate()
	{
		// Ids are reassigned from array indices on every inspector change, so reordering or
		// removing entries renumbers the types that follow.
		for (int i = TileTypes.Length - 1; i >= 0; i--)
			TileTypes[i].id = i;

		for (int i = OreTypes.Length - 1; i >= 0; i--)
			OreTypes[i].id = i;
	}



	[Serializable]
	public class TypeBase
	{
		[HideInInspector]
		public int id;
		[Tooltip("Имя блока")]
		public string Name;
		[Tooltip("Вес блока для определения шанса его выпадения. Выше вес - больше шанс")]
		public float Weight = 1f;

		/// <summary>
		/// Two nulls are equal and a null never equals an instance. Otherwise only the ids are
		/// compared, so a BlockType and an OreType with the same index also compare equal.
		/// </summary>
		public static bool operator ==(TypeBase _l, TypeBase _r)
		{
			if ((object)_l == null || (object)_r == null)
				return (object)_l == (object)_r;
			else
				return _l.id == _r.id;
		}
		public static bool operator !=(TypeBase _l, TypeBase _r)
		{
			return !(_l == _r);
		}
		public override bool Equals(object obj)
		{
			var cObj = obj as TypeBase;
			// This goes through the overloaded != and, against null, falls back to a reference
			// check, so any non-TypeBase object reaches base.Equals.
			if (cObj != default(TypeBase))
				return this == cObj;
			else
				return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	[Serializable]
	public class BlockType : TypeBase
	{
		[Tooltip("Если истина - блок будет невидим")]
		public bool Transparent;
		[Tooltip("Множитель для шанса руды в текущем блоке. 0 - руда в нём быть не может")]
		public float OreChanceMultiplier = 1f;
		[Tooltip("Прочность блока. Ломается при достижении 0")]
		public int HP = 1;
		[Tooltip("Расширение блока. Если больше 0 - после создания блок начнёт расширяться во все стороны. Чем больше значение - тем сильнее он расширится")]
		public IntPair Expand = new IntPair(0, 0);
		[Tooltip("Насколько расширение блока ослабляется при переходе на следующий блок")]
		public IntPair ExpandReduction = new IntPair(0, 0);
		[Tooltip("Изображения. Центр и 4 стороны часовой стрелке, начиная с верха")]
		public Sprite[] Images = new Sprite[5];
	}

	[Serializable]
	public class OreType : TypeBase
	{
		public enum RewardType
		{
			Fixed,
			Random
		}

		[Tooltip("Тип получаемого предмета")]
		public RewardType Type;
		public int DataID;
		[Tooltip("Изображение закопаной руды")]
		public Sprite Image;
		[Tooltip("Префаб выкопаной руды"), FormerlySerializedAs("ToolPrefab")]
		public UIMineItem Prefab;

		/// <summary>
		/// Fixed yields one item of count 1 looked up by DataID. Random generates a quest from the
		/// task entry at DataID and returns its task items followed by its reward items. Any other
		/// value returns null.
		/// </summary>
		public List<Item> GetItems()
		{
			switch (Type)
			{
				case RewardType.Fixed:
					return new List<Item>() { new Item(ItemDatabase.instance[DataID], 1) };

				case RewardType.Random:
					QuestInfo quest = TaskDatabase.instance[DataID].Generate();
					List<Item> items = new List<Item>(quest.tasks.Count + quest.rewards.Count);
					foreach (var task in quest.tasks)
						items.Add(task.Item);
					foreach (var reward in quest.rewards)
						items.Add(reward.Item);
					return items;

				default:
					return null;
			}
		}
	}

	public abstract class ToolLogic
	{
		public delegate void OnToolUsedDelegate(ToolLogic _logic, EntityMine.Tile _centerTile, EntityMine.Tile[] _targets);
		/// <summary>
		/// The event is static, so it fires for every tool. Use raises it before Hit, so handlers
		/// still see the targets before damage is applied.
		/// </summary>
		public static event OnToolUsedDelegate OnToolUsed;

		[NonSerialized]
		public Tool Settings;

		public abstract EntityMine.Tile[] GetTargets(EntityMine _mine, int _x, int _y);

		public bool CanBePlaced(EntityMine _mine, int _x, int _y)
		{
			return CanBePlaced(_mine.Get(_x, _y));
		}
		public bool CanBePlaced(EntityMine.Tile _tile)
		{
			if (_tile == null)
				return false;

			// A transparent tile needs the AtEmptySpace flag and an opaque one needs AtBlocks; an
			// opaque tile must also be destructable. For example, with Placement AtEmptySpace (2),
			// an opaque tile gives AtBlocks (1) & 2 = 0, so the result is false.
			bool transparency = ((_tile.Transparent ? Tool.PlacementType.AtEmptySpace : Tool.PlacementType.AtBlocks) & Settings.Placement) > 0;
			if (transparency && !_tile.Transparent && !_tile.IsDestructable)
				transparency = false;

			return transparency;
		}

		public bool IsUseable(EntityMine.Tile _tile)
		{
			// GetTargets takes a local y, so the tile's global Y is converted first; Use(Tile)
			// passes YLocal for the same reason.
			EntityMine.Tile[] targets = GetTargets(_tile.Owner, _tile.X, _tile.Owner.Global2Local(_tile.Y));
			if (targets == null)
				return false;

			return _tile.Owner.GotBlock(targets);
		}
		/// <summary>
		/// Returns false, without raising the event or dealing damage, when there are no targets or
		/// GotBlock rejects them.
		/// </summary>
		public bool Use(EntityMine _mine, int _x, int _y)
		{
			EntityMine.Tile[] targets = GetTargets(_mine, _x, _y);
			if (targets == null)
				return false;

			if (_mine.GotBlock(targets))
			{
				OnToolUsed?.Invoke(this, _mine.Get(_x, _y), targets);
				_mine.Hit(Settings.Damage, targets);
				return true;
			}

			return false;
		}
		public bool Use(EntityMine.Tile _tile)
		{
			return Use(_tile.Owner, _tile.X, _tile.YLocal);
		}
	}

	public class ToolLogicSingle : ToolLogic
	{
		public override EntityMine.Tile[] GetTargets(EntityMine _mine, int _x, int _y)
		{
			var result = _mine.Get(_x, _y);
			return result != null ? new EntityMine.Tile[] { result } : null;
		}
	}

	public class ToolLogicHorizontal : ToolLogic
	{
		public override EntityMine.Tile[] GetTargets(EntityMine _mine, int _x, int _y)
		{
			int damage = Settings.Damage;
			var tiles = new List<EntityMine.Tile>(_mine.Settings.GridWidth);

			// The start tile is included only when the tool may be placed on blocks.
			if ((Settings.Placement & Tool.PlacementType.AtBlocks) > 0)
				tiles.Add(_mine.Get(_x, _y));

			// The scan goes right and then left. Each side stops at a null or indestructible tile,
			// or after adding the first tile that would survive the hit. With damage 2 and HPs 1,
			// 1, 3, 1 to the right, the first three are added and the scan stops at the HP 3 tile,
			// since 3 - 2 > 0.
			for (int x = _x + 1; x < _mine.Settings.GridWidth; x++)
			{
				var tile = _mine.Get(x, _y);
				if (tile == null || !tile.IsDestructable)
					break;
				tiles.Add(tile);
				if(tile.HP - damage > 0)
					break;
			}
			for (int x = _x - 1; x >= 0; x--)
			{
				var tile = _mine.Get(x, _y);
				if (tile == null || !tile.IsDestructable)
					break;
				tiles.Add(tile);
				if (tile.HP - damage > 0)
					break;
			}

			return tiles.ToArray();
		}
	}

	public class ToolLogicBox : ToolLogic
	{
		public override EntityMine.Tile[] GetTargets(EntityMine _mine, int _x, int _y)
		{
			bool includeCenter = (Settings.Placement & Tool.PlacementType.AtBlocks) > 0;
			var tiles = new List<EntityMine.Tile>(8);

			// Covers the 3x3 square around the point, leaving out the centre unless AtBlocks is
			// set and skipping null lookups.
			for (int y = _y - 1; y <= _y + 1; y++)
				for (int x = _x - 1; x <= _x + 1; x++)
				{
					if (!includeCenter && x == _x && y == _y)
						continue;

					var tile = _mine.Get(x, y);
					if (tile != null)
						tiles.Add(tile);
				}

			return tiles.ToArray();
		}
	}

	[Serializable]
	public class Tool
	{
		[Flags]
		public enum PlacementType
		{
			AtBlocks = 1,
			AtEmptySpace = 2,
			/// <summary>
			/// Anywhere is the two other flags combined, so the bitwise checks accept it for both
			/// cases.
			/// </summary>
			Anywhere = 3
		}


		[Tooltip("Имя")]
		public string Name;
		[Tooltip("Тип предмета"), Id(typeof(ItemDatabase))]
		public int Item;
		[Tooltip("Префаб с анимацией инструмента")]
		public UIMineToolAnimation ToolPrefab;

		[SerializeField, Tooltip("Логика инструмента"), TypeSerialisedFilter(typeof(ToolLogic), false)]
		TypeSerialized logic;
		ToolLogic _logic;
		[Tooltip("Урон от инструмента")]
		public int Damage = 1;
		[Tooltip("Использование инструментов на сетке")]
		public PlacementType Placement = PlacementType.AtEmptySpace;

		public ItemData ItemData { get { return ItemDatabase.instance[Item]; } }
		/// <summary>
		/// Created on first access from the serialized type, given this Tool as its Settings and
		/// cached, so one Tool always returns the same logic instance.
		/// </summary>
		public ToolLogic Logic
		{
			get
			{
				if (_logic == null)
				{
					_logic = (ToolLogic)Activator.CreateInstance(logic);
					_logic.Settings = this;
				}
				return _logic;
			}
		}
	}
}
