/*
 * Runs a repairable harbour object that sets its delivery requests from a task generator, sends
 * its ship once every request is complete, waits out a cooldown and pays the rewards when the
 * player next selects it. Requests come from Deserialize or Generate. Selection goes through
 * OnSelect, which leads to TakeRewards, the speed-up window or a hint. SendShip sets
 * NextArriveTime from Cooldown and starts RWaitForTime on the view object, which summons the ship
 * with ShipReturn as its callback. ShipReturn clears IsCollected and may spawn the captain mob,
 * whose reference is tracked through global entity create and destroy events that Init subscribes
 * and Destroy removes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using static Mimenia.SDK.Entities.ComponentJobQueue;

[RequireComponent(typeof(ComponentMapObject))]
[EntityFriendKeepBehaviour]
public class EntityPort : EntityRepairable, ISender
{
	/// <summary>
	/// Entity data found under the "mob" filter key; when set, ShipReturn uses it to recreate the
	/// captain and SaveMob uses it to recognise a created captain.
	/// </summary>
	private EntityData mobData;
	private ComponentAnimatorData animator;
	private Item[] price;
	[HeaderAttribute("Tasks")]
	[SerializeField]
	[IdAttribute(typeof(TaskDatabase))]
	private int requestGenerator;
	/// <summary>
	/// Feeds the "c" argument of cooldown; Serialize does not write it, unlike SendCount.
	/// </summary>
	[NonSerialized]
	public int SendCountToday;
	[NonSerialized]
	public int SendCount;
	/// <summary>
	/// Clocks.time at which the ship returns; 0 means no voyage pending, and SpeedUp sets it to the
	/// current time.
	/// </summary>
	[NonSerialized]
	public long NextArriveTime;
	/// <summary>
	/// Set by a successful repair; the next payout then gives DeskShipController.FirstReward
	/// instead of the request rewards.
	/// </summary>
	private bool _isFirst;
	private const int startAreaIndex = 14;
	private Coroutine waitRoutine;
	public Action OnShipReturn;
	[SerializeField]
	private QuestData requiredQuest;
	public EntityCaptain Mob { get; private set; }

	public Item[] Price
	{
		get
		{
			// Built once from _price on first read, so later edits to _price are not picked up.
			if (price == null)
			{
				price = new Item[_price.Length];
				for (int i = _price.Length - 1; i >= 0; i--)
				{
					price[i] = _price[i].AsItem;
				}
			}
			return price;
		}
	}

	public TaskData RequestGenerator
	{
		get
		{
			return TaskDatabase.instance[requestGenerator];
		}
	}

	public int Cooldown
	{
		get
		{
			// With the default expression and SendCount 2, min(60 + 2 * 60, 18000) = 180 seconds;
			// an upgrade factor of 0.5 gives 90 after rounding.
			float num = (float)cooldown.Evaluate(new Expression.Arg("C", SendCount), new Expression.Arg("c", SendCountToday));
			float upgradeKoef = Job.Settings.GetUpgradeKoef(UpgradeType.Time);
			return Mathf.RoundToInt(num * upgradeKoef);
		}
	}

	public int SecondsTillArrival
	{
		get
		{
			// Yields 0 when no voyage is pending and clamps to 0 once the return time has passed.
			return (NextArriveTime > 0L) ? Mathf.Max(0, (int)(NextArriveTime - Clocks.time)) : 0;
		}
	}

	public int Level = 1;

	[SerializeField]
	private ItemLight[] _price = new ItemLight[0];

	public int BoxCount = 3;

	public EntityRailway.Request[] Requests = new EntityRailway.Request[0];

	[ExpressionArgumentAttribute("C", 0.0, "Суммарное количество отправленных кораблей")]
	[ExpressionArgumentAttribute("c", 0.0, "Количество кораблей, отплавленных за сегодня")]
	[SerializeField]
	private Expression cooldown = new Expression("min( 60 + C * 60, 18000)");

    public Steamship Ship
	{
		get;
		private set;
	}
	public bool IsAvailible
	{
		get
		{
			return Level <= Player.level && IsRepaired;
		}
	}
	public bool IsCollected { get; set; }

	public event Action OnGenerate;

	public event Action OnShipSend;

	public event Action OnGotReward;

	public List<Area> AreasGroup
	{
		get
		{
			// Area indices 12 to 35 inclusive.
			return AreaManager.instance.Areas.FindAll((Area x) => x.Index >= 12 && x.Index <= 35);
		}
	}

	public Area GetClosestArea(List<Area> _group, bool _unlocked)
	{
		// Starts from area 14, or from the group's first area if 14 is missing; the start area's
		// unlock state is never checked. The loop keeps any area with the requested unlock state
		// that is strictly closer to the port.
		Area area = AreaManager.instance.Areas.Find((Area x) => x.Index == startAreaIndex) ?? _group[0];
		foreach (Area i in _group)
		{
			if (i.Unlocked == _unlocked && Vector3.Distance(i.Transform.position, ViewObjectTransform.position) < Vector3.Distance(area.Transform.position, ViewObjectTransform.position))
			{
				area = i;
			}
		}
		return area;
	}

	protected override void Init()
	{
		base.Init();
		animator = GetData<ComponentAnimatorData>();
		// Deferred until the player is loaded, because Player_OnAfterLoaded reads Player.Entities.
		Player.OnAfterLoaded += this.Player_OnAfterLoaded;
		mobData = FilterValues.GetValue<EntityData>(EntityData, "mob", null);
		if ((bool)mobData)
		{
            // Removing before adding keeps a repeated Init from subscribing twice.
            EntityBase.OnEntityCreate -= this.SaveMob;
            EntityBase.OnEntityDestroy -= this.RemoveMob;
            EntityBase.OnEntityCreate += this.SaveMob;
            EntityBase.OnEntityDestroy += this.RemoveMob;
        }
	}

	private void Player_OnAfterLoaded(Player arg1, bool arg2)
	{
		Player.OnAfterLoaded -= this.Player_OnAfterLoaded;
		ComponentMapObjectData data = GetData<ComponentMapObjectData>();
		// Appends OnSelect to the first-select delegate chain of the map object.
		data.OnSelectFirst = (Func<bool, bool>)Delegate.Combine(data.OnSelectFirst, new Func<bool, bool>(OnSelect));
        Mob = (EntityCaptain)Player.Entities.GetEntity<EntityCaptain>();
        Area.OnGlobalUnlocked += this.area_OnUnlocked;
	}

	private void area_OnUnlocked(Area _area, bool _unlocked)
	{
		// Only the unlock of the port's own area stops the listener and focuses the camera on the
		// port.
		Area area = AreaManager.FindArea(ViewObjectPosition);
		if (area.Index == _area.Index && _unlocked)
		{
			Area.OnGlobalUnlocked -= this.area_OnUnlocked;
			GameCamera.instance.ShowObject(ViewObjectTransform, this, false, default(Vector3), true);
		}
	}

	public override bool TryRepair(bool _forced = false)
	{
		if (base.TryRepair(_forced))
		{
			// After repair the ship is brought back at once, and _isFirst makes the next selection
			// pay the first reward.
			Ship.SpeedUp(ShipReturn);
			_isFirst = true;
			SoaringText.instance.Init("ship_back".Localize());
            if ((UnityEngine.Object)this.Mob != (UnityEngine.Object)null)
            {
                this.Mob.SetTemporary(true);
            }
            return true;
        }
        return false;
	}

	public bool OnSelect(bool isCurrent)
	{
		if (!isCurrent)
		{
			return false;
		}
		if (!IsRepaired)
		{
			if (Level > Player.level)
			{
				SoaringText.instance.Init(Level);
				return false;
			}
			EntityCaptain entity = Player.Entities.GetEntity<EntityCaptain>();
			if ((UnityEngine.Object)entity != (UnityEngine.Object)null)
			{
				GameCamera.instance.Show(entity.ViewObjectPosition);
			}
			else
			{
				SoaringText.instance.Init("quest_disabled".Localize());
			}
			return false;
		}
		// A docked ship pays out only for the first reward or when every request is complete.
		if (Ship.available)
		{
			if (_isFirst || IsAllCompleted())
			{
				return TakeRewards();
			}
			return false;
		}
		// An away ship that is past due, or has a negative time, only shows a hint; otherwise the
		// speed-up window opens.
		if (NextArriveTime < 0L || NextArriveTime < Clocks.time)
		{
            SoaringText.instance.Init(Language.Get("ship_back"));
		}
		else
		{
			GUIManager.Instance.OpenWindow<UISpeedUpPort>(this);
			return true;
		}
		return false;
	}

	public bool HaveCompleteQuests()
	{
		EntityRailway.Request[] requests = Requests;
		// True as soon as any single request is complete; a null element would throw here.
		foreach (EntityRailway.Request request in requests)
		{
			if (request.IsComplete)
			{
				return true;
			}
		}
		return false;
	}

	public event Action OnRewardTaken;

	public bool TakeRewards()
	{
		// Blocks a second payout until ShipReturn clears the flag.
		if (IsCollected)
		{
			return false;
		}
		List<Item> list = new List<Item>();
		// Experience is summed separately and scaled afterwards. For example, rewards of 10 and 15
		// experience give 25, and a GREEDINESS factor of 1.2 turns that into 30.
		Item item = new Item(Player.Items.Experience.id, 0);
		if (_isFirst)
		{
			list.AddRange(DeskShipController.Instance.FirstReward);
			_isFirst = false;
		}
		else
		{
			EntityRailway.Request[] requests = Requests;
			foreach (EntityRailway.Request request in requests)
			{
				Item[] rewards = request.Rewards;
				foreach (Item item2 in rewards)
				{
					if (item2.id == item.id)
					{
						item += item2;
					}
					else
					{
						PlayerItems.AddItemsToListWithoutDuplicates(item2, list);
					}
				}
			}
		}
		// Only the non-experience items are checked for space; on failure nothing is granted and
		// IsCollected stays false, so selecting again retries.
		if (!Player.Items.CanAddItems(list))
		{
			UIExtendStorageInterface.Show();
			return false;
		}
		Player.Items.AddItems(list, Ship.RewardBox.gameObject, StatisticTag.RECIPE, ProcessMethod.NoCheck, DisplayType.Drop);
		item.Count = Mathf.RoundToInt((int)item.Count * Job.Settings.GetUpgradeKoef(UpgradeType.GREEDINESS));
		Player.Items.AddItem(item, Ship.RewardBox.gameObject, StatisticTag.REWARD_FROM);
		IsCollected = true;
		Extensions.Execute(OnRewardTaken);
		// Runs on the DeskShipController; after 2 seconds it sets fresh requests and then raises
		// OnGotReward.
		DeskShipController.Instance.StartCoroutine(WaitAndGenerate());
		return true;
	}

	private IEnumerator WaitAndGenerate()
	{
		yield return new WaitForSeconds(2f);
		Generate();
		Extensions.Execute(OnGotReward);
	}

	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
	{
		base.Destroy(_isClearing, _removeViewObject);
		StopWaitTimer();
		// Clears the mob reference and drops the static subscriptions, so global events no longer
		// reach this port.
		RemoveMob(Mob, true);
        EntityBase.OnEntityCreate -= this.SaveMob;
        EntityBase.OnEntityDestroy -= this.RemoveMob;
        Area.OnGlobalUnlocked -= this.area_OnUnlocked;
	}

	public bool IsAllCompleted()
	{
		EntityRailway.Request[] requests = Requests;
		foreach (EntityRailway.Request request in requests)
		{
			// Null requests are skipped, and an empty array counts as all complete.
			if (request != null && !request.IsComplete)
			{
				return false;
			}
		}
		return true;
	}

	public void Generate()
	{
		// Leaves Requests untouched while the level or repair condition fails; the generator must
		// return at least BoxCount quests, or indexing list throws.
		if (IsAvailible)
		{
			NextArriveTime = 0L;
			Requests = new EntityRailway.Request[BoxCount];
			List<QuestInfo> list = Player.ShipQuests.GenerateQuestMulti(TaskDatabase.instance[requestGenerator], BoxCount);
			for (int i = 0; i < Requests.Length; i++)
			{
				Requests[i] = new EntityRailway.Request(list[i]);
			}
			Extensions.Execute(OnGenerate);
		}
	}

	public bool TrySendShip()
	{
		EntityRailway.Request[] requests = Requests;
		foreach (EntityRailway.Request request in requests)
		{
			// Unlike IsAllCompleted, this loop does not skip null requests.
			if (!request.IsComplete)
			{
				return false;
			}
		}
		return SendShip();
	}

	private bool SendShip()
	{
		// Keeps the ship from being sent again while it is still away.
		if (NextArriveTime > 0L)
		{
			return false;
		}
		SendCount++;
		SendCountToday++;
		// Cooldown is evaluated after the counters rise, so the first send uses C = 1: 60 + 60 =
		// 120 seconds before the upgrade factor.
		NextArriveTime = Clocks.time + Cooldown;
		Ship.ReturnTime = NextArriveTime;
		Ship.Send();
		OnShipSend();
		StartWaitTimer();
		animator.SwitchToState("off");
		// The mob's view is removed only when it is available; the Mob reference itself is kept.
		if (Mob != null && IsMobAvailiable())
		{
			ClickerObjectBase.PlayPuff(Mob.ViewObjectWorldPosition, "Puff");
			Mob.ViewObjectDestroy();
		}
		return true;
	}

	public bool SpeedUp()
	{
        if (this.SecondsTillArrival <= 0)
        {
            return false;
        }
        // Setting the arrival time to now makes SecondsTillArrival 0, so the ship is brought back
        // directly and the polling timer is stopped.
        this.NextArriveTime = Clocks.time;
        if (this.Ship != null)
        {
            this.Ship.SpeedUp(this.ShipReturn);
        }
        this.StopWaitTimer();
        return true;
	}

	private void StopWaitTimer()
	{
		// The view object may already be gone; the field is cleared in either case.
		if (waitRoutine != null && (bool)ViewObject)
		{
			ViewObject.StopCoroutine(waitRoutine);
		}
		waitRoutine = null;
	}

	private void StartWaitTimer()
	{
		if (!ViewObject)
		{
			return;
		}
		if (waitRoutine != null)
		{
			ViewObject.StopCoroutine(waitRoutine);
		}
		waitRoutine = ViewObject.StartCoroutine(RWaitForTime());
	}

	private IEnumerator RWaitForTime()
	{
		// Waits one frame, then checks the clock once per second until the return time.
		yield return null;
		WaitForSeconds waiter = new WaitForSeconds(1f);
		while (Clocks.time < NextArriveTime)
		{
			yield return waiter;
		}
		waitRoutine = null;
		Ship.Summon(ShipReturn, 0);
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		// Ship exists only while the view is enabled; OnViewDisable sets it to null.
		Ship = ViewObject.GetComponentInChildren<Steamship>();
		if (IsRepaired)
		{
			// If the return time passed while the view was off, the ship comes back now; otherwise
			// polling resumes.
			if (Clocks.time > NextArriveTime)
			{
				Ship.SpeedUp(ShipReturn);
			}
			else
			{
				StartWaitTimer();
			}
		}
		ComponentMapObjectData data = GetData<ComponentMapObjectData>();
		data.IsClickableSet(this, true, 5);
	}

	public void ShipReturn()
	{
		IsCollected = false;
		// The result is ignored.
		HaveCompleteQuests();
		if (OnShipReturn != null)
		{
            OnShipReturn();
		}
		AudioController.Play("ship", ViewObjectWorldPosition);
		animator.SwitchToState("on");
		// The camera focuses on the ship only for the first reward or for a completed first
		// voyage.
		if (_isFirst || (IsAllCompleted() && SendCount <= 1))
		{
			GUIManager.Instance.CallInQueue(delegate
			{
				if ((bool)Ship)
				{
					GameCamera.instance.ShowObject(Ship.transform, Ship.gameObject);
				}
			});
		}
		if (IsMobAvailiable())
		{
			if ((bool)mobData)
			{
				if (Mob != null)
				{
					Mob.Destroy(false, true);
				}
				// A fresh captain is created at the origin on each return when mobData is set,
				// replacing any existing one.
				Mob = (EntityCaptain)EntityBase.Create(mobData, Vector3.zero, null, Controller);
				Mob.StateChange(EntityState.READY);
			}
			if (Mob != null)
			{
				Mob.ViewObjectCreate();
				Mob.PlayHello("stay_hello");
				ClickerObjectBase.PlayPuff(Mob.ViewObjectWorldPosition, "Puff");
			}
		}
	}

	public void ShowActiveBox()
	{
		if (!IsAllCompleted() && SendCount == 0)
		{
			int i = 0;
			BoatBox selectedBox = null;
			// Stops at the first incomplete request that has a box.
			for (; i < Requests.Length && selectedBox == null; i++)
			{
				if (!Requests[i].IsComplete)
				{
					selectedBox = DeskShipController.Instance.GetBox(Requests[i]);
				}
			}
			GUIManager.Instance.CallInQueue(delegate
			{
				if ((bool)selectedBox)
				{
					GameCamera.instance.ShowObject(selectedBox.transform, selectedBox.gameObject, false, Vector3.up * 2f);
				}
			});
		}
	}

	private void RemoveMob(EntityBase _entityBase, bool _b)
	{
		// The reference is forgotten only when the destroyed entity is the tracked mob.
		if (!(Mob == null) && Mob == _entityBase && IsMobAvailiable())
		{
			Mob.OnThisVisibilityConfirm -= new Func<EntityBase, bool>(this.DisableMob);
			Mob = null;
		}
	}

	private void SaveMob(EntityBase _entityBase)
	{
		// Mob is assigned inside the condition, so it can be set even when IsMobAvailiable is
		// false, in which case no visibility hook is added.
		if (!(_entityBase.EntityData != mobData) && Mob == null && !((Mob = _entityBase as EntityCaptain) == null) && IsMobAvailiable())
		{
			Mob.OnThisVisibilityConfirm += new Func<EntityBase, bool>(this.DisableMob);
		}
	}

	private bool DisableMob(EntityBase _entityBase)
	{
		// Hides the mob while the port is repaired and its ship is away.
		if (IsRepaired && Ship != null && !Ship.available)
		{
			return false;
		}
		return true;
	}

	public bool IsMobAvailiable()
	{
		return Player.IsCurrent() && Player.Quests.IsComplete(requiredQuest);
	}

	protected override void OnViewDisable()
	{
		Ship = null;
		StopWaitTimer();
	}

	/// <summary>
	/// Writes requests under "t", SendCount under "s" and a pending arrival under "a".
	/// </summary>
	public override JsonObject Serialize()
	{
		JsonObject serialize = base.Serialize();
		if (Requests != null && Requests.Length > 0)
		{
			JsonArray jsonArray = new JsonArray(Requests.Length);
			EntityRailway.Request[] requests = Requests;
			foreach (EntityRailway.Request request in requests)
			{
				jsonArray.Add(request.Serialize());
			}
			serialize["t"] = jsonArray;
		}
		serialize["s"] = SendCount;
		if (NextArriveTime > 0)
		{
			serialize["a"] = NextArriveTime;
		}
		return serialize;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		// A missing "a" reads as 0, meaning no pending arrival; a missing "t" triggers a
		// regeneration below.
		NextArriveTime = JSONHelper.Get(_data, "a", 0L);
		SendCount = JSONHelper.Get(_data, "s", 0);
		JsonArray jsonArray = JSONHelper.Get<JsonArray>(_data, "t", null);
		if (jsonArray != null)
		{
			Requests = new EntityRailway.Request[jsonArray.Count];
			for (int num = jsonArray.Count - 1; num >= 0; num--)
			{
				Requests[num] = new EntityRailway.Request((JsonObject)jsonArray[num]);
			}
		}
		else
		{
			Requests = new EntityRailway.Request[0];
			Generate();
		}
	}

	/// <summary>
	/// Returns one notification carrying the remaining seconds, or null when nothing is pending.
	/// </summary>
	public Message[] PushMessage()
	{
		int secondsTillArrival = SecondsTillArrival;
		if (SecondsTillArrival <= 0)
		{
			return null;
		}
		return new Message[1]
		{
			new Message("port", secondsTillArrival, "NOTIF_PORT")
		};
	}
}
