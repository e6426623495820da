using Mimenia.SDK.Tutorial;
using System;
using UnityEngine;

public class TutorialConditionVehicleAvailable : TutorialCondition
{
	public const string Name = "Conditions/OnVehicleAvailable";

	[TypeSerialisedFilter(typeof(Vehicle), false)]
	public TypeSerialized VehicleType;

	protected override void Begin()
	{
		// Only the first existing vehicle of VehicleType is considered.
		Vehicle vehicle = Vehicle.Existing.Find(t => VehicleType.Type.IsInstanceOfType(t));
		if (vehicle != null)//Если машина уже существует..
		{
			//И не доступна - подпишемся к событию возврата
			if (!vehicle.available)
			{
				// A busy vehicle completes the condition when it returns.
				vehicle.onReturn += Complete;
				return;
			}
		}
		else
		{
			//Если он не существует - подпишемся к появлению машины нужного типа.
			Vehicle.OnVehicleEnabled += CheckVehicle;
			return;
		}
		//Iff он уже существует и доступен, то сработаем сразу.
		Complete();
	}

	protected override void End()
	{
		Vehicle.OnVehicleEnabled -= CheckVehicle;
		Vehicle vehicle = Vehicle.Existing.Find(t => VehicleType.Type.IsInstanceOfType(t));
		if (vehicle != null)
		{
			vehicle.onReturn -= Complete;
		}
	}

	private void CheckVehicle(Vehicle _vehicle)
	{
		// IsInstanceOfType lets subclasses of VehicleType match; other vehicles are ignored.
		if (!VehicleType.Type.IsInstanceOfType(_vehicle))
		{
			return;
		}

		//Машина включилась, но недоступна.
		//Ждём её доступности.
		//Если машина ТУТ "не доступна", но по факту доступна - то так тоже работает,
		//т.к. выполняется только событие 1раз, а события "доступа" не вызывается в итоге.
		//То есть можно ТУТ частично считать автономным скриптом, но при этом не просчитать, если OnVehicleEnable не значил доступность ТС.
		if (!_vehicle.available)
		{
			_vehicle.onReturn += Complete;
		}
		//Если же включилась доступная машина, то мы сработали :)
		else
		{
			Complete();
		}
	}
}
