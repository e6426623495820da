using System;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
	public class TutorialConditionPlayCount : TutorialCondition
	{
		public const string Name = "Conditions/TutorialPlayCount";
		public Tutorial Target;
		/// <summary>
		/// Copied from Target.SavegameKey in OnValidate; Begin and OnTutorial use only this string.
		/// </summary>
		[SerializeField] private string tutorialTag;

		public ConditionType Type;
		public short Count;

		protected override void Begin()
		{
			//Если обучение не запущено и условие выполнено...
			if (!Tutorials.IsPlaying(tutorialTag) && CheckCondition(Tutorials.PlayCount(tutorialTag)))
			{
				//Выполняем его!
				Complete();
			}
			else
			{
				//Иначе ждём завершения обучения.
				Tutorials.OnEnd += OnTutorial;
			}
		}

		protected override void End()
		{
			Tutorials.OnEnd -= OnTutorial;
		}

		/// <summary>
		/// Count is used only by ExactValue, MoreThan and LessThan. E.g. MoreThan with Count 2
		/// needs 3 or more plays.
		/// </summary>
		private bool CheckCondition(int _playCount)
		{
			bool r = false;
			switch (Type)
			{
				case ConditionType.NotPlayed:
					r = _playCount == 0;
					break;
				case ConditionType.Played:
					r = _playCount > 0;
					break;
				case ConditionType.ExactValue:
					r = _playCount == Count;
					break;
				case ConditionType.MoreThan:
					r = _playCount > Count;
					break;
				case ConditionType.LessThan:
					r = _playCount < Count;
					break;
			}
			return r;
		}

		private void OnTutorial(Tutorial _tutorial, int _i)
		{
			// _i is taken as the play count of the tutorial that ended.
			if (_tutorial.SavegameKey == tutorialTag && CheckCondition(_i))
			{
				Complete();
			}
		}

		private void OnValidate()
		{
			if (Target != null)
			{
				tutorialTag = Target.SavegameKey;
			}
		}

		public enum ConditionType : int
		{
			/// <summary>
			/// Когда обучение ни разу не проходилось.
			/// </summary>
			NotPlayed,
			/// <summary>
			/// Когда обучение проходилось хотя бы раз.
			/// </summary>
			Played,
			/// <summary>
			/// Когда обучение пройдено определённое количество раз.
			/// </summary>
			ExactValue,
			/// <summary>
			/// Когда обучение пройдено больше раз, чем нужно.
			/// </summary>
			MoreThan,
			/// <summary>
			/// Когда обучение пройдено меньше раз, чем нужно.
			/// </summary>
			LessThan
		}
	}
}
