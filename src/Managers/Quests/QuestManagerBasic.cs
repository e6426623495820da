/*
 * Tracks a player's quests: the list of active quests, the complex IDs of finished premade quests
 * (saved and loaded as the "cmp" array), and a per-item total of the items that active tasks ask
 * for. A new quest comes either from a premade list that passes checkAvaliable (the generator's
 * list first, then the manager's own) or from TaskData.Generate. It enters through AddQuest or
 * GetPremade, and both fire onQuestNew. Completing or rejecting a quest removes it from
 * ActiveQuests and fires the matching event. The handlers attached in Awake forward each event to
 * the static global hooks and raise onUpdate, which rebuilds the request totals. Awake allocates
 * requestList, which BeforeDeserialize and RefreshRequestList index.
 */
using System;
using Mimenia.SDK;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using static Mimenia.SDK.Items.PlayerItems;

namespace Mimenia.SDK.Quests
{
	[PlayerStoredOptional]
	public abstract class QuestManagerBasic : PlayerStored, IItemRequester
	{
		/// <summary>
		/// These static hooks are shared by every manager instance; the lambdas added in Awake
		/// raise them with the manager as the first argument.
		/// </summary>
		public static Action<QuestManagerBasic, QuestInfo> OnGlobalQuestNew;
		public static Action<QuestManagerBasic, QuestInfo> OnGlobalQuestComplete;
		public static Action<QuestManagerBasic, QuestInfo> OnGlobalQuestReject;
		public static Action<QuestManagerBasic> OnGlobalUpdate;
		protected Action<QuestInfo> onQuestNew;
		protected Action<QuestInfo> onQuestComplete;
		protected Action<QuestInfo> onQuestReject;
		protected Action            onReady;
		protected Action            onUpdate;
		protected Action            onGotReward;
		protected Action            onCollect;
		/// <summary>
		/// Player level from which quests appear; at a level equal to it, isReady is true and
		/// hideQuests is false.
		/// </summary>
		public int appearLevel = 0;
		public const string NameShort = "qu";
		public const string NameFull = "Quests";

		/// <summary>
		/// Custom accessors over the protected delegate let subclasses invoke onReady directly,
		/// while outside code can only subscribe and unsubscribe.
		/// </summary>
		public event Action OnReady
		{
			add
			{
				onReady += value;
			}

			remove
			{
				if (onReady != null)
					onReady -= value;
			}
		}

		public event Action OnUpdate
		{
			add
			{
				onUpdate += value;
			}

			remove
			{
				if (onUpdate != null)
					onUpdate -= value;
			}
		}

		public event Action OnGotReward
		{
			add
			{
				onGotReward += value;
			}

			remove
			{
				if (onGotReward != null)
					onGotReward -= value;
			}
		}

		public event Action OnCollect
		{
			add
			{
				onCollect += value;
			}

			remove
			{
				if (onCollect != null)
					onCollect -= value;
			}
		}

		public event Action<QuestInfo> OnQuestNew
		{
			add
			{
				onQuestNew += value;
			}

			remove
			{
				if (onQuestNew != null)
					onQuestNew -= value;
			}
		}

		public event Action<QuestInfo> OnQuestComplete
		{
			add
			{
				onQuestComplete += value;
			}

			remove
			{
				if (onQuestComplete != null)
					onQuestComplete -= value;
			}
		}

		public event Action<QuestInfo> OnQuestReject
		{
			add
			{
				onQuestReject += value;
			}

			remove
			{
				if (onQuestReject != null)
					onQuestReject -= value;
			}
		}

		public override string GetNameShort ()
		{
			return NameShort;
		}

		public override string GetNameFull ()
		{
			return NameFull;
		}

		public virtual bool isReady
		{
			get
			{
				return Player.level >= appearLevel;
			}
		}

		public virtual bool hideQuests
		{
			get
			{
				return Player.level < appearLevel;
			}
		}

		public PremadeQuest[] PremadeQuests = new PremadeQuest[0];

