/*
 * Runs a port whose airplane alternates between a docked phase, when tourists complete quests, and
 * a flight phase with a fixed return time. Both phases are tracked as absolute timestamps
 * (ArriveTime, DepartureTime) compared with Clocks.time, where zero means unset. A single
 * coroutine on the view object waits for the next deadline. When TouristSpawner raises
 * AllOnTheBoat, Send launches the plane and schedules its summon. OnReturn resets the quest
 * counter, recomputes the quota and restarts the dock timer. Times, quest counts and flags are
 * saved, and OnViewEnable resumes whichever phase the saved times imply.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(ComponentMapObject))]
public class EntityPortPlane : EntityBase, ISender {
	[Tooltip("Тип награды")]
	[Id(typeof(ItemDatabase))]
	[SerializeField]
	private int rewardType;

	/// <summary>
	/// Seconds the plane stays docked after returning; OnReturn adds it to Clocks.time. Values
	/// saved under the field name cooldown still load into it.
	/// </summary>
	[Tooltip("Время стоянки в секундах")]
	[SerializeField]
	[FormerlySerializedAs("cooldown")]
	private int departCooldown;

	/// <summary>
	/// Flight time in seconds, added to Clocks.time when the plane is sent and used by PushMessage
	/// to predict the arrival.
	/// </summary>
	[Tooltip("Время до возвращения в секундах")]
	[SerializeField]
	private int arrivalCooldown;

	/// <summary>
	/// Evaluated with L set to the player level when the reward is collected; with the default,
	/// level 4 gives 20 items.
	/// </summary>
	[ExpressionArgument("L", 0, "Уровень")]
	[SerializeField]
	private Expression rewardCount = new Expression("L*5");

	[Tooltip("Уровень доступа")]
	public int Level = 1;

	/// <summary>
	/// Evaluated with L set to the player level; with the default, level 10 gives max(3, 1) = 3 and
	/// level 20 gives max(3, 6) = 6.
	/// </summary>
	[ExpressionArgument("L", 1, "Уровень игрока")]
	[SerializeField]
	private Expression maxQuests = new Expression("max(3, (L - 8) * 0.5)");

	/// <summary>
	/// Set on departure when the quota was met and cleared on collection; it is saved so the reward
	/// respawns when the view is enabled again.
	/// </summary>
	private bool rewardReady;

	/// <summary>
	/// The one running timer; StartWaitTimer stops it before starting another.
	/// </summary>
	private Coroutine waitRoutine;

	public bool Unlocked { get; set; }
	public Airplane Airplane { get; set; }

	public long ArriveTime { get; set; }
	public long DepartureTime { get; set; }

	public int MaxQuests { get; private set; }
	public int QuestsCompleted { get; private set; }

	/// <summary>
	/// Remaining seconds clamped at zero, e.g. ArriveTime 1000 at time 940 gives 60; an unset
	/// ArriveTime gives 0.
	/// </summary>
	public int SecondsTillArrival {
		get { return ArriveTime > 0 ? Mathf.Max(0, (int)(ArriveTime - Clocks.time)) : 0; }
	}

	public int SecondsTillDeparture {
		get { return DepartureTime > 0 ? Mathf.Max(0, (int)(DepartureTime - Clocks.time)) : 0; }
	}

	protected override void Init() {
		base.Init();

		Player.OnAfterLoaded += Player_OnAfterLoaded;
		EntityCitizen.OnGlobalSold += QuestComplete;
	}

	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true) {
		base.Destroy(_isClearing, _removeViewObject);

		Player.OnAfterLoaded -= Player_OnAfterLoaded;
		EntityCitizen.OnGlobalSold -= QuestComplete;
	}

	/// <summary>
	/// Only tourist sales count; the increment comes before the comparison, so with MaxQuests 3 the
	/// third tourist moves departure to five seconds from now.
	/// </summary>
	private void QuestComplete(EntityCitizen _entityCitizen, QuestInfo _questInfo) {
		if (_entityCitizen is EntityTourist) {
			if (++QuestsCompleted >= MaxQuests) {
				DepartureTime = Clocks.time + 5;
				StartWaitTimer(DepartureTime, TouristSpawner.Instance.SendAllToShip);
			}
		}
	}

	/// <summary>
	/// Unsubscribes first so the selection handler is attached only once.
	/// </summary>
	private void Player_OnAfterLoaded(Player player, bool isFirst) {
		Player.OnAfterLoaded -= Player_OnAfterLoaded;

		ComponentMapObjectData data = GetData<ComponentMapObjectData>();
		data.OnSelectFirst += OnSelect;
	}

	/// <summary>
	/// A non-current selection returns true. Returns true when the port level is above the player
	/// level (showing the level), when the set departure time has passed, or when arrival is
	/// overdue and the airplane is not available (showing a message). Returns false otherwise.
	/// </summary>
	public bool OnSelect(bool isCurrent) {
		if (!isCurrent) {return true;}

		if (Level > Player.level) {
			SoaringText.instance.Init(Level, 1);
			return true;
		}

		if (DepartureTime < Clocks.time && DepartureTime != 0) {
			return true;
		}

		if (ArriveTime < Clocks.time && !Airplane.available) {
			SoaringText.instance.Init("hydroplane_coming_back".Localize());
			return true;
		}

		return false;
	}

	/// <summary>
	/// A set ArriveTime means the plane is already in flight, so repeated AllOnTheBoat events are
	/// ignored until it returns.
	/// </summary>
	private void Send() {
		if (ArriveTime > 0) {
			return;
		}

		rewardReady = QuestsCompleted >= MaxQuests;
		SpawnReward();

		DepartureTime = 0;
		RefreshArriveTime();

		Airplane.Send();
		StartWaitTimer(ArriveTime, () => Airplane.Summon(OnReturn));
	}

	public static event Action<EntityPortPlane> OnRewardTaken;
	/// <summary>
	/// The reward is a clicker placed at the view position; collecting it grants rewardType items,
	/// clears the flag and raises OnRewardTaken.
	/// </summary>
	private void SpawnReward() {
		if (!rewardReady) {return;}
		ClickerObject clicker = Instantiate(Airplane.RewardPrefab.gameObject).GetComponent<ClickerObject>();
		clicker.transform.position = ViewObjectPosition;
		clicker.OnCollectThis += () => {
			Player.Items.AddItem(
				new Item(ItemDatabase.instance[rewardType], rewardCount.EvaluateToInt(new Expression.Arg("L", Player.level))),
				ViewGameObject,
				StatisticTag.EXPEDITIONS,
				ProcessMethod.SERVER);
			rewardReady = false;
			OnRewardTaken.Execute(this);
		};
	}

	private void RefreshArriveTime() {
		ArriveTime = Clocks.time + arrivalCooldown;
	}

	/// <summary>
	/// Works only during flight: clears the arrival time, summons the plane at once and stops the
	/// timer so it will not summon a second time.
	/// </summary>
	public void SpeedUp() {
		if (SecondsTillArrival <= 0) { return; }

		ArriveTime = 0;
		if (Airplane != null) { Airplane.Summon(OnReturn, int.MaxValue); }
		StopWaitTimer();
	}

	/// <summary>
	/// Starts the docked phase: the new quota comes from the current level, and when the dock timer
	/// ends the tourists are sent to the ship.
	/// </summary>
	public void OnReturn() {
		ArriveTime = 0;
		DepartureTime = Clocks.time + departCooldown;
		QuestsCompleted = 0;
		MaxQuests = maxQuests.EvaluateToInt(new Expression.Arg("L", Player.level));
		StartWaitTimer(DepartureTime, TouristSpawner.Instance.SendAllToShip);
		TouristSpawner.Instance.SpawnTourists();
	}

	/// <summary>
	/// The handle is cleared even when the view is already gone.
	/// </summary>
	private void StopWaitTimer() {
		if (waitRoutine != null && ViewObject != null) {
			ViewObject.StopCoroutine(waitRoutine);
		}

		waitRoutine = null;
	}

	/// <summary>
	/// Coroutines run on the view object, so without a view no timer starts; OnViewEnable restarts
	/// it from the saved times.
	/// </summary>
	private void StartWaitTimer(long nextTime, Action onTimerEnd) {
		if (ViewObject == null) {return;}
		if (waitRoutine != null) {
			ViewObject.StopCoroutine(waitRoutine);
		}

		waitRoutine = ViewObject.StartCoroutine(RWaitForTime(nextTime, onTimerEnd));
	}

	/// <summary>
	/// Skips one frame, then checks once per second, so the callback can fire up to about a second
	/// after the deadline.
	/// </summary>
	private IEnumerator RWaitForTime(long nextTime, Action onTimerEnd) {
		yield return null;
		WaitForSeconds waiter = new WaitForSeconds(1f);
		while (Clocks.time < nextTime) {
			yield return waiter;
		}

		// Cleared before the callback runs so a callback that starts a new timer does not stop
		// this finished routine.
		waitRoutine = null;
		onTimerEnd.Execute();
	}

	/// <summary>
	/// Send is subscribed even for locked ports. Unlocked ports then resume the docked, overdue or
	/// in-flight phase.
	/// </summary>
	protected override void OnViewEnable() {
		base.OnViewEnable();

		Airplane = ViewObject.GetComponentInChildren<Airplane>();
		Airplane.MoveToStartPosition();
		TouristSpawner.Instance.AllOnTheBoat += Send;

		if (!Unlocked) {return;}

		if (rewardReady) {
			SpawnReward();
		}

		// Docked: the plane is shown at its end position, and when the timer ends it clears
		// DepartureTime before sending tourists. Tourists spawn now or once the player has loaded.
		if (DepartureTime > 0 && DepartureTime > Clocks.time) {
			Airplane.MoveToEndPosition();

			StartWaitTimer(DepartureTime, () => {
				DepartureTime = 0;
				TouristSpawner.Instance.SendAllToShip();
			});

			if (Player.Loaded) {TouristSpawner.Instance.SpawnTourists();} else {
				Player.OnAfterLoaded += SpawnTourists;
			}
		} else if (ArriveTime < Clocks.time) {
			DepartureTime = 0;
			Airplane.Summon(OnReturn);
		} else {
			StartWaitTimer(ArriveTime, () => {
				Airplane.Summon(OnReturn);
			});
		}
	}

	/// <summary>
	/// Drops the airplane reference and every subscription made in OnViewEnable.
	/// </summary>
	protected override void OnViewDisable() {
		Airplane = null;
		StopWaitTimer();
		TouristSpawner.Instance.AllOnTheBoat -= Send;
		Player.OnAfterLoaded -= SpawnTourists;
	}

	private void SpawnTourists(Player player, bool isFirst) {
		Player.OnAfterLoaded -= SpawnTourists;
		TouristSpawner.Instance.SpawnTourists();
	}

	public override JsonObject Serialize() {
		JsonObject json = base.Serialize();
		json["a"] = ArriveTime;
		json["d"] = DepartureTime;
		json["l"] = Unlocked;
		json["r"] = rewardReady;
		json["m"] = MaxQuests;
		json["c"] = QuestsCompleted;

		return json;
	}

	public override void Deserialize(JsonObject _data) {
		base.Deserialize(_data);

		Unlocked = JSONHelper.Get(_data, "l", false);
		rewardReady = JSONHelper.Get(_data, "r", false);
		// A missing arrival defaults to now for unlocked ports, which OnViewEnable treats as
		// overdue, and to zero for locked ones.
		ArriveTime = JSONHelper.Get(_data, "a", Unlocked ? Clocks.time : 0);
		DepartureTime = JSONHelper.Get(_data, "d", 0L);
		// Without a saved quota, it is computed from the current player level.
		if (_data.ContainsKey("m")) {
			MaxQuests = JSONHelper.Get(_data, "m", 0);
		} else {
			MaxQuests = maxQuests.EvaluateToInt(new Expression.Arg("L", Player.level));
		}
		QuestsCompleted = JSONHelper.Get(_data, "c", 0);
	}

	/// <summary>
	/// Locked ports return null. While docked, two notifications are built: departure, and arrival
	/// one flight time later. Otherwise only the arrival is built.
	/// </summary>
	public Message[] PushMessage() {
		if (!Unlocked) {return null;}
		if (DepartureTime > 0) {
			return new[] {
				new Message( "hydroplane_1", DepartureTime, "NOTIF_HYDROPLANE_DEPART"),
				new Message("hydroplane_0", DepartureTime + arrivalCooldown, "NOTIF_HYDROPLANE_ARRIVE")
			};
		}
		return new[] {new Message("hydroplane_0", ArriveTime, "NOTIF_HYDROPLANE_ARRIVE")};
	}
}
