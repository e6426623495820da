/*
 * Completes once the port sends a ship, and records that in "d" so a reloaded quest finishes
 * immediately. OnStart looks up the port entity and completes at once if the quest is already done
 * or no port exists. Otherwise it listens to OnShipSend until OnEnd removes the handler.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class QuestLogicLoadShip : QuestLogic
{
	public const string Name = "Quests/LoadShip";
	public const string Description = "Полностью загрузить корабль и отправить его";

	bool done;
	EntityPort port;

	protected override void OnStart()
	{
		port = Player.Current.Entities.GetEntity<EntityPort>();
		if (done || port == null)
		{
			Complete();
			return;
		}

		port.OnShipSend += OnFullLoad;
	}

	void OnFullLoad()
	{
		done = true;
		Complete();
	}

	protected override void OnEnd()
	{
		// Guarded because port is null when the scene has no port entity.
		if (port != null)
		{
			port.OnShipSend -= OnFullLoad;
		}
	}

	public override JsonObject Serialize()
	{
		JsonObject data = base.Serialize();
		data["d"] = done;

		return data;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		done = _data.Get("d", false);
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this, Language.Get("QuestLoadShip"), Language.Get("QuestLoadShip_hint"), done);
	}

	public override void Show()
	{
		ShowObject(Player.Current.Entities.GetEntity("Desk_ship"), false);
	}
}
