using System;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
	/// <summary>
	/// Построенный на условиях класс обучения.
	/// </summary>
	[Serializable, ExecuteInEditMode]
	public sealed class Tutorial : TutorialBase
	{
		/// <summary>
		/// Метод автозапуска.
		/// </summary>
		[SerializeField, Tooltip("Если true, то будет автоматически запущен при загрузке профиля игрока.")]
		private AutoStartType AutoStart = AutoStartType.None;

		public string SavegameKey = string.Empty;

		public override bool IsWeak
		{
			set
			{
				// The count changes only while running and only on a real change. Weak takes one
				// off, strong adds it back, so toggling returns it to where it was.
				if (isWeak != value && Tutorials.IsPlaying(this))
				{
					if(value)///Если стало "Слабым", то сажаем playcount на 1 меньше
					{
						Tutorials.PlayeCountSet(this, Tutorials.PlayCount(this) - 1);
					}
					else//Иначе на +1
					{
						Tutorials.PlayeCountSet(this, Tutorials.PlayCount(this) + 1);
					}
				}
				base.IsWeak = value;
			}
		}

		public override bool IsPlaying()
		{
			// Also counts as playing when Tutorials marks it playing, not only through the base
			// state.
			return base.IsPlaying() || Tutorials.IsPlaying(this);
		}

		protected override void OnBegin()
		{
			Tutorials.Begin(this);
			base.OnBegin();
		}

		protected override void OnStop()
		{
			Tutorials.Stop(this);
			base.OnStop();
		}

		protected override void OnEnable()
		{
			Player.OnAfterLoaded += OnLoad;
			base.OnEnable();
		}

		private void OnDisable()
		{
			Player.OnAfterLoaded -= OnLoad;
		}

		public void TryBegin()
		{
			// A manual start goes through the autostart rules, so AutoStart None never begins
			// here.
			if (!IsPlaying())
			{
				OnLoad(Player.Current, false);
			}
		}

		private void OnLoad(Player _player, bool _isFirstLoad)
		{
			if (_player.IsCurrent())
			{
				// Once starts only while the saved play count is 0.
				if ((AutoStart == AutoStartType.EveryTime) || (AutoStart == AutoStartType.Once && Tutorials.PlayCount(this) == default(int)))
				{
					Begin();
				}
			}
		}

		private enum AutoStartType : int
		{
			/// <summary>
			/// Не запускается самостоятельно.
			/// </summary>
			None,
			/// <summary>
			/// Запускается всегда, когда загружается данный игрок.
			/// </summary>
			EveryTime,
			/// <summary>
			/// Запускается только один раз в жизни.
			/// </summary>
			Once
		}
	}
}
