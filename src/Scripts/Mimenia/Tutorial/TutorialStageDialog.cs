using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using System;

namespace Mimenia.SDK.Tutorial
{
	/// <summary>
	/// Смена диалогов
	/// </summary>
	[Serializable]
	public class TutorialStageDialog : Mimenia.SDK.Tutorial.TutorialAction
	{
		public const string Name = "Windows/Dialog";
		public const string Description = "Отображает диалоговое окно.";

		/// <summary>
		/// Текст сообщения
		/// </summary>
		public StringLocale Text = new StringLocale(string.Empty);

		/// <summary>
		/// Если задано, то кнопка Продолжить будет скрыта, туториал сразу перейдет к следующему шагу, и окно останется открытым
		/// </summary>
		[Tooltip("Если задано, то кнопка Продолжить будет скрыта, туториал сразу перейдет к следующему шагу, и окно останется открытым")]
		public bool HideNextButton;

		/// <summary>
		/// Не ждать пока пользователь нажмёт на кнопку - сразу переходить к следующему этапу. Кнопка остается только чтобы закрыть окно.
		/// </summary>
		[Tooltip("Не ждать пока пользователь нажмёт на кнопку - сразу переходить к следующему этапу. Кнопка остается только чтобы закрыть окно.")]
		public bool DoNotWait;

		/// <summary>
		/// Позиция окна диалога на экране
		/// </summary>
		[Tooltip("Позиция окна диалога на экране")]
		public UITutorialInterface.TutorialPosition Position = UITutorialInterface.TutorialPosition.OverHead;

		/// <summary>
		/// Закрывает окно на клик в любое место, а не только кнопку далее
		/// </summary>
		[Tooltip("Закрывает окно на клик в любое место, а не только кнопку далее")]
		public bool CloseOnAnyClick;

		/// <summary>
		/// Если истина - персонаж всегда будет отображаться в интерфейсе, даже если он есть на карте
		/// </summary>
		[Tooltip("Если истина - персонаж всегда будет отображаться в интерфейсе, даже если он есть на карте")]
		public bool ForceUISpeaker;

		/// <summary>
		/// Модель говорящего
		/// </summary>
		[HideInInspector]
		public GameObject SpeakerObject;

		protected override string Autoname()
		{
			return _StringLocale.IsAssigned(Text) ? "Dialog: " + Text.Tag : base.Autoname();
		}

		public override int GetCost()
		{
			// Only dialogs that wait for a click cost 1. Dialogs with a hidden button or DoNotWait
			// cost 0.
			return HideNextButton || DoNotWait ? 0 : 1;
		}

		protected override void Begin()
		{
			// With ForceUISpeaker the map speaker is never looked up, so speaker stays null.
			EntityBase speaker = ForceUISpeaker ? null : BubbleDialog.GetTarget(Owner.Targets.First(), SpeakerObject);

			UITutorialInterface.TutorialPosition position = Position;
			// OverHead needs a map speaker, so a forced UI speaker falls back to TopLeft.
			if (ForceUISpeaker && position == UITutorialInterface.TutorialPosition.OverHead)
			{
				position = UITutorialInterface.TutorialPosition.TopLeft;
			}

			if (position == UITutorialInterface.TutorialPosition.OverHead)
			{
				// The interface panel is hidden first, so it and the bubble are not both shown.
				UITutorialInterface.Hide(true);

				// Any open window also moves the dialog to the TopLeft panel instead of a bubble.
				if (GUIManager.Instance.AnyWindowsOpened(true, true))
				{
					position = UITutorialInterface.TutorialPosition.TopLeft;
				}
				else
				{
					if (speaker != null)
					{
						// With DoNotWait no callback is passed and Complete runs at once, leaving
						// the bubble open.
						BubbleDialog wnd = BubbleDialog.Show(speaker, Root, Text, CloseOnAnyClick, !HideNextButton, DoNotWait ? null : (Action)OnNext);

						// The camera is opened for the bubble. End releases it through Disallow.
						GameCamera.Allow(this, GameCamera.Restrictions.None, null, wnd.gameObject);

						if (DoNotWait)
						{
							Complete();
						}
						return;
					}
					else
					{
						// No speaker on the map: fall back to the panel.
						position = UITutorialInterface.TutorialPosition.TopLeft;
					}
				}
			}

			// Закрывает если было открыто
			BubbleDialog.Hide(Root);

			// HideNextButton maps to TriLogic.No. The speaker entity takes priority over
			// SpeakerObject.
			UITutorialInterface.Show(Text, DoNotWait ? (Action)null : OnNext,
				position, HideNextButton ? TriLogic.No : TriLogic.Yes, speaker ?? (UnityEngine.Object)SpeakerObject,
				CloseOnAnyClick);

			GameCamera.Allow(this, GameCamera.Restrictions.None, null, GUIManager.Instance.GetWindow<UITutorialInterface>().gameObject);

			if (DoNotWait)
			{
				Complete();
			}
		}

		/// <summary>
		/// Нажатие кнопки следующий
		/// </summary>
		private void OnNext()
		{
			Complete();
		}

		protected override void End()
		{
			// Releases the camera allowance set by either branch of Begin.
			GameCamera.Disallow(this);
		}
	}
}
