using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class TutorialConditionEvent : TutorialCondition
{
	public const string Name = "Conditions/Event";
	public const string Description = "Срабатывает при выполнении события. Результат роли не играет - лишь сам факт выполнения.";

	public TypeSerialized TargetType;
	public string EventName;
	public EventType Type;

	/// <summary>Стоимость. По умолчанию 2, чтобы не заморачиваться насчёт расчётов.</summary>
	public byte Cost = 2;

	List<object> InvokeTargets = new List<object>();

	private EventInfo ev;
	private List<Delegate> dels = new List<Delegate>();
	private List<object> invoked = new List<object>();

	public override int GetCost()
	{
		return Cost;
	}

	protected override void Begin()
	{
		invoked.Clear();
		ev = TargetType.Type.GetEvent(EventName, BindingFlags.Public | (Type == EventType.Static ? BindingFlags.Static : BindingFlags.Instance));
		if(ev == null)
		{
			Debug.LogError("Event not found!");
			Complete();
		}
		else
		{
			if (Type == EventType.Static)
			{
				InvokeTargets.Add(null);
			}
			else if (typeof(EntityBase).IsAssignableFrom(TargetType))//Если TargetType - из EntityBase, и нужно получить объект, к которому можно подписаться
			{
				foreach (var item in Owner.Targets)
				{
					if (item.GetType() == TargetType.Type)
					{
						InvokeTargets.Add(item);
					}
				}
			}
			else if (typeof(iComponentData).IsAssignableFrom(TargetType))///При этом можно указать элемент из Entity с данными. Для этого нужно указать его класс.
			{
				foreach (var item in Owner.Targets)
				{
					var data = item.GetData(TargetType);
					if (data != null)
					{
						InvokeTargets.Add(data);
					}
				}
			}
			//Тут как раз подгружаются сохранения, типо Player, ItemDatabase и прочее.
			else if (typeof(PlayerStored).IsAssignableFrom(TargetType))
			{
				InvokeTargets.Add(Player.Current.GetComponent(TargetType));
			}
			//мы подписываемся к UI
			else
			{
				foreach (var item in Owner.UITargets)
				{
					InvokeTargets.Add(item);
				}
			}

			if (InvokeTargets.Count == 0)
			{
				Complete();
			}
			else
			{
				dels.Clear();
				foreach (var item in InvokeTargets)
				{
					dels.Add(Delegates.Make(ev, () => Invoked(item)));
					ev.AddEventHandler(item, dels[dels.Count - 1]);
				}
			}
		}
	}

	protected override void End()
	{
		for (int i = InvokeTargets.Count - 1; i >= 0; i--)
		{
			ev.RemoveEventHandler(InvokeTargets[i], dels[i]);
		}
	}

	protected void Invoked(object _target)
	{
		invoked.Add(_target);
		if (Type != EventType.AllTargets)
		{
			Complete();
		}
		else if (InvokeTargets.All(invoked.Contains))
		{
			Complete();
		}
	}

	public enum EventType : int
	{
		/// <summary>Статическое событие.</summary>
		Static = 0,
		/// <summary>Выполнится, когда выполнится любая цель.</summary>
		AnyTarget,
		/// <summary>Выполнится, когда выполнится каждая цель.</summary>
		AllTargets
	}
}
