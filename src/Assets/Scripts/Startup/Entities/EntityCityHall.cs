/*
 * A city hall entity whose map object accepts clicks from other players.
 */
using System;
using UnityEngine;
using Mimenia.SDK.Entities;

[EntityFriendKeepBehaviour]
public class EntityCityHall : EntityBase {
	public static Action OnEnable;

	protected override void Init()
	{
		base.Init();
		this.GetData<ComponentMapObjectData>().AllowOtherPlayerClicks = true;
	}
}
