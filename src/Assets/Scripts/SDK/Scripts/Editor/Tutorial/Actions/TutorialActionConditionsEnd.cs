using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// While enabled, every start of the owning tutorial marks that tutorial weak.
/// </summary>
public class TutorialActionConditionsEnd : TutorialAction
{
	public const string Name = "Misc/ConditionsEnd";


	private void OnEnable()
	{
		Tutorials.OnBegin += OnBegin;
	}

	private void OnDisable()
	{
		Tutorials.OnBegin -= OnBegin;
	}

	/// <summary>
	/// Включаем "слабость" при запуске нашего обучения; отключает её само действие.
	/// </summary>
	private void OnBegin(Tutorial _tutorial, int _i)
	{
		//Если это мы - включаем
		if (ReferenceEquals(_tutorial, Owner))
		{
			_tutorial.IsWeak = true;
		}
	}

	/// <summary>
	/// Clears the weak flag set in OnBegin, then completes at once without waiting.
	/// </summary>
	protected override void Begin()
	{
		Tutorial tMe = Owner as Tutorial;
		if (tMe != null)
		{
			tMe.IsWeak = false;
		}

		Complete();
	}
}
