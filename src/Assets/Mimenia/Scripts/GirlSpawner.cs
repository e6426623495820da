/*
 * After the current player loads, waits a second and, unless a girl entity already exists, creates
 * one at a chosen point and decides whether a cat appears beside her. The cat's running state
 * comes from catRunAway and timeToRun. Deserialize fills these from the "catrun" and "runtime"
 * values that Serialize writes.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Road;
using JetBrains.Annotations;
using Pathfinding;
using Path = Mimenia.SDK.Road.Path;
using UnityEngine;
using System.Collections;
using System.Linq;
using Mimenia.SDK.Tools;

public class GirlSpawner : MonoBehaviour {
	[DatabaseEntryFilter("Customer")] public EntityData EntityGirl;
	[DatabaseEntryFilter("Customer")] public EntityData EntityCat;

	public static GirlSpawner Instance;

	private bool catRunAway;
	private Coroutine loading;
	private long timeToRun;

	protected void Awake() {
		Instance           =  this;
		Player.OnAfterLoaded += delegate(Player _player, bool _b) {
			if(Player.Active.IsCurrent()) {
				DoSpawn();
			}
		};
	}

	private void DoSpawn() {
		if(loading != null) {
			StopCoroutine(loading);
		}
		loading = StartCoroutine(Spawn());
	}

	private IEnumerator Spawn() {
		yield return new WaitForSeconds(1f);
		if (Player.Current.Entities.GetEntity<EntityGirl>() != null) {
			yield break;
		}

		int pointsTotal = Path.Instance.Points.Count + TheRoad.Instance.Points.Count;
		Vector3 point;
		if (pointsTotal > 0) {
			// The chance of taking a path point is P / (P + 0.5·R), so road points weigh half: 10
			// path and 20 road points give 10 / 20 = 0.5. With no path points it is 0.
			float rndr = Path.Instance.Points.Count / (1f * Path.Instance.Points.Count + 0.5f * TheRoad.Instance.Points.Count);
			if (Random.value < rndr) {
				RoadPoint[] points = Path.Instance.Points.Values.ToArray();
				RoadPoint rp = points.GetRandom();
				point = rp.PointToWorld3D;
			} else {
				point = AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder.GetRandomPoint();
				RoadPoint road = TheRoad.GetNearestRoad(point);
				if (road != null) {
					var roadNode = road.GetPointNodes().FindAll(t => t.Tag == 2u).GetRandom();
					point = roadNode != null ? (Vector3) roadNode.position : point;
				}
			}
		} else {
			point = AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder.GetRandomPoint();
		}

		EntityBase mobGirl = EntityBase.Create(EntityGirl, point);
		mobGirl.ViewObjectCreate();

		// A saved run time still in the future, with catrun unset, restores the chase: the cat
		// gets its timer back and turns BROKEN, and the girl turns RUN.
		if (!catRunAway && timeToRun > Clocks.time) {
			var cat = SpawnCat();
			cat.StartRunTimer();
			cat.TimeToRun = timeToRun;
			cat.StateChange(EntityState.BROKEN);

			mobGirl.StateChange(EntityState.RUN);
		} else {
			// Otherwise a cat still appears, ACTIVE, when the player's "cat" item cannot be
			// removed.
			if (!Player.Current.Items.CanRemoveItem(Player.Current.Items.GetItem("cat"))) {
				var cat = SpawnCat();
				cat.StateChange(EntityState.ACTIVE);
			}
			mobGirl.StateChange(EntityState.ACTIVE);
		}
	}

	/// <summary>
	/// The cat is placed at an offset of (0.5, 0, -0.5) from the girl, so a girl entity must
	/// already exist.
	/// </summary>
	public EntityCat SpawnCat() {
		EntityGirl girl = Player.Current.Entities.GetEntity<EntityGirl>();
		EntityBase cat = EntityBase.Create(EntityCat, girl.ViewObjectPosition + new Vector3(0.5f, 0, -0.5f));
		cat.ViewObjectCreate();
		return (EntityCat)cat;
	}

	public void Serialize(ref JsonObject jsonObject) {
		EntityGirl girl = Player.Current.Entities.GetEntity<EntityGirl>();
		EntityCat cat   = Player.Current.Entities.GetEntity<EntityCat>();
		if (girl != null) {
			jsonObject.Add("catrun", girl.CurrentEntityState == EntityState.BROKEN);
			if (cat != null) {
				jsonObject.Add("runtime", cat.TimeToRun);
			}
		}
	}

	public void Deserialize(JsonObject _data) {
		catRunAway = JSONHelper.Get(_data, "catrun", false);
		timeToRun  = JSONHelper.Get(_data, "runtime", 0L);
	}
}
