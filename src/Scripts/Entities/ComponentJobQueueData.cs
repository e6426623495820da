/*
 * Holds the runtime state of one entity's production queue: timed jobs, finished output waiting to
 * be claimed, and purchased queue slots. The AddJob overloads go through MakeJob, which chains
 * each job's end time after the previous one. UpdateSecond then retires due jobs in order, turning
 * item jobs into drops and firing the per-instance and static events. ClaimDrop and ClaimDropAll
 * move drops into the player's items, and Serialize/Deserialize persist jobs, drops and slots as
 * JSON. Also defines the job and drop records and extension methods that find another entity by
 * its queue state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK.Entities {
	public class ComponentJobQueueData : ComponentDataBase<ComponentJobQueue, ComponentJobQueueSettings> {
		
		public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceEnqueue;
		public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceBegin;
		public static event Action<ComponentJobQueueData, EntityJob> OnGlobalProduceFinish;
		public static event Action<ComponentJobQueueData> OnGlobalDropUpdate;
		public static event Action<ComponentJobQueueData, EntityDrop> OnGlobalDropClaimed;
		public static event Action<ComponentJobQueueData> OnGlobalDropsClaimed;

		public event Action<ComponentJobQueueData, EntityJob> OnProduceEnqueue;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceBegin;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceUpdate;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceFinish;
		public event Action<ComponentJobQueueData> OnDropUpdate;
		public event Action<ComponentJobQueueData, EntityDrop> OnDropClaimed;
		public event Action<ComponentJobQueueData> OnDropsClaimed;
		public event Action OnQueueUpdate;

		private Queue<EntityJob> jobs;
		private List<EntityDrop> drop;

		/// <summary>
		/// Tail of the queue; MakeJob chains the next end time onto it, so it must be the last
		/// enqueued job while the queue is non-empty.
		/// </summary>
		private EntityJob lastAddedJob;
		private long lastJobFinishtTime;
		private byte queueSlots = 0;

		protected override void OnInit() {
			base.OnInit();
			// queueSlots is still 0 here, so this clamps queueSlotsBasic into [0, queueSlotsMax];
			// e.g. basic 2 and max 5 give 2. Deserialize later replaces it with the saved value.
			queueSlots = (byte)Mathf.Clamp(Settings.queueSlotsBasic, queueSlots, Settings.queueSlotsMax);
		}

		public EntityJob AddJob(int jobDuration, int _itemID, int _count) {
			EntityJob tmpJob = MakeJob(jobDuration, _itemID, _count);
			if (tmpJob == null) {
				return null;
			}
			OnProduceEnqueue.Execute(this, tmpJob);
			OnGlobalProduceEnqueue.Execute(this, tmpJob);
			// True only when the queue was empty before this job, so it starts at once.
			if (tmpJob == GetCurrentJob()) {
				OnProduceBegin.Execute(this, tmpJob);
				OnGlobalProduceBegin.Execute(this, tmpJob);
			}
			return tmpJob;
		}

		public EntityJob AddJob(ItemCraftData _receipe) {
			return AddJob(_receipe.Time, _receipe.Item.id, (int)_receipe.Item.Count);
		}

		public EntityJob AddJob(ItemData _item) {
			ItemCraftData receipe = Settings.GetRecipe(_item);
			if (receipe == null) {
				Debug.LogError("Failed to add task: receipe for item \"" + (_item != null ? _item.name : "null") + "\" not found for entity " + Entity.EntityData.name);
				return null;
			}
			return AddJob(receipe);
		}

		/// <summary>
		/// Timer-only job: its ID stays -1, so it yields no drop, and no enqueue events are fired.
		/// </summary>
		public EntityJob AddJob(int jobDuration) {
			EntityJob tmpJob = MakeJob(jobDuration);

			if (tmpJob == null) {
				return null;
			}
			if (tmpJob == GetCurrentJob()) {
				OnProduceBegin.Execute(this, tmpJob);
				OnGlobalProduceBegin.Execute(this, tmpJob);
			}
			return tmpJob;
		}
		
		private EntityJob MakeJob(int jobDuration, int jobID = -1, int _count = 0) {
			jobs = jobs ?? new Queue<EntityJob>();

			// Scaled by the Time upgrade coefficient and kept at least 1; e.g. 60 with 0.5 gives
			// 30, while 1 with 0.3 rounds to 0 and is raised to 1. Zero or negative durations are
			// left unscaled.
			if (jobDuration > 0) {
				float koef = Settings.GetUpgradeKoef(ComponentJobQueue.UpgradeType.Time);
				jobDuration = Mathf.Max(1, Mathf.RoundToInt(jobDuration * koef));
			}
			// Capacity is the running job plus queueSlots waiting ones. An empty queue starts now;
			// otherwise the job starts when the tail ends, e.g. at now 100 a first job of 30 ends
			// at 130 and a second of 20 ends at 150.
			if (jobs.Count < (queueSlots + 1)) {
				EntityJob tmpJob = new EntityJob(jobID, _count, jobs.Count == 0 ? Clocks.time + jobDuration : lastAddedJob.endingTime + jobDuration);
				jobs.Enqueue(tmpJob);
				lastAddedJob = tmpJob;
				Entity.StateChange(this, EntityState.PRODUCE);
				return tmpJob;
			} else {
				Debug.LogFormat("Jobs queue for {0} is full!", Owner.name);
			}
			return null;
		}

		/// <summary>
		/// Returns the live queue, which is null until a job is made or Deserialize runs.
		/// </summary>
		public Queue<EntityJob> GetJobs() {
			return jobs;
		}

		public byte GetQueueSlots() {
			return queueSlots;
		}

		public EntityJob GetCurrentJob() {
			if (GotJob()) {
				return jobs.Peek();
			} else {
				return null;
			}
		}

		public bool GotJob() {
			return jobs != null && jobs.Count > 0;
		}

		public EntityDrop[] GetDrop() {
			if (drop == null) {
				return new EntityDrop[0];
			} else {
				return drop.ToArray();
			}
		}

		public bool GotDrop() {
			return drop != null && drop.Count > 0;
		}

		/// <summary>
		/// Fires no events; the next MakeJob sees an empty queue and starts from Clocks.time, so
		/// the old lastAddedJob is not read.
		/// </summary>
		public void ClearJobs() {
			if (jobs != null) {
				jobs.Clear();
			}
		}

		public void ClearDrop() {
			if (drop != null) {
				int cnt = drop.Count;
				drop.Clear();
				if (cnt != 0) {
					// Events fire only when something was actually removed.
					OnDropUpdate.Execute(this);
					OnGlobalDropUpdate.Execute(this);
				}
			}
		}

		public bool ClaimDrop(bool _one = false) {
			if (drop == null || drop.Count == 0) {
				return false;
			}
			return ClaimDrop(drop[0], _one);
		}

		public bool ClaimDrop(EntityDrop _drop, bool _one = false) {
			if (!drop.Contains(_drop)) {
				return false;
			}
			// _one claims a single unit, otherwise the whole stack; on success any remainder
			// stays, and the drop is removed once it reaches zero.
			int cnt = _one ? 1 : _drop.Count;
			bool claimed = Entity.Controller.Player.Items.AddItem(_drop.ID, cnt, Entity.ViewGameObject, StatisticTag.Production, ProcessMethod.Reject);
			if (claimed) {
				_drop.Count = Math.Max(0, _drop.Count - cnt);
				if (_drop.Count <= 0) {
					drop.Remove(_drop);
				}
				// Experience is ExpOnUse times the claimed count, rounded, with a minimum of 1;
				// e.g. 0.4 for 2 units gives 0.8, which rounds to 1.
				if (_drop.AsItem.ExpOnUse > 0f) {
					Entity.Controller.Player.Items.AddItem(ItemDatabase.instance.expId, Mathf.Max(Mathf.RoundToInt(_drop.AsItem.ExpOnUse * cnt), 1), Entity.ViewGameObject, StatisticTag.Production, ProcessMethod.Adding);
				}
				OnDropUpdate.Execute(this);
				OnGlobalDropUpdate.Execute(this);
				OnDropClaimed.Execute(this, _drop);
				OnGlobalDropClaimed.Execute(this, _drop);
				if(drop.Count == 0){
					OnDropsClaimed.Execute(this);
					OnGlobalDropsClaimed.Execute(this);
				}
			} 
			return claimed;
		}

		public bool ClaimDropAll(bool _onlyAll = true, Dictionary<ItemData, float> _dropCountKoefs = null) {
			if (drop == null || drop.Count == 0) {
				return false;
			}
			bool canAdd = true;
			if (Entity == null) {
				return false;
			}
			var playerItems = Entity.Player.Items;
			foreach (EntityDrop entityDrop in drop) {
				// Dry run with one unit per drop; a null drop or a rejected item marks the batch
				// as not fully claimable.
				if(entityDrop == null || !playerItems.CanAddItem(entityDrop.ID, 1, ProcessMethod.Reject)) {
					canAdd = false;
				}
			}
			// With _onlyAll, the default, nothing is claimed unless every drop passed the check.
			if(!canAdd && _onlyAll) {
				return false;
			}
			bool isClaimed = false;
			for(int i = 0; i < drop.Count; ++i) {
				EntityDrop tmpDrop = drop[i];
				int cnt = tmpDrop.Count;
				// Count is scaled by the item's coefficient (1 when absent), then by the festival
				// multiplier when it is above 1; e.g. 4 with coefficient 1.5 gives 6, and
				// multiplier 1.25 then gives ceil(7.5) = 8.
				if (_dropCountKoefs != null) {
					cnt = Mathf.RoundToInt(cnt * _dropCountKoefs.GetOrDefault(tmpDrop.AsItem, 1f));
				}
				if (CBQuestManager.currentFestivalMultiplier > 1f) {
					cnt = Mathf.CeilToInt((float)cnt * (float)CBQuestManager.currentFestivalMultiplier);
				}
				bool claimed = playerItems.AddItem(tmpDrop.ID, cnt, Entity.ViewGameObject, StatisticTag.Production, ProcessMethod.Reject);
				if (!claimed) {
					// Stops at the first rejected drop; drops before it are already claimed and
					// removed, and later ones stay.
					break;
				}
				if (tmpDrop.AsItem.ExpOnUse > 0f) {
					// Experience here uses the drop's stored Count, not the scaled cnt.
					playerItems.AddItem(ItemDatabase.instance.expId, Mathf.Max(Mathf.RoundToInt(tmpDrop.AsItem.ExpOnUse * tmpDrop.Count), 1), Entity.ViewGameObject, StatisticTag.Production, ProcessMethod.Adding);
				}
				OnDropClaimed.Execute(this, tmpDrop);
				OnGlobalDropClaimed.Execute(this, tmpDrop);
				isClaimed = true;
				// Decrementing i keeps the loop on the element that shifts into this index.
				drop.RemoveAt(i--);
			}
			if (isClaimed) {
				OnDropUpdate.Execute(this);
				OnGlobalDropUpdate.Execute(this);
				if(drop.Count == 0){
					OnDropsClaimed.Execute(this);
					OnGlobalDropsClaimed.Execute(this);
				}
				return true;
			} else {
				return false;
			}
		}

		public void DoCurrentJob() {
			EntityJob tmpJob = GetCurrentJob();
			if (tmpJob != null) {
				// Shifts every queued job by the head's remaining time, so the head ends now and
				// the rest keep their spacing; e.g. at now 100, ends of 130 and 150 become 100 and
				// 120. UpdateSecond then retires the head at once.
				long delta = tmpJob.endingTime - Clocks.time;
				foreach (EntityJob job in jobs) {
					job.endingTime -= delta;
				}
				tmpJob.endingTime = Clocks.time;
				UpdateSecond(0f);
			}
		}

		public bool SpeedUp() {
			EntityJob tmpJob = GetCurrentJob();
			if (tmpJob == null) {
				return false;
			}
			// Gems are removed first, and only a successful removal finishes the current job.
			int speedUpPrice = GamePricing.SpeedUpPrice(tmpJob, Entity.EntityDataActual.Category);
			PlayerItems tmpPlayerItems = Entity.Player.Items;
			if (tmpPlayerItems.RemoveItem(tmpPlayerItems.Gems, speedUpPrice, Entity.ViewGameObject, StatisticTag.ProductionSpeedUp)) {
				DoCurrentJob();
				return true;
			}
			return false;
		}

		public override void UpdateSecond(float _delta) {
			EntityJob tmpJob = GetCurrentJob();
			if (tmpJob == null) {
				return;
			}
			// Several jobs can finish in one call when more than one end time has passed, e.g.
			// after a long gap between updates.
			while (tmpJob != null && tmpJob.CheckJobDone()) {
				if (tmpJob.ID >= 0) {
					// With queue slots, drops accumulate; with queueSlotsMax 0 the list is reset,
					// so only the newest drop is kept. Jobs with ID -1 leave no drop.
					if (this.Settings.queueSlotsMax > 0) {
						if (drop == null) {
							drop = new List<EntityDrop>();
						}
						drop.Add(new EntityDrop(tmpJob));
					} else {
						if (drop == null) {
							drop = new List<EntityDrop>();
						} else { 
							drop.Clear();
						}
						drop.Add(new EntityDrop(tmpJob));
					}
				}
				jobs.Dequeue();
				OnProduceFinish.Execute(this, tmpJob);
				OnGlobalProduceFinish.Execute(this, tmpJob);
				tmpJob = GetCurrentJob();
				// Drop update events fire for every retired job, including ones that produced no
				// drop.
				OnDropUpdate.Execute(this);
				OnGlobalDropUpdate.Execute(this);
				if (tmpJob != null) {
					OnProduceBegin.Execute(this, tmpJob);
					OnGlobalProduceBegin.Execute(this, tmpJob);
				}

			}

			// On an empty queue lastAddedJob is cleared and the entity state is reset; otherwise
			// listeners get the new head for progress.
			if (jobs.Count == 0) {
				lastAddedJob = null;
				Entity.StateReset(this);
			} else {
				OnProduceUpdate.Execute(this, tmpJob);
			}
		}

		public override void OnViewEnable(EntityView _viewObject) {
			if (GotJob()) {
				// Repeats the begin events for the running job so that a newly enabled view can
				// pick it up.
				OnProduceBegin.Execute(this, jobs.Peek());
				OnGlobalProduceBegin.Execute(this, jobs.Peek());
			}
		}

		public override JsonObject Serialize() {
			JsonObject data = new JsonObject();
			// Keys are jb for jobs in queue order, dr for drops and s for slots. Each is written
			// only when non-empty or above queueSlotsBasic, so an idle default queue serializes as
			// an empty object.
			if (jobs != null && jobs.Count > 0) {
				JsonArray jobsArray = new JsonArray(jobs.Count);
				foreach (EntityJob job in jobs) {
					jobsArray.Add(job.Serialize());
				}
				data.Add("jb", jobsArray);
			}
			if (drop != null && drop.Count > 0) {
				JsonArray dropArray = new JsonArray(drop.Count);
				foreach (EntityDrop dropData in drop) {
					dropArray.Add(dropData.Serialize());
				}
				data.Add("dr", dropArray);
			}
			if (queueSlots > Settings.queueSlotsBasic) {
				data["s"] = queueSlots;
			}
			return data;
		}

		public override void Deserialize(JsonObject _data) {
			lastAddedJob = null;
			jobs = new Queue<EntityJob>();
			JsonArray jobsArray = JSONHelper.Get<JsonArray>(_data, "jb", null);
			if (jobsArray != null) {
				foreach (JsonObject jobData in jobsArray) {
					EntityJob tmpJob = new EntityJob(jobData);
					// Ends as the last job read, which is the queue tail that MakeJob chains onto.
					lastAddedJob = tmpJob;
					jobs.Enqueue(tmpJob);
				}
			}
			JsonArray dropArray = JSONHelper.Get<JsonArray>(_data, "dr", null);
			// Without a dr key, any existing drop list is kept as it is.
			if (dropArray != null) {
				if (drop == null) {
					drop = new List<EntityDrop>();
				} else {
					drop.Clear();
				}
				foreach (JsonObject dropData in dropArray) {
					drop.Add(new EntityDrop(dropData));
				}
			}
			// A missing s falls back to queueSlotsBasic, and the result is clamped into
			// [queueSlotsBasic, queueSlotsMax].
			queueSlots = (byte)Mathf.Clamp(JSONHelper.Get<byte>(_data, "s", Settings.queueSlotsBasic), Settings.queueSlotsBasic, Settings.queueSlotsMax);
		}

		public int SlotPrice(int _slotNumber) {
			// Only the next slot gets a price; e.g. basic 2 with 2 slots owned prices slot 3 with
			// i = 1. Any other slot number returns -1.
			if (_slotNumber <= Settings.queueSlotsMax && _slotNumber == queueSlots + 1) {
				return Settings.SlotPrice.EvaluateToInt(new Expression.Arg("i", _slotNumber - Settings.queueSlotsBasic));
			}
			return -1;
		}

		public bool SlotPurchase() {
			int slotPrice = SlotPrice(queueSlots + 1);

			// A price of 0 or -1 refuses the purchase alike.
			if (slotPrice <= 0) {
				return false;
			}

			PlayerItems tmpPlayerItems = Entity.Player.Items;

			if (tmpPlayerItems.RemoveItem(tmpPlayerItems.Gems, slotPrice, Entity.ViewGameObject, StatisticTag.ProductionQueueSlotPurchase)) {
				queueSlots++;
				OnQueueUpdate.Execute();
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// A queued job with an absolute end time on the Clocks.time scale; Timer is the time remaining
	/// and turns negative once the job is due.
	/// </summary>
	public sealed class EntityJob : EntityProduction {
		public long endingTime;
		public int Timer { get { return (int)(endingTime - Clocks.time); } }
		public int Length {get; private set;}

		public EntityJob(long _endingTime) {
			endingTime = _endingTime;
			// Length is measured from construction, so a chained job includes its wait; e.g. at
			// now 100 with an end of 150 it is 50, even if its own duration was 20.
			Length = (int)(_endingTime - Clocks.time);
		}

		public EntityJob(ItemCraftData _item, long _endingTime) : this(_endingTime) {
			AsItem = _item.Item.Data;
			ID = AsItem.id;
			Count = (int)_item.Item.Count;
		}

		public EntityJob(int _id, int _count, long _endingTime) : this(_endingTime) {
			ID = _id;
			Count = _count;
			AsItem = ItemDatabase.instance[_id];
		}

		public EntityJob(JsonObject _data) {
			Deserialize(_data);
		}

		/// <summary>
		/// Done once Clocks.time reaches endingTime.
		/// </summary>
		public bool CheckJobDone() {
			if (IsDone()) {
				OnJobDone();
				return true;
			}
			return false;
		}

		private bool IsDone() {
			return Clocks.time >= endingTime;
		}

		private void OnJobDone() {

		}

		public override JsonObject Serialize() {
			JsonObject data = base.Serialize();
			data.Add("t", endingTime);
			data.Add("l", Length);
			return data;
		}

		public override void Deserialize(JsonObject _data) {
			base.Deserialize(_data);
			// A missing t makes the job due immediately; a missing l gives -1.
			endingTime = JSONHelper.Get<long>(_data, "t", Clocks.time);
			Length = JSONHelper.Get<int>(_data, "l", -1);
		}
	}

	/// <summary>
	/// Finished output waiting to be claimed; the copy constructors take ID and AsItem from the
	/// source, and the count overload replaces Count.
	/// </summary>
	public sealed class EntityDrop : EntityProduction {

		public EntityDrop(ItemCraftData _drop) : base(_drop) {

		}

		public EntityDrop(EntityProduction _drop) : base(_drop) {

		}

		public EntityDrop(EntityDrop _drop, int _count) : base(_drop) {
			Count = _count;
		}

		public EntityDrop(JsonObject _data) {
			Deserialize(_data);
		}
	}

	/// <summary>
	/// Item id, item data and count shared by jobs and drops; ID -1 marks no item.
	/// </summary>
	public class EntityProduction : ISerializable<JsonObject> {
		public int ID = -1;
		public ItemData AsItem;
		public int Count;

		public EntityProduction() {

		}

		public EntityProduction(EntityProduction _drop) {
			ID = _drop.ID;
			AsItem = _drop.AsItem;
			Count = _drop.Count;
		}

		public EntityProduction(ItemCraftData _data) {
			AsItem = _data.Item.Data;
			ID = AsItem.id;
			Count = (int)_data.Item.Count;
		}

		public static implicit operator Item(EntityProduction _prod) {
			return new Item(_prod.AsItem, _prod.Count);
		}

		public virtual JsonObject Serialize() {
			JsonObject data = new JsonObject();
			data.Add("i", ID);
			// Count is omitted at 0 or below and reads back as 0.
			if (Count > 0) {
				data.Add("c", Count);
			}
			return data;
		}

		public virtual void Deserialize(JsonObject _data) {
			ID = JSONHelper.Get<int>(_data, "i", -1);
			Count = JSONHelper.Get<int>(_data, "c", 0);
			// AsItem is not stored: it is looked up from ID after reading.
			AsItem = ItemDatabase.instance[ID];
		}
	}

	static class _ComponentJobQueueDataHelper {
		[CanBeNull]
		public static EntityBase GetNextByCategory(this EntityBase _entity, bool _mustHaveJob) {
			List<EntityBase> list = _entity.Player.Entities.GetEntities(_entity.EntityData.Category);
			list.Remove(_entity);
			return GetNext(list, _mustHaveJob);
		}

		[CanBeNull]
		public static EntityBase GetNextByCategory(this EntityBase _entity, bool _mustHaveJob, int productId) {
			// Builders are matched among all builders; other entities only among those listed for
			// the category and the product's TagMask. An unknown product id gives null.
			if (_entity is EntityBuilder) {
				var list = _entity.Player.Entities.GetEntities<EntityBuilder>();
				list.Remove(_entity as EntityBuilder);
				return GetNext(list, _mustHaveJob);
			} else {
				ItemData productData = ItemDatabase.instance[productId];
				if (productData == null) {
					return null;
				}
				int productMask = productData.TagMask;
				List<EntityBase> list = _entity.Player.Entities.GetEntities(_entity.EntityData.Category, productMask);
				list.Remove(_entity);
				return GetNext(list, _mustHaveJob, productId);
			}
		}

		[CanBeNull]
		public static EntityBase GetNextByKind(this EntityBase _entity, bool _mustHaveJob) {
			List<EntityBase> list = _entity.Player.Entities.GetEntities(_entity.EntityData);
			list.Remove(_entity);
			return GetNext(list, _mustHaveJob);
		}

		[CanBeNull]
		private static EntityBase GetNext(List<EntityBase> _list, bool _mustHaveJob) {
			foreach (EntityBase entity in _list) {
				ComponentJobQueueData jobQueue = entity.GetData<ComponentJobQueueData>();
					if (jobQueue != null && jobQueue.GotJob() == _mustHaveJob) {
						return entity;
					}
			}
			return null;
		}

		[CanBeNull]
		private static EntityBase GetNext(List<EntityBuilder> _list, bool _mustHaveJob) {
			foreach (EntityBuilder entity in _list) {
				ComponentJobQueueData jobQueue = entity.GetData<ComponentJobQueueData>();
				if (jobQueue != null && jobQueue.GotJob() == _mustHaveJob) {
					return entity;
				}
			}
			return null;
		}

		[CanBeNull]
		private static EntityBase GetNext(List<EntityBase> _list, bool _mustHaveJob, int productId) {
			var pickCandidates = new SortedDictionary<int, EntityBase>();
			EntityBase result = null;
			foreach (EntityBase entity in _list) {
				ComponentJobQueueData jobQueue = entity.GetData<ComponentJobQueueData>();
				if (jobQueue != null && jobQueue.GotJob() == _mustHaveJob) {
					// A busy entity making productId wins at once, as does any idle one when
					// _mustHaveJob is false. Other busy entities are kept by product id, the first
					// one per id.
					if (!_mustHaveJob || jobQueue.GetCurrentJob().ID == productId) {
						return entity;
					} else {
						if (!pickCandidates.ContainsKey(jobQueue.GetCurrentJob().ID))
							pickCandidates.Add(jobQueue.GetCurrentJob().ID, entity);
					}
				}
			}
			// Picks the smallest candidate id above productId, else wraps to the smallest id below
			// it; e.g. productId 5 with candidates 2, 3 and 8 gives 8, and with 2 and 3 gives 2.
			// No candidates gives null.
			int pickedKey = productId;
			foreach(var kv in pickCandidates) {
				if (kv.Key > productId) {
					return kv.Value;
				} else {
					if (kv.Key < pickedKey) {
						pickedKey = kv.Key;
					}
				}
			}
			if (pickedKey != productId) {
				result = pickCandidates[pickedKey];
			}
			return result;
		}
	}
}
