using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;

/// <summary>
/// Делает станцию выдачи доступной для пользователя
/// </summary>
public class TutorialActionStartDeliveryStation : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Misc/StartDelivery";

	/// <summary>
	/// Действие старта
	/// </summary>
	protected override void Begin()
	{
		// If the helicopter is not loaded yet, wait for OnLoaded. End unsubscribes, so a load
		// after End does not start the station.
		if (!Helicopter.Loaded)
		{
			Helicopter.OnLoaded += Init;
		}
		else
		{
			Init();
		}
	}

	/// <summary>
	/// Действие завершения
	/// </summary>
	protected override void End()
	{
		Helicopter.OnLoaded -= Init;
	}

	/// <summary>
	/// Инициализация
	/// </summary>
	void Init()
	{
		StartCoroutine(StartStation());
	}

    /// <summary>
    /// Выводит станцию выдачи
    /// </summary>
    /// <returns>Ветка корутины</returns>
    IEnumerator StartStation()
	{
		EntityDelivery delivery = Player.Current.Entities.GetEntity<EntityDelivery>();

		// Complete is handed to ForceStart, so the action finishes through the delivery callback
		// and not in this coroutine.
		delivery.ForceStart( Complete );

		// Что бы явно не было моргания
		yield return new WaitForSeconds(1);

		// Доступ для туториала
		Owner.UITargets.Add(delivery.Vehicle.gameObject);
		GameCamera.UpdateRestrictions();
		GameCamera.instance.Follow(delivery.Vehicle.transform);
	}
}
