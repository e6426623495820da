/*
 * Spawns pooled town cars that drive from a road point near a random visible target building to
 * OutPoint, keeping their number under a level-based cap. Visible entities whose category is in
 * PossibleTargets are tracked in Targets through EntityBase visibility events, and the list is
 * emptied before a player load. After a load, or when re-enabled, it spawns UnitsOnStart cars at
 * random road points and starts a loop that adds a car every 20 to 50 seconds until the cap is
 * reached. A car that stops is despawned and the loop is restarted.
 */
using System;
using Mimenia.SDK;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;

public class CarSpawner : MonoBehaviour
{
	[Serializable]
	private class CarLevelSettings
	{
		public int Level;
		public int MaxUnits;

		public CarLevelSettings(int _level,
			int _maxUnits)
		{
			Level = _level;
			MaxUnits = _maxUnits;
		}
	}

	[SerializeField]
	private CarLevelSettings[] Settings;
	
	public int UnitsOnStart = 2;
	
	public TownUnit[] Cars = new TownUnit[0];

	public EntityCategory[] PossibleTargets = new EntityCategory[0];

	[NonSerialized]
	public List<EntityView> Targets = new List<EntityView>();
	
	[NonSerialized]
	public List<Unit> Existing;
	
	[VectorPositioner]
	public Vector3 InPoint, OutPoint;

	public int CommonCount
	{
		get
		{
			return Existing.Count;
		}
	}

	/// <summary>
	/// Scans Settings from last to first and returns the MaxUnits of the first entry whose Level is
	/// at most the player's level, so Settings must be ordered by ascending Level. For example,
	/// {1:2, 5:4, 10:6} at level 7 gives 4. No match or empty Settings gives 1.
	/// </summary>
	public int CurrentCount
	{
		get
		{
			for (int i = Settings.Length - 1; i >= 0; i--)
			{
				if (Player.Current.level >= Settings[i].Level)
				{
					return Settings[i].MaxUnits;
				}
			}

			return 1;
		}
	}

	private Coroutine routine;
	
	public static CarSpawner Instance;
	
	private void Awake()
	{
		Instance = this;
		Existing = new List<Unit>(CurrentCount);
		EntityBase.OnEntityVisibility += OnVisible;
	    
	    Player.OnBeforeLoad += delegate
	    {
	        Targets.Clear();
	    };

		Player.OnAfterLoaded += (OnLoad);
	}

	/// <summary>
	/// Entities of other categories are ignored. Becoming visible adds the view and hiding removes
	/// it.
	/// </summary>
	private void OnVisible(EntityView _entityView, bool _b)
	{
		if (PossibleTargets.IndexOf(_entityView.Entity.EntityData.Category) < 0)
			return;
		
		if(_b)
			Targets.Add(_entityView);
		else
			Targets.Remove(_entityView);
	}

	private bool isEnabled = true;
	/// <summary>
	/// Setting the same value does nothing. Disabling despawns every car and stops the coroutines,
	/// and enabling repeats the after-load start-up.
	/// </summary>
	public bool IsEnabled
	{
		get { return isEnabled; }
		set
		{
			if (isEnabled == value)
				return;

			isEnabled = value;
			if (!isEnabled)
			{
				Clear();
			}
			else
			{
				StartCoroutine(InitCarSpawn());
				Respawn();
			}
		}
	}

	private void Clear()
	{
		StopAllCoroutines();
		// routine is nulled so that Respawn can start the loop again after StopAllCoroutines.
		routine = null;
		for (int i = Existing.Count - 1; i >= 0; i--)
		{
			Despawn(Existing[i]);
		}
		Existing.Clear();
	}
	
	private void OnLoad(Player _player, bool _b)
	{
		Clear();
		
		Existing = new List<Unit>(CurrentCount + 5);
		StartCoroutine(InitCarSpawn());
		Respawn();
	}

