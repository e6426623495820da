/*
 * A citizen quest manager that exposes two player-level expressions and chooses which citizen a
 * quest points to.
 */
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Entities;

namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// Mob quest generator
	/// </summary>
	public class QuestManagerCitizen : QuestManagerBasic
	{
		public const string NameShort = "cq";
		public const string NameFull = "CitizenQuests";

		[Tooltip("Время ожидания между генерацией квестов для мобов")]
		[ExpressionArgument("L", 1, "Уровень игрока.")]
		public Expression QuestWaitTime = new Expression("60 + L * 5");

		[Tooltip("Количество квестов, которые попросит Элвис перед запуском фестиваля")]
		[ExpressionArgument("L", 1, "Уровень игрока.")]
		public Expression ElvisFestRequirement = new Expression("5 + L");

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
			return QuestType.Citizen;
		}

		/// <summary>
		/// The empty override means the base OnDestroy is not run.
		/// </summary>
		protected override void OnDestroy()
		{
		}

		public override EntityBase GetTarget(QuestInfo _quest = null)
		{
			List<EntityCitizen> _citizens = Mimenia.SDK.Player.Current.Entities.GetEntities<EntityCitizen>();
			// The citizen already holding the given quest is preferred. Otherwise the target is a
			// random citizen waiting for a quest, or any random citizen when none is waiting.
			if (_quest != null)
			{
				foreach (EntityCitizen _citizen in _citizens)
				{
					if (_citizen.Quest == _quest)
						return _citizen;
				}
			}
			_citizens.RemoveAll(t => !t.IsWaitingForQuest);
			return _citizens.Count > 0
				? _citizens.GetRandom()
				: Mimenia.SDK.Player.Current.Entities.GetEntities<EntityCitizen>().GetRandom();
		}
	}
}
