/*
 * While enabled, listens to the global entity-creation event and gives each new customer whose
 * data matches a configured entry a start point and a path. The start is the entry's own quest
 * point when it is set and non-empty, otherwise the shared PlayerBase. When the object is selected
 * in the editor, it draws a green line from each entry's start to the first point of its path, and
 * then the path itself.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using UnityEngine;

public class CustomerSpawner : MonoBehaviour {
	[Serializable]
	private class UnitPathInfo {
		[Header("NPC")]
		public EntityData Unit;
		[Header("Points")]
		public UnitPath Path;

		[CanBeNull]
		public UnitPath CustomQuestPoint;

		public UnitPathInfo () {
			Path = new UnitPath ();
		}
	}

	public UnitPath PlayerBase;
	[SerializeField]
	private List<UnitPathInfo> Pathes = new List<UnitPathInfo> ();

	/// <summary>
	/// Entities that are not customers, or that have no matching entry, are left without a path.
	/// </summary>
	private void FillData (EntityBase _entity) {
		EntityCustomer mob = _entity as EntityCustomer;

		if ( mob == null ) {
			return;
		}

		UnitPathInfo path = Pathes.Find ((t) => t.Unit == mob.EntityData);

		if ( path == null ) {
			return;
		}
		mob.SetPath(
			path.CustomQuestPoint != null && ! path.CustomQuestPoint.IsEmtpy () ? path.CustomQuestPoint : PlayerBase,
			path.Path);
	}

	/// <summary>
	/// Appends an entry with an empty path for each database customer that lacks one, leaving
	/// existing entries and their settings untouched.
	/// </summary>
	private void AddLackingNPC () {
		List<DatabaseEntry> mobs = EntityDatabase.instance.GetByCategory (EntityCategory.Customer);

		foreach ( EntityData mob in mobs ) {
			if ( Pathes.Find ((t) => t.Unit == mob) != null ) {
				continue;
			}

			UnitPathInfo info = new UnitPathInfo ();

			info.Unit = mob;

			Pathes.Add (info);
		}
	}

	private void OnEnable () {
		EntityBase.OnEntityCreate += FillData;
	}

	/// <summary>
	/// Pairs with OnEnable so a disabled spawner stops handling entity creation.
	/// </summary>
	private void OnDisable () {
		EntityBase.OnEntityCreate -= FillData;
	}

	private void OnDrawGizmosSelected () {
		foreach ( UnitPathInfo path in Pathes ) {
			UnitPathPosition start = (path.CustomQuestPoint != null && ! path.CustomQuestPoint.IsEmtpy ()
					? path.CustomQuestPoint
					: PlayerBase).GetFirst ();

			UnitPathPosition end = path.Path.GetFirst ();

			if ( start != null && end != null ) {
				Gizmos.color = Color.green;
				Gizmos.DrawLine (start.Center, end.Center);
			}

			path.Path.DrawGizmos ();
		}
	}
}