	private IEnumerator InitCarSpawn()
	{
		var points = TheRoad.Instance.Points.Values.ToArray();

		yield return new WaitForSeconds(1);
		
		// After 1 s, tries UnitsOnStart spawns 2 s apart. Each one is still subject to the cap and
		// needs a target.
		for (int j = UnitsOnStart - 1; j >= 0; j--)
		{
			SpawnUnit(points.GetRandom().PointToWorld3D);
			yield return new WaitForSeconds(2);
		}
	}

	private TownUnit GetRandomPrefab()
	{
		return Cars.GetRandom();
	}

	/// <summary>
	/// Starts the loop only if it is not already running and the object is active in the hierarchy,
	/// since Unity cannot start a coroutine on an inactive object.
	/// </summary>
	private void Respawn()
	{
		if (routine == null 
			&& gameObject != null 
			&& gameObject.activeInHierarchy)
			routine = StartCoroutine(Respanwer());
	}

	/// <summary>
	/// Nothing spawns at the cap or when Targets yields no target. The car starts at the given
	/// position, or at InPoint, and is routed to the road point nearest the target's grid node,
	/// then to OutPoint.
	/// </summary>
	private void SpawnUnit(Vector3? _position = null)
	{
		if (CommonCount >= CurrentCount)
			return;

		var target = Targets.GetRandom();
		if(target == null)
		{
			return;
		}

		var prefab = GetRandomPrefab();
		if (prefab != null)
		{
			var singleCar = Spawn(prefab);
			Existing.Add(singleCar);
			singleCar.OnStop += OnStop;
			singleCar.transform.position = _position.HasValue ? _position.Value : InPoint;
			var gridGraph = AstarPath.active.astarData.gridGraph;

			var from = TheRoad.GetNearestRoadPoint(gridGraph.GetNearest(target.Transform.position).node);

			singleCar.Move(new [] {from, OutPoint});
		}
	}

	private IEnumerator Respanwer()
	{
		yield return new WaitForSeconds(1);
		while (true)
		{
			// Once the cap is reached the loop exits and clears routine, so OnStop's Respawn can
			// start it again later.
			if(CommonCount >= CurrentCount)
			{
				routine = null;
				yield break;
			}

			SpawnUnit();
			yield return new WaitForSeconds(UnityEngine.Random.Range(20f, 50f));
		}
	}

	private void OnStop(Unit _townUnit)
	{
		// Unity's overloaded comparison is true once this spawner has been destroyed, so stops
		// arriving after that are ignored.
		if (this == null)
			return;

		Despawn(_townUnit);
		Existing.Remove(_townUnit);
		if (_townUnit != null)
			Respawn();
	}

	//=================================================== SPAWN POOLS

	private TownUnit Spawn(TownUnit _prefab)
	{
		SpawnPool mobs;
		if(!PoolManager.Pools.TryGetValue("Mobs", out mobs))
		{
			mobs = PoolManager.Pools.Create("Mobs");
		}

		PrefabPool owner;
		if(!mobs.prefabPools.TryGetValue(_prefab.name, out owner))
		{
			owner = new PrefabPool(_prefab.transform){preloadAmount = 1};
			mobs.CreatePrefabPool(owner);
		}

		Transform trans = owner.SpawnInstance(Vector3.zero, Quaternion.identity);
		var unit = trans.GetComponent<TownUnit>();
		unit.InitManual(); // It's very nessesary !
		return unit;
	}

	/// <summary>
	/// The OnStop handler is removed first, so an instance reused from the pool is not subscribed
	/// twice. Without a "Mobs" pool the object is destroyed instead.
	/// </summary>
	private void Despawn(Unit _instance)
	{
		_instance.OnStop -= OnStop;
		if (PoolManager.Pools.ContainsKey("Mobs"))
		{
			PoolManager.Pools["Mobs"].Despawn(_instance.transform);
		}
		else
		{
			Destroy(_instance.gameObject);
		}
	}
}
