/*
 * Waits for a click on any owner target that has map-object data. Begin frees the camera toward
 * the targets and subscribes the first-select or second-select handler according to HighPriority.
 * End releases the camera and removes the same handler from each stored data, so HighPriority must
 * not change between Begin and End.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
	public class TutorialStageClickEntity : TutorialCondition
	{
		[Tooltip("Если установить галочку, то нажатие будет срабатывать при любом клике. Если оставить false, то только при клике, который открывает интерфейс.")]
		public bool HighPriority = false;

		private List<ComponentMapObjectData> SubscribedTo;

		public const string Name = "Conditions/OnEntityClick";
		public const string Description = "Ждёт нажатия на любую из целей.";

		protected override void Begin()
		{
			// Without targets it completes and subscribes nothing; End still calls Disallow and
			// tolerates the null list.
			if (Owner.Targets.Count == 0)
			{
				Complete();
				return;
			}
			SubscribedTo = new List<ComponentMapObjectData>();

			//Тутоаильные окна НЕ должны быть ограничены клавишами камеры.
			GameCamera.Allow(this, GameCamera.Restrictions.None, Owner.Targets, null);

			foreach (var item in Owner.Targets)
			{
				ComponentMapObjectData map = item.GetData<ComponentMapObjectData>();
				if (map == null)
					continue;
				SubscribedTo.Add(map);
				if (HighPriority)
				{
					map.OnSelectFirst += OnFirstSelect;
				}
				else
				{
					map.OnSelectSecond += OnSelect;
				}
			}
		}

		protected override void End()
		{
			GameCamera.Disallow(this);

			if (SubscribedTo != null)
			{
				foreach (var item in SubscribedTo)
				{
					if (HighPriority)
					{
						item.OnSelectFirst -= OnFirstSelect;
					}
					else
					{
						item.OnSelectSecond -= OnSelect;
					}
				}
			}
			SubscribedTo = null;
		}

		private bool OnFirstSelect(bool _b)
		{
			Complete();
			// Hands back the flag it was given unchanged.
			return _b;
		}

		private void OnSelect(bool _b)
		{
			Complete();
		}
	}
}