		public List<QuestInfo> ActiveQuests = new List<QuestInfo>();
		/// <summary>
		/// Complex IDs of premade quests that were finished or rejected; Serialize writes only this
		/// list, and checkAvaliable reads it to test prerequisites.
		/// </summary>
		protected List<int>    completePremades = new List<int>();

		/// <summary>
		/// Removing the ID lets checkAvaliable offer that premade again; if the ID is listed more
		/// than once, only one entry is removed.
		/// </summary>
		public void ResetCompletionFlag(int _id)
		{
			completePremades.Remove(_id);
		}

		/// <summary>
		/// Appends to completePremades without clearing it, relying on BeforeDeserialize to clear
		/// it first; a missing "cmp" key leaves the list as it is.
		/// </summary>
		public override void Deserialize(JsonObject _data)
		{
			JsonArray serArr = _data.Get<JsonArray>("cmp");
			if (serArr != null)
			{
				foreach(var el in serArr)
					completePremades.Add(el.Cast<int>());
			}
		}

		public void changeMade()
		{

		}

		/// <summary>
		/// Only the completed premade IDs are saved; active quests are not written into this
		/// object.
		/// </summary>
		public override JsonObject Serialize()
		{
			JsonObject serialized = new JsonObject();
			JsonArray complArray = new JsonArray();
			foreach(int ind in completePremades)
				complArray.Add(ind);
			serialized.Add("cmp", complArray);
			return serialized;
		}

		/// <summary>
		/// Also zeroes the item request totals, so that counts from quests that are being discarded
		/// do not carry over.
		/// </summary>
		public override void BeforeDeserialize()
		{
			ActiveQuests.Clear();
			completePremades.Clear();

			for (int i = requestList.Length - 1; i >= 0; --i)
			{
				requestList[i] = 0;
			}
		}

		/// <summary>
		/// The onQuestComplete handler also raises OnCompleteQuestType with the quest's type.
		/// onUpdate first rebuilds the request totals and then notifies global listeners, so those
		/// listeners see up-to-date counts.
		/// </summary>
		protected virtual void Awake()
		{
			onQuestNew += _info =>
						  {
							  OnGlobalQuestNew.Execute(this, _info);
							  onUpdate.Execute();
						  };
			onQuestComplete += _info =>
			                   {
			            		 OnGlobalQuestComplete.Execute(this, _info);
			            		 OnCompleteQuestType.Execute(_info.type);
			            		 onUpdate.Execute();
							   };
			onQuestReject += _info =>
			            	 {
			            		 OnGlobalQuestReject.Execute(this, _info);
			            		 onUpdate.Execute();
			            	 };
			onUpdate += RefreshRequestList;
			onUpdate += ()=>OnGlobalUpdate.Execute(this);
			// Sized so that every item ID from 0 through maxID is a valid index; for example,
			// maxID 40 gives 41 slots.
			requestList = new int[ItemDatabase.instance.maxID + 1];
		}

		private int[] requestList;

		public static Action<QuestType> OnCompleteQuestType;

		/// <summary>
		/// Sums the counts over the tasks of all active quests: two quests that each ask for 3 of
		/// item 7 give requestList[7] == 6.
		/// </summary>
		private void RefreshRequestList()
		{
			for (int i = requestList.Length - 1; i >= 0; --i)
			{
				requestList[i] = 0;
			}
			foreach(QuestInfo active in ActiveQuests)
			{
				foreach(QuestTask task in active.tasks)
				{
					requestList[task.itemID] += task.itemCount;
				}
			}
		}

		public int GetItemRequested(int _itemId)
		{
			return requestList.Get(_itemId);
		}

		protected virtual void OnDestroy()
		{
			
		}

		public PremadeQuest getQuestByID(int id)
		{
			foreach(PremadeQuest quest in PremadeQuests)
			{
				if (quest.ID == id)
					return quest;
			}
			return null;
		}

		/// <summary>
		/// Returns the index in PremadeQuests of the first quest with that ID, or -1 if there is
		/// none.
		/// </summary>
		public int getQuestPos(int id)
		{
			for (int i = 0; i < PremadeQuests.Length; i++)
			{
				if (PremadeQuests[i].ID == id)
					return i;
			}
			return -1;
		}

