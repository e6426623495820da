/*
 * A spawned collectable of a prefab group. Init stores its group, entry, area and spawn bounds and
 * raises OnSpawn; a tap while clickable calls Collect, which lets ClickerManager.DoClick accept or
 * refuse the click before the collected events fire. Enabled instances are kept in the static
 * Existing list, which the manager scans to find a group's objects.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using UnityEngine.EventSystems;


public class ClickerObject : ClickerObjectBase, IEventSystemHandler, IClickable
{
	public static readonly List<ClickerObject> Existing = new List<ClickerObject>(20);

	public bool ClickableForOtherPlayer;

	public ClickerManager.PrefabGroup Group { get; private set; }

	public ClickerManager.ClickerObjectInfo Info { get; private set; }

	public ClickerArea Area { get; private set; }

	public UnityEngine.Bounds SpawnArea { get; private set; }

	public void Init(ClickerManager.PrefabGroup _group, ClickerManager.ClickerObjectInfo _info, ClickerArea _area, UnityEngine.Bounds _spawnBox)
	{
		Group = _group;
		Info = _info;
		Area = _area;
		SpawnArea = _spawnBox;
		OnInit();
		OnSpawn.Execute(this);
	}

	/// <summary>
	/// Refused when the active player is not the current one, unless ClickableForOtherPlayer;
	/// objects without a group skip the manager and are always collected.
	/// </summary>
	public bool Collect()
	{
		if (false == ClickableForOtherPlayer && false == Player.Active.IsCurrent())
		{
			return false;
		}

		if (null != Group)
		{
			if (!ClickerManager.Instance.DoClick(this))
			{
				return false;
			}
		}

		OnCollected();
		OnCollectThis.Execute();
		OnCollect.Execute(this);
		return true;
	}

	public event Action OnDestroyed; 

	public event Action OnCollectThis;

	public void OnTap()
	{
		if (IsClickable)
		{
			Collect();
		}
	}

	public static event Action<ClickerObject> OnSpawn;

	public static event Action<ClickerObject> OnCollect;

	protected virtual void OnEnable()
	{
		Existing.Add(this);
	}

	/// <summary>
	/// Handlers are cleared after firing so they do not run again when the object is enabled and
	/// disabled later.
	/// </summary>
	protected virtual void OnDisable()
	{
		Existing.Remove(this);

		OnDestroyed.Execute();
		OnDestroyed = null;
	}
}
