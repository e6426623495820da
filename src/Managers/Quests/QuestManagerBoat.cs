/*
 * Supplies railway-type quests aimed at the player's port. GenerateQuestMulti builds batches from
 * premade quests when GetPremade returns one, and otherwise from the generator.
 */
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Entities;

namespace Mimenia.SDK.Quests
{
	public class QuestManagerBoat : QuestManagerBasic
	{
		public const string NameShort = "bq";
		public const string NameFull = "BoatQuests";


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
			return Mimenia.SDK.Player.Current.Entities.GetEntity<EntityPort>();
		}

		public List<QuestInfo> GenerateQuestMulti(TaskData _genData, int _taskCount = 3)
		{
			List<QuestInfo> _result = new List<QuestInfo>(_taskCount * 2);
			QuestInfo _premade = new QuestInfo();
			// Each pass adds a whole batch, so the result can exceed _taskCount.
			while (_result.Count < _taskCount)
			{
				_premade = GetPremade(_genData);
				if (_premade != null)
				{
					_premade.complex = QuestComplexity.Premade;
					// The premade is marked as used before it is split.
					completePremades.Add(((PremadeQuest)_premade).ComplexID);
					if (_premade.tasks.Count > 0)
					{
						// Rewards are split evenly, giving one sub-quest per task. Example: 7
						// rewards over 3 tasks gives 2 each (indices 0-1, 2-3 and 4-5), and reward
						// 6 goes to no sub-quest.
						int _reward = _premade.rewards.Count / _premade.tasks.Count;
						for (int i = 0; i < _premade.tasks.Count; i++)
						{
							QuestInfo _sub = new QuestInfo();
							_sub.tasks.Add(_premade.tasks[i]);
							for (int j = i * _reward; j < Mathf.Min((i + 1) * _reward, _premade.rewards.Count); j++)
							{
								_sub.rewards.Add(_premade.rewards[j]);
							}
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
						Debug.LogError("TaskData is null! Can't genereate a quest.");
						// Null is returned instead of the quests gathered so far.
						return null;
					}
					_result.AddRange(_genData.GenerateMulti());
				}
			}
			return _result;
		}
	}
}