		public bool IsComplete(PremadeQuest _premadeQuest)
		{
			return this.completePremades.Contains(_premadeQuest.ComplexID);
		}

		/// <summary>
		/// With sendEvent false, the quest is recorded and removed from ActiveQuests without
		/// QuestConnections.SetDone or any event, so the request totals are not rebuilt.
		/// </summary>
		public bool complete(QuestInfo quest, bool sendEvent)
		{
			if (sendEvent)
				return complete(quest);
			else
			{
				if (quest is PremadeQuest)
					completePremades.Add((quest as PremadeQuest).ComplexID);
				ActiveQuests.Remove(quest);
				return true;
			}
		}

		public abstract QuestType GetQuestType();

		public abstract EntityBase GetTarget(QuestInfo _quest = null);

		/// <summary>
		/// The premade ID is recorded before the event fires, so onQuestComplete handlers already
		/// see the quest as complete and no longer active.
		/// </summary>
		public virtual bool complete(QuestInfo quest)
		{
			if (quest is PremadeQuest)
				completePremades.Add((quest as PremadeQuest).ComplexID);
			ActiveQuests.Remove(quest);
			QuestConnections.SetDone(quest);
			onQuestComplete.Execute(quest);
			return true;
		}

		/// <summary>
		/// Only a quest whose ready flag is set can be rejected; a rejected premade is recorded
		/// like a completed one, so checkAvaliable will not offer it again.
		/// </summary>
		public virtual bool tryReject(QuestInfo quest)
		{
			if (!quest.ready)
				return false;

			if (quest is PremadeQuest)
				completePremades.Add((quest as PremadeQuest).ComplexID);

			forceReject(quest);

			return true;
		}

		/// <summary>
		/// Unlike tryReject, this records nothing in completePremades, so a premade that is
		/// force-rejected can be offered again.
		/// </summary>
		public virtual void forceReject(QuestInfo quest)
		{
			ActiveQuests.Remove(quest);
			onQuestReject.Execute(quest);
			QuestConnections.SetDone(quest);
		}

		/// <summary>
		/// Looks the quest up through the TaskData that the complex ID names; if the owner ID is
		/// negative or no such TaskData exists, it matches against this manager's own
		/// PremadeQuests.
		/// </summary>
		public PremadeQuest getPremadeById(int _complexID)
		{
			int ownerID = QuestInfo.GetOwnerID(_complexID);
			if (ownerID >= 0)
			{
				TaskData data = TaskDatabase.instance[ownerID];
				if (data != null)
				{
					int questID = QuestInfo.GetQuestID(_complexID);
					return data.PremadeQuests.Find(t => t.ID == questID);
				}
			}
			foreach (PremadeQuest premade in PremadeQuests)
			{
				if (premade.ID == _complexID)
					return premade;
			}
			return null;
		}

