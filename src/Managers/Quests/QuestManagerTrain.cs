/*
 * Supplies railway quests aimed at the player's railway entity. GenerateQuestMulti builds batches
 * from premades or from the generator, and sets every quest it adds to the railway type.
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
	public class QuestManagerTrain : QuestManagerBasic
	{
		public const string NameShort = "tq";
		public const string NameFull = "TrainQuests";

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
			return QuestType.Railway;
		}

		public override EntityBase GetTarget(QuestInfo _quest = null)
		{
			return Mimenia.SDK.Player.Current.Entities.GetEntity<EntityRailway>();
		}

		public PremadeQuest GotPremade(IList<PremadeQuest> _quests)
		{
			// Returns the first premade in list order that checkAvaliable accepts, or null.
			foreach (PremadeQuest _quest in _quests)
			{
				if (checkAvaliable(_quest))
					return _quest;
			}
			return null;
		}

		public List<QuestInfo> GenerateQuestMulti(TaskData _genData, int _taskCount = 3, bool _usePtemade = true)
		{
			List<QuestInfo> _result = new List<QuestInfo>(_taskCount * 2);
			while (_result.Count < _taskCount)
			{
				// With _usePtemade false, every pass uses the generator.
				QuestInfo _premade = _usePtemade ? GetPremade(_genData) : null;
				if (_premade != null)
				{
					_premade.complex = QuestComplexity.Premade;
					completePremades.Add(((PremadeQuest)_premade).ComplexID);
					_premade.type = QuestType.Railway;
					if (_premade.tasks.Count > 0)
					{
						// Rewards are split evenly across one sub-quest per task, and each
						// sub-quest is owned by _genData. Example: 5 rewards over 2 tasks gives 2
						// each, and reward 4 goes to no sub-quest.
						int _reward = _premade.rewards.Count / _premade.tasks.Count;
						for (int i = 0; i < _premade.tasks.Count; i++)
						{
							QuestInfo _sub = new QuestInfo();
							_sub.tasks.Add(_premade.tasks[i]);
							for (int j = i * _reward; j < Mathf.Min((i + 1) * _reward, _premade.rewards.Count); j++)
							{
								_sub.rewards.Add(_premade.rewards[j]);
							}
							_sub.type = QuestType.Railway;
							_sub.Owner = _genData;
							_result.Add(_sub);
						}
					}
					else
					{
						_result.Add(_premade);
					}
				}
				else
				{
					if (_genData == null)
					{
						// Null is returned instead of the quests gathered so far.
						Debug.LogError("TaskData is null! Can't genereate a quest.");
						return null;
					}
					// Each generated quest is set to the railway type before the batch is
					// appended, and a batch can push the result past _taskCount.
					List<QuestInfo> list = _genData.GenerateMulti();
					foreach (QuestInfo questInfo in list)
					{
						questInfo.type = QuestType.Railway;
					}
					_result.AddRange(list);
				}
			}
			return _result;
		}
	}
}
