/*
 * Keeps a pool of board quests filled from randomly chosen TaskDatabase generators, and holds
 * rewards until a transport arrives. Once the player is loaded, Update fills ActiveQuests up to
 * MaxTasks and replaces each quest whose timer has passed. Rejecting a quest only sets that timer
 * taskRegenTime seconds ahead, so Update swaps the quest later. Rewards wait in pendingReward;
 * OnTransportArrive shows them on the safe and DropPendingReward grants them. Active quests and
 * rewards are saved under "act" and "rew".
 */
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;


namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// Quests generator for Helicopter Quests
	/// </summary>
	public class QuestManagerBoard : QuestManagerBasic
	{
		public const string NameShort = "pq";
		public const string NameFull = "BoardQuests";

		[SerializeField]
		[Id(typeof(TaskDatabase))]
		private List<int> generators = new List<int>();
		[SerializeField]
		private int initialTasks;
		[SerializeField]
		private List<int> taskUpgrades;
		[SerializeField]
		private int taskRegenTime = 600;
		[SerializeField]
		private Animator safe;
		/// <summary>
		/// DropPendingReward does nothing while this is set, and OnTransportArrive clears it.
		/// </summary>
		private bool pending;
		public List<Item> pendingReward = new List<Item>();

		public override string GetNameShort()
		{
			return NameShort;
		}

		public override string GetNameFull()
		{
			return NameFull;
		}

		public override QuestType GetQuestType()
		{
			return QuestType.Helicopter;
		}
		public int GetTastRegenTime
		{
			get { return taskRegenTime; }
		}

		public override bool isReady
		{
			// Readiness also requires the airplane to be available; its return raises onReady, as
			// wired in Awake.
			get { return Airplane.instance.available && base.isReady; }
		}

		public void OnTransportArrive()
		{
			pending = false;
			if (pendingReward.Count > 0 && safe != null)
			{
				safe.Play("wait");
				onGotReward.Execute();
			}
		}

		public int MaxTasks
		{
			get
			{
				// Example: with initialTasks 2, sorted taskUpgrades [3, 5, 8] and level 6, the
				// result is 2 + 2 = 4. The loop stops at the first level above the player's, which
				// relies on the sort done in Awake.
				if (Mimenia.SDK.Player.Current.level < appearLevel)
					return 0;

				int count = initialTasks;
				for (int i = 0; i < taskUpgrades.Count && taskUpgrades[i] <= Mimenia.SDK.Player.Current.level; i++)
				{
					count++;
				}
				return count;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			taskUpgrades.Sort();
			Airplane.instance.onReturn += () => onReady.Execute();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		private void Update()
		{
			if (!Mimenia.SDK.Player.Current.Loaded)
				return;

			int taskCount = MaxTasks;
			// Only missing slots are filled here; the list is never shortened when MaxTasks drops.
			while (ActiveQuests.Count < taskCount)
			{
				ActiveQuests.Add(GenerateQuest(TaskDatabase.instance[generators[Random.Range(0, generators.Count)]]));
				onQuestNew.Execute(ActiveQuests[ActiveQuests.Count - 1]);
			}

			for (int i = 0; i < ActiveQuests.Count; i++)
			{
				// A time of 0 means no regeneration timer is set.
				if (ActiveQuests[i].time > 0 && ActiveQuests[i].time < Clocks.time)
				{
					ActiveQuests[i] = GenerateQuest(TaskDatabase.instance[generators[Random.Range(0, generators.Count)]]);
					onQuestNew.Execute(ActiveQuests[i]);
				}
			}
		}

		public bool DropPendingReward()
		{
			if (!pending && pendingReward != null && pendingReward.Count > 0)
			{
				Mimenia.SDK.Player.Current.Items.AddItems(pendingReward, null, StatisticTag.QUEST);
				pendingReward.Clear();
				if (safe != null)
					safe.Play("collect");
				onCollect.Execute();
				return true;
			}
			return false;
		}

		public void SpeedUpQuest(QuestInfo quest, int index)
		{
			// The given index is used when the quest is no longer in the list, and that slot is
			// overwritten immediately.
			int i = ActiveQuests.IndexOf(quest) < 0 ? index : ActiveQuests.IndexOf(quest);
			QuestInfo newQuest = GenerateQuest(TaskDatabase.instance[generators[Random.Range(0, generators.Count)]]);
			ActiveQuests[i] = newQuest;
			onQuestNew.Execute(newQuest);
		}

		public override bool tryReject(QuestInfo quest)
		{
			if (!ActiveQuests.Contains(quest))
				return false;

			if (quest is PremadeQuest)
			{
				// A rejected premade is recorded in completePremades.
				completePremades.Add(((PremadeQuest)quest).ComplexID);
			}

			forceReject(quest);
			return true;
		}

		public override void forceReject(QuestInfo quest)
		{
			quest.time = Clocks.time + taskRegenTime;
			onQuestReject.Execute(quest);
		}

		public override EntityBase GetTarget(QuestInfo _quest = null)
		{
			return Player.Entities.GetEntity("Desk_plane");
		}

		#region Serialize
		public override JsonObject Serialize()
		{
			// A null base result is replaced by an empty object.
			JsonObject result = base.Serialize() ?? new JsonObject();
			JsonArray array = new JsonArray();
			foreach (QuestInfo quest in ActiveQuests)
			{
				array.Add(quest.Serialize());
			}
			result.Add("act", array);
			if (pendingReward != null && pendingReward.Count > 0)
			{
				JsonArray itmArray = new JsonArray();
				foreach (Item item in pendingReward)
				{
					itmArray.Add(item.Serialize());
				}
				result.Add("rew", itmArray);
			}
			return result;
		}

		public override void Deserialize(JsonObject _data)
		{
			base.Deserialize(_data);

			JsonArray array = _data.Get<JsonArray>("act");
			if (array != null)
			{
				// Loading stops once the list reaches MaxTasks. Entries LoadQuest cannot rebuild
				// are skipped and do not count.
				int maxCount = MaxTasks;
				foreach (JsonObject quest in array)
				{
					QuestInfo newQuest = LoadQuest(quest);
					if (newQuest == null)
						continue;
					ActiveQuests.Add(newQuest);
					if (ActiveQuests.Count >= maxCount)
						break;
				}
			};

			array = _data.Get<JsonArray>("rew");
			if (array != null)
			{
				foreach (JsonObject item in array)
				{
					pendingReward.Add(new Item(item));
				}
				StartCoroutine(DelayedCall());
			}
		}

		private IEnumerator DelayedCall()
		{
			// Two frames pass before OnTransportArrive plays the safe animation and raises
			// onGotReward for the loaded rewards.
			yield return null;
			yield return null;
			OnTransportArrive();
		}
		#endregion
	}
}
