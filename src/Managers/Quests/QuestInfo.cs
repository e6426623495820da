/*
 * Defines the quest data model: tasks that ask for a count of one item, rewards that grant items,
 * and the quest record that holds both along with its identity, state and timer. QuestInfo
 * converts to and from a compact JsonObject with short keys. It caches the last serialized object
 * until the time setter or SetComplete marks it changed. A task keeps its own progress or reads it
 * live from QuestConnections, depending on its type. PremadeQuest takes its tasks from the asset
 * and saves only its ID, its owner and each task's progress. The helper class turns tasks and
 * rewards into Item arrays and runs the pay-then-grant exchange.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// One requirement of a quest: itemCount units of itemID, whose meaning is set by type.
	/// </summary>
	[Serializable]
	public class QuestTask
	{
		public QuestTaskType type;
		[TypeSwitch(typeof (ItemDatabase))]
		public int           itemID;
		public int           itemCount = 1;
		/// <summary>
		/// Kept out of Unity serialization; it is used only for task types where
		/// QuestConnections.NeedSaveProgress is true, and is saved through
		/// QuestInfo.SerializedTasks instead.
		/// </summary>
		[NonSerialized]
		protected int        _progress;
		public QuestTask()
		{
		}

		/// <summary>
		/// Sets the task type to Items_Get, and the Item and ItemData overloads chain here, so they
		/// get Items_Get too.
		/// </summary>
		public QuestTask(int _itemId, int _count)
		{
			this.itemID    = _itemId;
			this.itemCount = _count;
			this.type      = QuestTaskType.Items_Get;
		}

		public QuestTask(Item _item) : this(_item.id, (int)_item.Count)
		{
			
		}

		public QuestTask(ItemData _item, int _count) : this(_item.id, _count)
		{
			
		}

		public ItemData Data { get { return ItemDatabase.instance[itemID]; } }

		/// <summary>
		/// Builds a new Item from the database entry on each access, whereas the explicit
		/// conversion below builds one from the raw ID.
		/// </summary>
		public Item Item { get { return new Item(Data, itemCount); }}

		/// <summary>
		/// For types that save progress, this reads and writes the stored field. For other types
		/// the getter asks QuestConnections for a live value and the setter does nothing, so
		/// assigned progress is dropped, as in Deserialize and Clone.
		/// </summary>
		public int progress { get { return QuestConnections.NeedSaveProgress(type) ? this._progress : QuestConnections.GetTaskProgress(this); } set { if (QuestConnections.NeedSaveProgress(type)) this._progress = value; } }

		public override string ToString()
		{
			// Reads progress, so for live task types this calls into QuestConnections.
			return this.type + ", need " + ItemDatabase.instance[this.itemID].name + " x " + this.itemCount + ". Progress: " + this.progress;
		}

		public static explicit operator Item (QuestTask _info)
		{
			return new Item(_info.itemID, _info.itemCount);
		}
	}

	/// <summary>
	/// Item reward of a quest, stored under the same short keys as tasks (t, i, c) plus v for
	/// visibility.
	/// </summary>
	[Serializable]
	public class QuestReward
	{
		public QuestRewardType type;
		public QuestRewardVisibility visibility;
		[TypeSwitch(typeof (ItemDatabase))]
		public int           itemID;
		public int           itemCount = 1;
		public QuestReward()
		{
		}

		public QuestReward(int _itemId, int _count)
		{
			this.itemID    = _itemId;
			this.itemCount = _count;
			this.type = QuestRewardType.Items;
		}

		public QuestReward(Item _item) : this(_item.id, (int)_item.Count)
		{
			
		}

		public QuestReward(ItemData _item, int _count) : this(_item.id, _count)
		{
			
		}

		public ItemData Data { get { return ItemDatabase.instance[itemID]; } }

		public Item Item { get { return new Item(itemID, itemCount); }}

		public override string ToString()
		{
			return this.type + ", recieve " + ItemDatabase.instance[this.itemID].name + " x " + itemCount;
		}


		/// <summary>
		/// Null data leaves the reward as it was; type and visibility fall back to 0 when their
		/// keys are missing.
		/// </summary>
		public virtual void Deserialize(JsonObject data)
		{
			if (data == null)
				return;

			this.type = (QuestRewardType)data.Get<byte>("t", 0);
			this.itemID = data.Get<int>("i");
			this.itemCount = data.Get<int>("c");
			this.visibility = (QuestRewardVisibility)data.Get<byte>("v", 0);
		}

		public virtual JsonObject Serialize()
		{
			JsonObject serialized = new JsonObject();
			serialized.Add("t", type);
			serialized.Add("i", itemID);
			serialized.Add("c", itemCount);
			serialized.Add("v", visibility);
			return serialized;
		}
	}
    
	/// <summary>
	/// Runtime quest record; an ID or OwnerID of -1 is left out by Serialize, and the Owner setter
	/// uses -1 for a null entry.
	/// </summary>
	[Serializable] 
	public class QuestInfo : ISerializable<JsonObject>
	{
		public QuestType          type;
		public List<QuestTask> tasks = new List<QuestTask>();
		public List<QuestReward> rewards = new List<QuestReward>();
		public byte               questGiver;
		public bool               IsSkipable              = true;
		[HideInInspector]
		public int                OwnerID = -1;
		public short              ID = -1;
		public QuestState         state;

		private QuestComplexity _complex;

		/// <summary>
		/// Cache returned by Serialize, set to the loaded data by Deserialize and rebuilt only
		/// while changed is set.
		/// </summary>
		protected JsonObject serialized;
		protected bool       changed;

		/// <summary>
		/// Stays -1 until set; Deserialize also uses -1 when the tm key is missing.
		/// </summary>
		[NonSerialized] 
		private long _time = -1;

		/// <summary>
		/// Write-only; stores the entry's id, or -1 when given null.
		/// </summary>
		public DatabaseEntry Owner
		{
			set
			{
				this.OwnerID = value != null ? value.id : -1;
			}	
		}

		public int ComplexID
		{
			get
			{
				return MakeComplexID(this.ID, this.OwnerID);
			}
		}

		/// <summary>
		/// Packs owner+1 into the upper 16 bits and the quest ID into the lower 16, so an ownerless
		/// quest (-1) has an upper half of 0. Example: id 5 and owner 2 give 3&lt;&lt;16 | 5 =
		/// 196613; GetOwnerID then returns 2 and GetQuestID returns 5. Only quest IDs in 0..65535
		/// survive the round trip, since GetQuestID keeps the low 16 bits.
		/// </summary>
		public static int MakeComplexID(int _id, int _owner)
		{
			return (_owner + 1 << 16 | _id);
		}

		/// <summary>
		/// Any non-negative complex ID below 65536 yields -1, which means no owner.
		/// </summary>
		public static int GetOwnerID(int _id)
		{
			return (_id >> 16) - 1;
		}

		public static TEntry GetOwner<TEntry>(Database _db, int _id) where TEntry : DatabaseEntry
		{
			return _db[GetOwnerID(_id)] as TEntry;
		}

		public static int GetQuestID(int _id)
		{
			return _id & 0xffff;
		}

		/// <summary>
		/// The setter marks changed, so the next Serialize rebuilds and picks up the new timer.
		/// </summary>
		public long time
		{
			get
			{
				return this._time;
			}

			set
			{
				this._time = value;
				this.changed = true;
			}
		}

		public void SetComplete()
		{
			this.state = QuestState.Complete;
			this.changed = true;
		}

		/// <summary>
		/// True only for an Active quest in which every task has reached itemCount; an active quest
		/// with no tasks counts as ready.
		/// </summary>
		public bool ready
		{
			get
			{
				if (state != QuestState.Active)
					return false;

				foreach(QuestTask task in tasks)
				{
					if (task.progress < task.itemCount)
						return false;
				}

				return true;
			}
		}

		public void OnSetActive()
		{
			QuestConnections.SetActive(this);
		}

		public void OnSetDone()
		{
			QuestConnections.SetDone(this);
		}

		public virtual QuestComplexity complex
		{
			get { return this._complex; }
			set { this._complex = value; }
		}

		public override string ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.AppendLine("Quest of type " + this.type + " from " + this.questGiver);
			builder.AppendLine("Tasks: ");
			foreach(QuestTask task in this.tasks)
				builder.AppendLine(task.ToString());
			builder.AppendLine("Reward: ");
			foreach(QuestReward reward in this.rewards)
				builder.AppendLine(reward.ToString());
			return builder.ToString();
		}

		/// <summary>
		/// Keeps data as the cache, so an unchanged quest re-serializes to the same object. Tasks
		/// and rewards are replaced only when their arrays are present; otherwise the existing
		/// lists stay. The state comes from whether the done key exists, not from its value.
		/// </summary>
		public virtual void Deserialize(JsonObject data)
		{
			this.serialized = data;
			this.ID = data.Get<short>("id", -1);
			this.OwnerID = data.Get<int>("ow", -1);
			this.questGiver = data.Get<byte>("g");
			this.type = (QuestType)data.Get<byte>("t");
			this._time = data.Get<long>("tm", -1L);
			var serializedTasks = data.Get<JsonArray>("task");
			if (serializedTasks != null)
			{
				tasks = new List<QuestTask>(serializedTasks.Count);
				for (int ind = 0; ind < serializedTasks.Count; ind++)
				{
					var serializedtask = serializedTasks[ind] as JsonObject;
					tasks.Add(new QuestTask()
					{
						type = (QuestTaskType)serializedtask.Get<byte>("t"),
						itemID = serializedtask.Get<int>("i"),
						itemCount = serializedtask.Get<int>("c"),
						progress = serializedtask.Get<int>("p"),
					});
				}
			}

			var serializedRewards = data.Get<JsonArray>("rew");
			if (serializedRewards != null)
			{
				rewards = new List<QuestReward>(serializedRewards.Count);
				for (int ind = 0; ind < serializedRewards.Count; ind++)
				{
					var serializedReward = serializedRewards[ind] as JsonObject;
					rewards.Add(new QuestReward()
					{
						type = (QuestRewardType)serializedReward.Get<byte>("t"),
						itemID = serializedReward.Get<int>("i"),
						itemCount = serializedReward.Get<int>("c"),
						visibility = (QuestRewardVisibility)serializedReward.Get<byte>("v")
					});
				}
			}

			this.state = data.ContainsKey("done")
				                     ? QuestState.Complete
				                     : QuestState.Active;
		}

		/// <summary>
		/// Builds a fresh array on each access. The p key is written only for types whose progress
		/// is stored, matching what the progress setter accepts.
		/// </summary>
		public JsonArray SerializedTasks
		{
			get
			{
				var serTasks = new JsonArray();
				foreach(var task in this.tasks)
				{
					JsonObject taskser = new JsonObject();
					taskser.Add("t", (byte)task.type);
					taskser.Add("i", task.itemID);
					taskser.Add("c", task.itemCount);
					if (QuestConnections.NeedSaveProgress(task.type))
						taskser.Add("p", task.progress);
					serTasks.Add(taskser);
				}
				return serTasks;
			}
		}

		/// <summary>
		/// Returns the cached object unless nothing is cached or changed is set, and clears changed
		/// before rebuilding. Optional keys are skipped at their defaults: id and ow when negative,
		/// g when 0. The local variable shadows the field and is assigned to it at the end.
		/// </summary>
		public virtual JsonObject Serialize()
		{
			if (serialized == null || changed)
			{
				changed = false;
				JsonObject serialized = new JsonObject();
				if (this.ID >= 0)
					serialized["id"] = this.ID;

				if (this.OwnerID >= 0)
					serialized["ow"] = this.OwnerID;

				if (this.questGiver > 0)
					serialized["g"] = this.questGiver;

				serialized["t"] = (byte)this.type;

				// The timer is written only while it is still ahead of Clocks.time, so an elapsed
				// timer is dropped and reloads as -1.
				if (time > Clocks.time)
					serialized["tm"] = time;

				serialized.Add("task", SerializedTasks);

				// Only the presence of this key matters to Deserialize, so an empty string is
				// stored.
				if (this.state == QuestState.Complete)
					serialized.Add("done", string.Empty);

				var serRews = new JsonArray();
				foreach(var reward in this.rewards)
				{
					JsonObject serRew = new JsonObject();
					serRew.Add("t", (byte)reward.type);
					serRew.Add("i", reward.itemID);
					serRew.Add("c", reward.itemCount);
					serRew.Add("v", (byte)reward.visibility);
					serRews.Add(serRew);
				}
				serialized.Add("rew", serRews);
				this.serialized = serialized;
			}
			return serialized;
		}

		/// <summary>
		/// MemberwiseClone copies every field, including the cache reference and the changed flag.
		/// Tasks and rewards are rebuilt so the clone's counts and progress don't alias the
		/// source's. Progress copied through the setter survives only for types that store it.
		/// </summary>
		public QuestInfo Clone()
		{
			var clone = this.MemberwiseClone() as QuestInfo;
			clone.tasks = this.tasks.ConvertAll(t => new QuestTask() { type = t.type, itemID = t.itemID, itemCount = t.itemCount, progress = t.progress });
			clone.rewards = this.rewards.ConvertAll(r => new QuestReward() { type = r.type, visibility = r.visibility, itemID = r.itemID, itemCount = r.itemCount });
			return clone;
		}
	}

	/// <summary>
	/// Quest defined ahead of time: save data only overlays task progress. Its complex property
	/// always reports Premade and ignores assignment.
	/// </summary>
	[Serializable]
	public class PremadeQuest : QuestInfo
	{
		public byte levelNeeded = 1;
		public bool                        autoSkip;
		/// <summary>
		/// Quest IDs under the same owner that must be complete first; checkAvaliable combines each
		/// with this quest's OwnerID through MakeComplexID.
		/// </summary>
		public List<int>    previousQuests  = new List<int>();
		public List<QuestData> RequiredQuests = new List<QuestData>();

		public override QuestComplexity complex
		{
			get { return QuestComplexity.Premade; }
			set { }
		}

		/// <summary>
		/// Does not call the base method. It reads id and owner, then copies each saved p onto the
		/// existing task at the same index, and a missing p counts as 0. Saved entries whose index
		/// is outside the task list are logged and skipped. The state is always set to Active.
		/// </summary>
		public override void Deserialize(JsonObject data)
		{
			serialized = data;
			ID = data.Get<short>("id", -1);
			OwnerID = data.Get<short>("ow", -1);
			var serializedTasks = data.Get<JsonArray>("task");
			if (serializedTasks != null)
			{
				for (int ind = 0; ind < serializedTasks.Count; ind++)
				{
					if (!tasks.IsInRange(ind))
					{
						Debug.LogError("Error loading progress of quest with ID " + ID + ": Task #" + ind + " does not exists.");
						continue;
					}
					var serializedtask = serializedTasks[ind] as JsonObject;
					tasks[ind].progress = serializedtask.Get<int>("p", 0);
				}
			}

			state = QuestState.Active;
		}

		/// <summary>
		/// Writes id, ow when set, and one p per task in list order, which Deserialize relies on to
		/// match tasks by index. Unlike the base method, this one does not clear changed.
		/// </summary>
		public override JsonObject Serialize()
		{
			if (serialized == null || changed)
			{
				JsonObject serialized = new JsonObject();
				var serTasks          = new JsonArray();
				serialized.Add("id", ID);
				if (this.OwnerID >= 0)
					serialized.Add("ow", OwnerID);
				foreach(var task in tasks)
				{
					JsonObject taskser = new JsonObject();
					taskser.Add("p", task.progress);
					serTasks.Add(taskser);
				}
				serialized.Add("task", serTasks);
				this.serialized = serialized;
			}
			return serialized;
		}
	}

	public static class _QuestHelper
	{
		/// <summary>
		/// Fills the array back to front, but each index matches its task's position in the list.
		/// </summary>
		public static Item[] ToItems(this IList<QuestTask> _tasks)
		{
			var items = new Item[_tasks.Count];

			for (int i = _tasks.Count - 1; i >= 0; --i)
			{
				items[i] = _tasks[i].Item;
			}
			return items;

		}
		public static Item[] ToItems(this IList<QuestReward> _tasks)
		{
			var items = new Item[_tasks.Count];

			for (int i = _tasks.Count - 1; i >= 0; --i)
			{
				items[i] = _tasks[i].Item;
			}
			return items;

		}

		/// <summary>
		/// A null _player falls back to Player.Current. If the costs can be removed but the rewards
		/// don't fit, the storage-extension UI is shown and nothing is exchanged. Otherwise the
		/// call goes straight to Payment.Pay, and its success callback adds the rewards with
		/// NoCheck and then runs _onSuccess.
		/// </summary>
		public static void TryExchangeItems(this QuestInfo _quest, StatisticTag _tag, Action _onSuccess, Player _player, GameObject _target, ProcessMethod _method = ProcessMethod.Reject)
		{
			if (_player == null)
				_player = Player.Current;

			Item[] costs = ToItems(_quest.tasks);
			Item[] rews = ToItems(_quest.rewards);

			if (_player.Items.CanRemoveItems(costs, 1) && !_player.Items.CanAddItems(rews, _method))
			{
				UIExtendStorageInterface.Show();
				return;
			}

			Payment.Pay(costs, _tag, () =>
													   {
														  _player.Items.AddItems(rews, _target, _tag, ProcessMethod.NoCheck);
														  _onSuccess.Execute();
													   }, 
												default(Payment.EventHandler), 
												_target
											);
		}
	}

	/// <summary>
	/// Every field is a byte, so itemID, weight and Count are limited to 0..255.
	/// </summary>
	[Serializable]
	public class QuestRewardWeight
	{
		public QuestRewardType type;
		public byte            itemID;
		public byte            weight;
		public byte            Count = 1;
	}
}
