/*
 * Manages groups of collectable clickers of two kinds: entity groups, whose members are the
 * player's existing EntityClicker entities, and prefab groups, whose ClickerObject instances are
 * spawned by ClickerArea spawners. A click goes through DoClick, which lets OnClicked subscribers
 * cancel it, releases one of the group's Usages, records the click on the player, and then
 * re-activates other members or schedules a new spawn. How many members may be active at once is
 * bounded by AvailableCount, which combines per-level values precomputed from an expression with
 * the clicks already recorded and the current Usages. Groups whose level or quest condition fails
 * are parked and retried each time a quest begins. The links from entity data to groups and from
 * prefab groups to areas are kept in dictionaries, flattened into parallel serializable lists
 * before serialization and rebuilt afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using Candlelight;
using UnityEngine;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class ClickerManager : MonoBehaviour, ISerializationCallbackReceiver
{
	/// <summary>
	/// Shared settings of a group: unlock level, optional required quest, a hard cap, and two
	/// per-level expressions, plus the runtime count of members currently activated.
	/// </summary>
	[Serializable]
	public abstract class ClickerGroup
	{
		/// <summary>
		/// Not serialized, so it is 0 after each load; Activate adds one per member it turns on,
		/// Deactivate removes one, and DoClear resets it.
		/// </summary>
		[NonSerialized]
		public int Usages;
		public bool NeedUnlockArea;
		public QuestData QuestRequired;
		[SerializeField]
		[PropertyBackingField("Index")]
		public int index = -1;

		public int MaxCount = 10;

		public int UnlockLevel = 1;

		[Header("L - Player Level;" +
		        "U - unlock Level;" +
		        "Elementary arithmetic [ + - * / ];" +
		        "Power [ ^ ];" +
		        "Brackets ( );" +
		        "Most function from System.Math (abs, sin, round, floor, min, ...);" +
		        "Constants ( e, PI )")]
		[Tooltip("Число доступных сборов")]
		public ExpressionCache CollectCount = new ExpressionCache("15 + L * 2");
		
		[Tooltip("Интервалы восстановления сборов в минутах. Меньше - быстрее.")]
		public ExpressionCache RestoreSpeed = new ExpressionCache("2");

		protected ClickerGroup() {}

		public ClickerManager Owner;

		/// <summary>
		/// Assigned lazily: while the stored index is 0 or less and an Owner is set, the group
		/// takes the next value of Owner.maxGroup, so with maxGroup at 0 the first group gets 1.
		/// Without an Owner it returns the stored value, -1 by default.
		/// </summary>
		public int Index
		{
			get
			{
				if (index <= 0 && Owner)
				{
					index = ++Owner.maxGroup;
				}
				return index;
			}
		}

		[SerializeField]
		[PropertyBackingField("Name")]
		private string name;

		/// <summary>
		/// The setter stores null for an empty value or one equal to Autoname, so an unnamed group
		/// keeps following its automatic name.
		/// </summary>
		public string Name
		{
			get
			{
				return string.IsNullOrEmpty(name) ? Autoname : name;
			}
			set
			{
				name = string.IsNullOrEmpty(value) || value == Autoname ? null : value;
			}
		}

		protected virtual string Autoname { get { return "New Group"; } }
		
		/// <summary>
		/// Example: at level 2 CollectCount "15 + L * 2" gives 19; with 5 recorded clicks, MaxCount
		/// 10 and Usages 3 this is min(10, 14) - 3 = 7. Results below zero become 0.
		/// </summary>
		public int AvailableCount
		{
			get
			{
				return Math.Max(0, Math.Min(MaxCount, CollectCount.Value - Player.Current.Clickers.GetClicks(this)) - Usages);
			}
		}

		[Serializable]
		public class ExpressionCache
		{
			
			[SerializeField]
			public string Expression = "20";
			
			private string expressionPrevCurve;
			private AnimationCurve curve;
			
			[SerializeField]
			[HideInInspector]
			private int[] values = new int[1];

			private string expressionPrevExp;
			private B83.ExpressionParser.Expression exp;

			public ExpressionCache() {}

			public ExpressionCache(string _expression)
			{
				Expression = _expression;
			}

			public int Value { get { return ValueFor(Player.Current.level); } }

			/// <summary>
			/// A null cache converts to -1.
			/// </summary>
			public static implicit operator int(ExpressionCache _cache) { return _cache != null ? _cache.Value : -1; }

			/// <summary>
			/// Index is level - 1 clamped into the array, so level 0 or below reads the first entry
			/// and levels past the end read the last; a null or empty array gives -1.
			/// </summary>
			public int ValueFor(int _level)
			{
				if (values == null || 0 == values.Length)
				{
					return -1;
				}
				return values[Mathf.Clamp(_level-1, 0, values.Length - 1)];
			}

			/// <summary>
			/// Array length is the number of player levels when PlayerExperience exists, else the
			/// current length, else 20. Each entry is the expression at level i+1 rounded down; an
			/// expression that fails to evaluate stores -1.
			/// </summary>
			public void Refresh(int _unlockLevel)
			{
				var levels = PlayerExperience.instance ? PlayerExperience.instance.levels.Length : (values != null ? values.Length : 20);
				values = new int[levels];
				for(var i = values.Length - 1; i >= 0; --i)
				{
					values[i] = Mathf.FloorToInt( (float)Evaluate(i+1, _unlockLevel) );
				}
			}

			/// <summary>
			/// Builds a step curve from the precomputed values: a key at each level n and, for
			/// every level after the first, another at n - 0.001 with level n's value. Example:
			/// values {10, 12} give keys (1, 10), (1.999, 12), (2, 12).
			/// </summary>
			public AnimationCurve GetCurve()
			{
				if (curve == null || expressionPrevCurve != Expression)
				{
					curve = new AnimationCurve();
					for(int i=values.Length - 1;i>=0;--i)
					{
						curve.AddKey(i + 1, values[i]);
						if (i > 0)
						{
							curve.AddKey(i+0.999f, values[i]);
						}
					}
				}
				return curve;
			}

			/// <summary>
			/// The expression is parsed again only when its text changed since the last parse; L
			/// and U are set only if the expression uses them. Any exception, including a parse
			/// error, yields -1.
			/// </summary>
			private double Evaluate(int _level, int _unlockLevel)
			{
				try
				{
					if (exp == null || Expression != expressionPrevExp)
					{
						expressionPrevExp = Expression;
						exp = B83.ExpressionParser.Expression.Parse(Expression);
					}

					if (exp.Parameters.ContainsKey("L")) exp.Parameters["L"].Value = _level;
					if (exp.Parameters.ContainsKey("U")) exp.Parameters["U"].Value = _unlockLevel;
					return exp.Value;
				}
				catch
				{
					return -1.0;
				}
			}
		}
	}

	[Serializable]
	public class ClickerGroup<T> : ClickerGroup where T:class
	{
		public List<T> Clickers = new List<T>();
	}
	
	[Serializable]
	public class EntityGroup : ClickerGroup<EntityData>
	{
		/// <summary>
		/// Uses the name of the first member that is not null or destroyed, falling back to the
		/// base name when there is none.
		/// </summary>
		protected override string Autoname
		{
			get
			{
				foreach (var entry in Clickers)
				{
					if (entry)
					{
						return entry.name;
					}
				}
				return base.Autoname;
			}
		}		
	}

	/// <summary>
	/// Describes one spawnable entry of a prefab group; Start pools Object when it is a
	/// MonoBehaviour, otherwise DefaultObject.
	/// </summary>
	[Serializable]
	public class ClickerObjectInfo
	{
		public enum Mode
		{
			Item,
			Object,
		}

		public Mode ObjectMode;
		public UnityEngine.Object Object;

		public Sprite Icon;

		public string Postfix = string.Empty;
	}

	[Serializable]
	public class PrefabGroup : ClickerGroup<ClickerObjectInfo>
	{
	}

	/// <summary>
	/// Counter behind ClickerGroup.Index; each group without an index takes the next value.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private int maxGroup;

	[SerializeField]
	[HideInInspector]
	private int maxId = -1;
	/// <summary>
	/// The first call returns 0, since maxId starts at -1.
	/// </summary>
	public int GetNextId()
	{
		return ++maxId;
	}

	[SerializeField]
	[HideInInspector]
	private List<ClickerArea> areas = new List<ClickerArea>();
	public List<ClickerArea> Areas
	{
		get
		{
			return areas;
		}
	}

	/// <summary>
	/// Linear search by area Index; null when no area has it.
	/// </summary>
	public ClickerArea this[int _index]
	{
		get
		{
			return areas.Find(t => t.Index == _index);
		}
	}

	/// <summary>
	/// Wraps one int array so the per-item lists can be stored as a serializable array of objects;
	/// Unity does not serialize jagged arrays directly. A null wrapper converts to an empty array.
	/// </summary>
	[Serializable]
	private class Producer
	{
		public int[] List;

		public static implicit operator int[](Producer _prod) { return _prod != null ? _prod.List : new int[0]; }

		public static implicit operator Producer(int[] _list) { return new Producer{List = _list}; }
	}
	
	[SerializeField]
	[HideInInspector]
	private Producer[] producers = new Producer[0];

	/// <summary>
	/// Uses the cached list when the item id is within the producers array; otherwise computes it
	/// from the item's dropper keys on every call.
	/// </summary>
	public int[] GetProducer(int _itemId)
	{
		if (producers.IsInRange(_itemId))
		{
			return producers[_itemId];
		}
		return FindProducer(ItemDatabase.instance[_itemId]);
	}

	/// <summary>
	/// The array is sized maxID + 1 so that each item id from 0 to maxID indexes its own entry.
	/// </summary>
	private void FindProducers()
	{
		var db = ItemDatabase.instance;
		if(!db) return;

		producers = new Producer[db.maxID + 1];
		for(var id = producers.Length - 1; id >= 0; --id)
		{
			producers[id] = FindProducer(db[id]);
		}
	}

	/// <summary>
	/// A group produces the item when its Index, written as a decimal string, is among the item's
	/// dropper keys. Example: keys {"3", "7"} with an entity group of Index 3 give [3]. AddOnce
	/// keeps an index found in both lists from appearing twice.
	/// </summary>
	private int[] FindProducer(ItemData _item)
	{
		if (!_item) return new int[0];

		var keys = new List<string>(_item.GetDropperKeys());
		if (0 == keys.Count)
		{
			return new int[0];
		}
		List<int> result = new List<int>();
		
		foreach (var entityGroup in groups)
		{
			if (keys.Contains(entityGroup.Index.ToString()))
			{
				result.AddOnce(entityGroup.Index);
			}
		}
		foreach (var prefabGroup in temps)
		{
			if (keys.Contains(prefabGroup.Index.ToString()))
			{
				result.AddOnce(prefabGroup.Index);
			}
		}
		return result.ToArray();
	}

	/// <summary>
	/// Entity data to its group; rebuilt in OnAfterDeserialize from the two parallel lists.
	/// </summary>
	Dictionary<EntityData, EntityGroup> groupLinks;

	Dictionary<PrefabGroup, ClickerArea[]> group2Areas;

	/// <summary>
	/// Rebuilt lazily from _tempsLinksSaved on first use: group and area ids are resolved to
	/// objects, and an area id with no matching area leaves a null entry in the array.
	/// </summary>
	private Dictionary<PrefabGroup, ClickerArea[]> Group2Areas
	{
		get
		{
			if (group2Areas == null)
			{
				group2Areas = new Dictionary<PrefabGroup, ClickerArea[]>(_tempsLinksSaved.Count);
				foreach (var elem in _tempsLinksSaved)
				{
					var areasLink = new ClickerArea[elem.AreaId.Length];
					for (var i = areasLink.Length - 1; i >= 0; --i)
					{
						areasLink[i] = areas.Find(t => t.Index == elem.AreaId[i]);
					}

					group2Areas.Add(FindGroup<PrefabGroup>(elem.GroupId), areasLink);
				}
			}
			return group2Areas;
		}
		set
		{
			group2Areas = value;
		}
	}

	static ClickerManager instance;

	public ClickerObject DefaultObject;

	[HideInInspector]
	public List<EntityGroup> groups = new List<EntityGroup>();

	/// <summary>
	/// Parallel to _groupLinks_values; the value at the same position is the group's position in
	/// groups, not its Index.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private List<EntityData> _groupLinks_keys = new List<EntityData>();

	[SerializeField]
	[HideInInspector]
	private List<int> _groupLinks_values = new List<int>();

	[HideInInspector]
	public List<PrefabGroup> temps = new List<PrefabGroup>();

	/// <summary>
	/// Serialized form of one Group2Areas entry: the prefab group's Index and the Indexes of its
	/// areas.
	/// </summary>
	[Serializable]
	private struct TempLinkElem
	{
		public int GroupId;
		public int[] AreaId;

		public TempLinkElem(int _groupId, int[] _areaId)
		{
			GroupId = _groupId;
			AreaId = _areaId;
		}
	}

	[SerializeField]
	[HideInInspector]
	private List<TempLinkElem> _tempsLinksSaved = new List<TempLinkElem>();

	/// <summary>
	/// Null or unlinked entity data gives null.
	/// </summary>
	public EntityGroup FindGroup(EntityData _entity)
	{
		if (!_entity)
		{
			return null;
		}
		return groupLinks.GetOrDefault(_entity, null);
	}

	/// <summary>
	/// Prefab groups are searched first; the cast yields null for a group of another type, in which
	/// case entity groups are searched.
	/// </summary>
	public T FindGroup<T>(int _index)
		where T : ClickerGroup
	{
		var res = temps.Find(t => t.Index == _index) as T;
		if (res == null)
		{
			res = groups.Find(t => t.Index == _index) as T;
		}
		return res;
	}

	public List<EntityClicker> GetGroupEntities(EntityData _entity)
	{
		return GetGroupEntities (FindGroup(_entity));
	}

	/// <summary>
	/// Gathers, for each entity data in the group, all of the player's EntityClicker entities
	/// created from it.
	/// </summary>
	public List<EntityClicker> GetGroupEntities(EntityGroup _group)
	{
		if (_group == null)
		{
			return new List<EntityClicker>(0);
		}

		var clicks = new List<EntityClicker>();
		foreach (var entry in _group.Clickers)
		{
			clicks.AddRange(Player.Current.Entities.GetEntities<EntityClicker>(entry));
		}

		return clicks;
	}

	/// <summary>
	/// Scans only the enabled ClickerObjects in ClickerObject.Existing and keeps those whose Group
	/// is this exact group.
	/// </summary>
	public List<ClickerObject> GetGroupEntities(PrefabGroup _group)
	{
		if (_group == null)
		{
			return new List<ClickerObject>(0);
		}
		
		var clicks = new List<ClickerObject>();
		foreach (var entry in ClickerObject.Existing)
		{
			if (entry.Group == _group)
			{
				clicks.Add(entry);
			}
		}

		return clicks;
	}

	public List<GameObject> GetGroupEntities(ItemData _item, bool _readyOnly = true)
	{
		return GetGroupEntities(GetProducer(_item.id), _readyOnly);
	}

	public List<GameObject> GetGroupEntities(IEnumerable<int> _indexes, bool _readyOnly = true)
	{
		var result = new List<GameObject>();
		foreach (var _index in _indexes)
		{
			result.AddRange(GetGroupEntities(_index, _readyOnly));
		}
		return result;
	}

	/// <summary>
	/// Looks up by the raw index field, so no index is assigned here. Entity groups are checked
	/// first; _readyOnly drops entity clickers that are not active, while prefab objects are all
	/// returned.
	/// </summary>
	public List<GameObject> GetGroupEntities(int _index, bool _readyOnly = true)
	{
		var gameObjects = new List<GameObject>();
		var entity = groups.Find(t => t.index == _index);
		if (entity != null)
		{
			var entities = GetGroupEntities(entity);
			foreach (EntityClicker entityClicker in entities)
			{
				if (_readyOnly && !entityClicker.IsActive)
				{
					continue;
				}
				gameObjects.Add(entityClicker.ViewGameObject);
			}
			return gameObjects;
		}
		var prefabGroup = temps.Find(t => t.index == _index);
		if (prefabGroup != null)
		{
			var entities = GetGroupEntities(prefabGroup);
			foreach (var entityClicker in entities)
			{
				gameObjects.Add(entityClicker.gameObject);
			}
			return gameObjects;
		}
		return gameObjects;
	}
		
	/// <summary>
	/// Null when no prefab group has the index or the group has no area links.
	/// </summary>
	public ClickerArea[] GetSpawner(int _index)
	{
		var group = FindGroup<PrefabGroup>(_index);
		if (group == null)
		{
			return null;
		}
		
		var result = Group2Areas.GetOrDefault(group, null);
		return result;
	}

	public int GetMaxCount(EntityData _entity)
	{
		var entity = FindGroup(_entity);
		return entity != null ? entity.MaxCount : 0;
	}

	/// <summary>
	/// Order matters: subscribers may cancel first, then one usage is released and the click
	/// recorded, so that Activate sees the lower count and turns on a different member than the one
	/// clicked.
	/// </summary>
	public bool DoClick(EntityClicker _entity)
	{
		var list = FindGroup(_entity.EntityData);
		if (list == null)
		{
			Debug.LogWarning("Clicker " + _entity.EntityData.name + " is not in any groups!");
			return false;
		}

		if (!OnClicked.Execute(list, _entity, _entity.ViewGameObject))
		{
			return false;
		}

		Deactivate(list);

		Player.Current.Clickers.AddClick(list);

		Activate(list, _entity);

		return true;
	}

	/// <summary>
	/// For groups needing an unlocked area, the object's collider box is snapped to the nav grid
	/// and the click is refused if the area of the first grid node inside it is locked; a box
	/// covering no nodes is allowed. An accepted click removes the object from its area and spawns
	/// one replacement after a random 5 to 10 seconds.
	/// </summary>
	public bool DoClick(ClickerObject _object)
	{
		if (_object.Group == null)
		{
			return false;
		}

		if (_object.Group.NeedUnlockArea)
		{
			var graph = AstarPath.active.astarData.gridGraph;

			var collider = _object.GetComponent<BoxCollider>();

			var spawnBox = Map.SnapToNavGrid(_object.transform.position, collider.size);
	
			var boundNodes = graph.GetNodesInArea(new Bounds(spawnBox, collider.size));

			if (boundNodes.Count > 0)
			{
				if (false == AreaManager.GetUnlocked(boundNodes.First(null).area))
				{
					return false;
				}
			}
		}

		if (!OnClicked.Execute(_object.Group, _object.Info, _object.gameObject))
		{
			return false;
		}

		Deactivate(_object.Group);

		_object.Area.Deactivate(_object);
		
		Player.Current.Clickers.AddClick(_object.Group);

		this.CallTimeout(() => ActivateOne(_object.Group), Random.Range(5.0f, 10.0f));

		return true;
	}

	/// <summary>
	/// Subscribers get the group, the clicked member (EntityClicker or ClickerObjectInfo) and its
	/// game object; a false result cancels the click.
	/// </summary>
	public static event Func<ClickerGroup, object, GameObject, bool> OnClicked; 

	public void Activate()
	{
		foreach (var entity in groups)
		{
			Activate(entity);
		}
		foreach (var temp in temps)
		{
			Activate(temp);
		}
	}

	public void Activate(EntityClicker _exception)
	{
		Activate(_exception.EntityData, _exception);
	}

	public void Activate(EntityData _data, EntityClicker _exception = null)
	{
		var list = FindGroup(_data);
		if (list == null)
		{
			Debug.LogWarning("Clicker " + _data.name + " is not in any groups!");
			return;
		}

		Activate(list, _exception);
	}

	/// <summary>
	/// Groups waiting for their required quest; the quest-begin handler is attached when the first
	/// group is added and detached in TryLaunch once the list is empty.
	/// </summary>
	readonly List<ClickerGroup> subscribed = new List<ClickerGroup>();
	
	/// <summary>
	/// Passes when the player reaches UnlockLevel and, if a quest is required, that quest is
	/// complete or active in any quest list. Otherwise the group is parked in subscribed as a side
	/// effect, once per group.
	/// </summary>
	private bool CheckConditions(ClickerGroup _group)
	{
		if (Player.Current.level < _group.UnlockLevel)
		{
			return false;
		}
		if (_group.QuestRequired)
		{
			var waitForStarting = false;
			foreach (var questList in Player.Current.Quests.AllQuests)
			{
				if (questList.IsComplete(_group.QuestRequired))
				{
					waitForStarting = true;
					break;
				}
				if (questList.GetActive(_group.QuestRequired))
				{
					waitForStarting = true;
					break; 
				}
			}

			if (!waitForStarting)
			{
				if (!subscribed.Contains(_group))
				{
					if (0 == subscribed.Count)
					{
						CBQuestManager.OnQuestBegin += TryLaunch;
					}
					subscribed.Add(_group);
				}

				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not skip entries; groups still failing stay in the list,
	/// since CheckConditions does not add them twice.
	/// </summary>
	private void TryLaunch(QuestActionsOrder _questActionsOrder)
	{
		for (var i = subscribed.Count - 1; i >= 0; --i)
		{
			var group = subscribed[i];
			if (CheckConditions(group))
			{
				ActivateAuto(group);
				subscribed.RemoveAt(i);
			}
		}
		if (0 == subscribed.Count)
		{
			CBQuestManager.OnQuestBegin -= TryLaunch;
		}
	}

	/// <summary>
	/// Candidates exclude the given exception, members already active and unavailable ones; up to
	/// AvailableCount are picked at random, filling results from the end. Example: count 3 with 2
	/// candidates fills results[2] and results[1], results[0] stays null and is skipped, so Usages
	/// rises by 2.
	/// </summary>
	public void Activate(EntityGroup _group, EntityClicker _exception = null)
	{
		if (!CheckConditions(_group))
		{
			return;
		}
		var count = _group.AvailableCount;
		if (count <= 0)
		{
			return;
		}

		var clicks = GetGroupEntities(_group);
		if (_exception)
		{
			clicks.Remove(_exception);
		}
		if (clicks.Count == 0)
		{
			return;
		}

		for (var i = clicks.Count - 1; i >= 0; --i)
		{
			if (clicks[i].IsActive || false == clicks[i].IsAvailable)
			{
				clicks.RemoveAt(i);
			}
		}

		var results = new EntityClicker[count];
		while (count > 0)
		{
			var index = clicks.GetRandom(null);
			if (!index)
			{
				break;
			}
			clicks.Remove(index);
			results[--count] = index;
		}

		for (var i = results.Length - 1; i >= 0; --i)
		{
			if (results[i])
			{
				results[i].IsActive = true;
				_group.Usages++;
			}
		}
	}

	/// <summary>
	/// Never goes below 0.
	/// </summary>
	public void Deactivate(ClickerGroup _group)
	{
		if (_group != null)
		{
			_group.Usages = Math.Max(_group.Usages - 1, 0);
		}
	}

	/// <summary>
	/// Reused buffer of area positions, cleared on each call.
	/// </summary>
	readonly List<int> indexList = new List<int>(32);

	/// <summary>
	/// Visits every linked area exactly once in random order and calls Activate(false) on each that
	/// exists.
	/// </summary>
	public void Activate(PrefabGroup _group, EntityClicker _exception = null)
	{
		if (!CheckConditions(_group))
		{
			return;
		}
		var areas = Group2Areas.GetOrDefault(_group, null);
		if (null == areas || 0 == areas.Length)
		{
			return;
		}
	
		indexList.Clear();
		for (var i = areas.Length - 1; i >= 0; --i)
		{
			indexList.Add(i);
		}

		while (indexList.Count > 0)
		{
			var random = Random.Range(0, indexList.Count);
			var index = indexList[random];
			if (index < areas.Length && areas[index])
			{
				areas[index].Activate(false);
			}

			indexList.RemoveAt(random);
		}
	}

	/// <summary>
	/// Activates a single randomly chosen area, passing true.
	/// </summary>
	public void ActivateOne(PrefabGroup _group, EntityClicker _exception = null)
	{
		if (!CheckConditions(_group))
		{
			return;
		}
		var areas = Group2Areas.GetOrDefault(_group, null);
		if (null == areas || 0 == areas.Length)
		{
			return;
		}

		( (IList<ClickerArea>)areas ).GetRandom(null).Activate(true);
	}

	/// <summary>
	/// Dispatches on the runtime type; a group of any other type does nothing.
	/// </summary>
	public void ActivateAuto(ClickerGroup _group, EntityClicker _exception = null)
	{
		var entityGroup = _group as EntityGroup;
		if (entityGroup != null)
		{
			Activate(entityGroup);
			return;
		}

		var prefabGroup = _group as PrefabGroup;
		if (prefabGroup != null)
		{
			Activate(prefabGroup);
			return;
		}
	}

	/// <summary>
	/// Falls back to searching the scene when no instance is stored or the stored one was
	/// destroyed.
	/// </summary>
	public static ClickerManager Instance
	{
		get
		{
			if (!instance)
			{
				instance = FindObjectOfType<ClickerManager>();
			}
			return instance;
		}
		private set
		{
			instance = value;
		}
	}

	private void Awake()
	{
		Instance = this;

		Player.OnBeforeLoad += DoClear;
	}

	/// <summary>
	/// Runs only in play mode. Uses the registered "clickers" pool if there is one, else a scene
	/// pool with that name, else creates it, then adds a pool preloading 2 copies for each prefab
	/// group object not pooled yet.
	/// </summary>
	private void Start()
	{
		if (false == Application.isPlaying)
		{
			return;
		}

		SpawnPool spawnPool = null;
		if (!PoolManager.Pools.ContainsKey("clickers"))
		{
			var spawnPools = FindObjectsOfType<SpawnPool>();
		    foreach (var t in spawnPools)
		    {
		        if (t.poolName == "clickers")
		        {
		            spawnPool = t;
		            break;
		        }
		    }
		    if (!spawnPool)
			{
				spawnPool = PoolManager.Pools.Create("clickers");
			}
		}
		else
		{
			spawnPool = PoolManager.Pools["clickers"];
		}
		spawnPool.dontReparent = false;
		foreach (var group in temps)
		{
			foreach (var info in group.Clickers)
			{
				if (!info.Object)
					continue;

				// An Object that is not a MonoBehaviour falls back to DefaultObject.
				var clicker = info.Object as MonoBehaviour ?? DefaultObject;
				if (clicker && spawnPool.GetPrefabPool(clicker.gameObject) == null)
				{
					var interval = new PrefabPool(clicker.transform);
					interval.preloadAmount = 2;
					spawnPool.CreatePrefabPool(interval);
				}
			}
		}
	}

	/// <summary>
	/// Hooked to Player.OnBeforeLoad in Awake: clears usage counts and every area before another
	/// player's data loads.
	/// </summary>
	private void DoClear(Player _player, bool _b)
	{
		foreach (var group in groups)
		{
			group.Usages = 0;
		}
		foreach (var group in temps)
		{
			group.Usages = 0;
		}
		foreach (var area in Areas)
		{
			area.Clear();
		}
	}

	/// <summary>
	/// Each link value is stored as the group's position in groups, so IndexOf gives -1 for a group
	/// missing from the list. Area links are rewritten only once Group2Areas has been built;
	/// otherwise the loaded list is kept as is.
	/// </summary>
	public void OnBeforeSerialize()
	{
		_groupLinks_keys = new List<EntityData>(groupLinks.Count);
		_groupLinks_values = new List<int>(groupLinks.Count);
		foreach (var elem in groupLinks)
		{
			_groupLinks_keys.Add(elem.Key);
			_groupLinks_values.Add(groups.IndexOf(elem.Value)); 
		}

		if (group2Areas == null)
		{
			return;
		}
		_tempsLinksSaved = new List<TempLinkElem>(group2Areas.Count);
		foreach (var elem in group2Areas)
		{
			var areas = new int[elem.Value.Length];
			for (var i = elem.Value.Length - 1; i >= 0; --i)
			{
				areas[i] = elem.Value[i].Index;
			}
			_tempsLinksSaved.Add(new TempLinkElem(elem.Key.Index, areas));
		}
	}

	/// <summary>
	/// Sets Owner on every group so Index can hand out new ids. Lists of different length abort
	/// before groupLinks is built; entries whose stored position yields no group are dropped with a
	/// warning.
	/// </summary>
	public void OnAfterDeserialize()
	{
		foreach (var group in groups)
		{
			group.Owner = this;
		}
		foreach (var group in temps)
		{
			group.Owner = this;
		}
		if( _groupLinks_keys.Count != _groupLinks_values.Count )
		{
			Debug.LogError("groupLinks deserialization error!");
			return;
		}
		groupLinks = new Dictionary<EntityData, EntityGroup>(_groupLinks_keys.Count);
		for (var i = _groupLinks_keys.Count - 1; i >= 0; --i)
		{
			var group = groups.Get(_groupLinks_values[i]);
			if (group == null)
			{
				Debug.LogWarning("Group got lost somewhere during serialization!");
				continue;
			}

			groupLinks.Add(_groupLinks_keys[i], group);
		}
	}

	/// <summary>
	/// Coroutine that exits when there is no group or the next appearance time has passed;
	/// otherwise it shows the remaining time and refreshes it every frame while the text stays
	/// active.
	/// </summary>
	public System.Collections.IEnumerator ShowAppearTimer(PrefabGroup clickerGroup)
	{
		if (null == clickerGroup) yield break;
		var nextTime = Player.Current.Clickers.GetNextTimeAppear(clickerGroup);
		if (nextTime < Time.time) yield break;
		

		SoaringText.instance.Init(string.Format(Language.Get("clickers_not_found"), Clocks.SecToTime(nextTime - Time.time) ));
		yield return null;
		
		while(SoaringText.instance.IsActive())
		{
		  SoaringText.instance.UpdateText(string.Format(Language.Get("clickers_not_found"), Clocks.SecToTime(nextTime - Time.time) ));
		  yield return null;
		}
	}
}