		/// <summary>
		/// The checks run in order: autoSkip, level, already complete, already active. Then each
		/// previous quest of the same owner must be complete, and each required quest must be
		/// playing or complete according to the current player's quest manager.
		/// </summary>
		public bool checkAvaliable(PremadeQuest quest)
		{
			if (
				quest.autoSkip 
				|| Mimenia.SDK.Player.Current.level < quest.levelNeeded
				|| completePremades.Contains(quest.ComplexID)
				|| ActiveQuests.Contains(quest)
				)
			{
				return false;
			}

			foreach(int prevQuest in quest.previousQuests)
			{
				if (!completePremades.Contains(QuestInfo.MakeComplexID(prevQuest, quest.OwnerID)))
					return false;
			}
			foreach(var req in quest.RequiredQuests)
			{
				if (!Mimenia.SDK.Player.Current.Quests.IsPlayingOrComplete(req))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Hands out the first available premade in list order; the PremadeQuest object itself goes
		/// into ActiveQuests with its state changed.
		/// </summary>
		protected QuestInfo GetPremade(IList<PremadeQuest> _quests)
		{
			foreach(var avQuest in _quests)
			{
				if (checkAvaliable(avQuest))
				{
					avQuest.state = QuestState.Active;
					avQuest.complex = QuestComplexity.Premade;
					ActiveQuests.Add(avQuest);
					this.onQuestNew.Execute(avQuest);
					return avQuest;
				}
			}
			return null;
		}

		/// <summary>
		/// The generator's premades come first unless skipPremades is set, and only those get the
		/// generator as their Owner; otherwise, including when genData is null, the manager's own
		/// list is used.
		/// </summary>
		protected virtual QuestInfo GetPremade(TaskData genData)
		{
			if (genData != null && !genData.skipPremades)
			{
				QuestInfo quest = GetPremade(genData.PremadeQuests);
				if (quest != null)
				{
					quest.Owner = genData;
					return quest;
				}
			}

			return GetPremade(PremadeQuests);
		}

		private bool GotPremade(IList<PremadeQuest> _quests)
		{
			foreach(var avQuest in _quests)
			{
				if (checkAvaliable(avQuest))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Tests the same sources as GetPremade(TaskData) without changing any state; _genData must
		/// not be null, and _generatorOnly limits the test to the generator's list.
		/// </summary>
		public bool GotPremade(TaskData _genData, bool _generatorOnly = false)
		{
			return 
				(!_genData.skipPremades && GotPremade(_genData.PremadeQuests)
				|| (!_generatorOnly && GotPremade(PremadeQuests)));
		}

		/// <summary>
		/// A premade takes priority; otherwise the generator builds a quest, which is stamped with
		/// this manager's quest type. For a premade, AddQuest returns early because GetPremade
		/// already made it active, so onQuestNew fires only once.
		/// </summary>
		public virtual QuestInfo GenerateQuest(TaskData _genData)
		{
			QuestInfo quest = GetPremade(_genData);

			if (quest != null)
				quest.complex = QuestComplexity.Premade;
			else
			{
				if (_genData == null)
				{
					UnityEngine.Debug.LogError("TaskData is null! Can't genereate a quest.");
					return null;
				}
				quest = _genData.Generate();
				quest.type = GetQuestType();
			}

			AddQuest(quest);
			return quest;
		}

		/// <summary>
		/// Adding a quest that is already active is ignored, so a repeated add does not fire
		/// onQuestNew again.
		/// </summary>
		public virtual void AddQuest(QuestInfo _info)
		{
			if (this.ActiveQuests.Contains(_info))
				return;

			_info.state = QuestState.Active;
			this.ActiveQuests.Add(_info);
			this.onQuestNew.Execute(_info);
		}

		/// <summary>
		/// Returns the first active quest, in list order, that has a task for this item's ID.
		/// </summary>
		public QuestInfo FindQuest(ItemData _item)
		{
			foreach(QuestInfo info in ActiveQuests)
			{
				foreach(QuestTask task in info.tasks)
				{
					if (task.itemID == _item.id)
						return info;
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike getPremadeById, this has no fallback to the manager's own list.
		/// </summary>
		public PremadeQuest GetPremadeById(int _complexID)
		{
			int ownerID = QuestInfo.GetOwnerID(_complexID);
			if (ownerID >= 0)
			{
				TaskData data = TaskDatabase.instance[ownerID];
				if (data != null)
				{
					int questID = QuestInfo.GetQuestID(_complexID);
					return data.PremadeQuests.Find(t => t.ID == questID);
				}
			}
			return null;
		}

		/// <summary>
		/// An "id" of 0 or more marks a premade, which is looked up with owner "ow" (defaulting to
		/// -1); otherwise a new QuestInfo is created. The saved data is then applied over it, and
		/// only a quest that is not complete becomes active, though it is returned either way.
		/// </summary>
		public virtual QuestInfo LoadQuest(JsonObject _questData)
		{
			QuestInfo info;
			var id = _questData.Get<int>("id", -1);

			if (id >= 0)
			{
				info = GetPremadeById(QuestInfo.MakeComplexID(id, _questData.Get<int>("ow", -1)));

				if (info == null)
				{
					UnityEngine.Debug.LogError("Premade quest not found");
					return null;
				}
			}
			else
			{
				info    = new QuestInfo();
			}
			info.Deserialize(_questData);

			if (info.state != QuestState.Complete)
				AddQuest(info);

			return info;
		}
	}
}
