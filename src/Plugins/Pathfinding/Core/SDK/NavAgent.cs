/*
 * Moves a GameObject through a queue of waypoints, one pathfinding route per waypoint. MoveToPoint
 * fills the queue and starts ConstructPathRoutine, which waits for Map.IsReady. ConstructPath then
 * dequeues one waypoint and asks the Seeker for a route from the current position. The Seeker's
 * callback stores the route and starts MoveRoutine, which does not move the transform itself: each
 * frame it raises onMove with the next node, and the listener must do the moving. The flags moving
 * and constructingPath describe the current phase, and Stop clears both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class NavAgent : MonoBehaviour {
	private Queue<Vector3> waypoints;
	/// <summary>
	/// constructingPath is true from ConstructPathRoutine until the Seeker callback accepts a
	/// route; moving is true while MoveRoutine walks a route.
	/// </summary>
	private bool moving, constructingPath;
	private Vector3[] path;
	private Seeker seek;
	public DirectionEventHandler onMove;
	public EventHandler onStop;

	[NonSerialized]
	public bool WaitForGateCheck;

	private void Awake() {
		seek = gameObject.GetComponent<Seeker>();
		if (seek == null) seek = gameObject.AddComponent<Seeker>();
		MonoModifier module = gameObject.GetComponent<MonoModifier>();
		if (module != null) {
			seek.RegisterModifier(module);
		}
	}

	public bool IsMoving() {
		return moving || constructingPath;
	}

	private void OnEnable() {}

	private void OnDisable() {
		moving = false;
		constructingPath = false;
	}

	private void Refresh(EntityBuilder _entityBuilder, bool _b) {
		if (_b && moving) {
			ConstructPath();
		}
	}

	/// <summary>
	/// Returns false for an empty call, or for a single point closer than about 0.71 units (squared
	/// distance below 0.5). For example, a point 0.6 units away gives 0.36, so the agent stops
	/// instead.
	/// </summary>
	public bool MoveToPoint(params Vector3[] _points) {
		if (_points.Length == 0) {
			return false;
		}

		if (_points.Length <= 1) {
			Vector3 dir = _points.Last(new Vector3()) - transform.position;
			if (dir.sqrMagnitude < 0.5f) {
				Stop();
				return false;
			}
		}

		waypoints = new Queue<Vector3>(_points);
		
		// If a route is still being built, the new queue is kept, but the agent stops and reports
		// false.
		if (constructingPath) {
			Stop();
			return false;
		}

		// Stopping by name ensures only one ConstructPathRoutine runs; Unity can only start a
		// coroutine while the object is active in the hierarchy.
		StopCoroutine(nameof(ConstructPathRoutine));
		if (gameObject.activeInHierarchy) {
			StartCoroutine(nameof(ConstructPathRoutine));
		}

		return true;
	}

	private IEnumerator ConstructPathRoutine() {
		constructingPath = true;

		while (!Map.IsReady) {
			yield return null;
		}

		ConstructPath();
	}

	private void ConstructPath() {
		if (waypoints.Count == 0) {
			Stop();
			return;
		}

		constructingPath = true;
		seek.StartPath(transform.position, waypoints.Dequeue(), p => {
			// Stop clears constructingPath, so a route arriving after Stop is dropped.
			if (!constructingPath) {
				return;
			}

			// Unity's overloaded equality catches a component destroyed before the callback ran.
			if (this == null) {
				return;
			}

			// A walk still in progress is ended first, which also raises onStop.
			if (moving) {
				Stop();
			}

			path = p.vectorPath.ToArray();
			constructingPath = false;
			OnPathCalculated();

			if (gameObject.activeSelf) {
				StartCoroutine(MoveRoutine(path));
			}
		});
	}

	public void OnPathCalculated() {}

	protected IEnumerator MoveRoutine(Vector3[] _path) {
		if (_path.Length == 0) {
			yield return null;
			Stop();
			yield break;
		}

		moving = true;
		int lastIndex = _path.Length - 1;
		Transform trans = transform;
		int currentPathIndex = 0;
		// The first target is index 1 (index 0 for a one-point route), with its height set to 0.
		Vector3 nextNode = _path[Mathf.Min(lastIndex, currentPathIndex + 1)].SetY(0f);
		while (moving) {
			// At the last node it waits one frame, then either builds the route to the next queued
			// waypoint or stops.
			if (currentPathIndex == lastIndex) {
				yield return null;
				if (waypoints.Count > 0) {
					moving = false;
					ConstructPath();
					yield break;
				}

				Stop();
				yield break;
			}

			onMove?.Invoke(nextNode);

			// A squared distance of 0.001 means arriving within about 0.03 units.
			if ((trans.position - nextNode).sqrMagnitude < 0.001f) {
				++currentPathIndex;
				nextNode = _path[Mathf.Min(lastIndex, currentPathIndex + 1)];
			}

			yield return null;
		}
	}

	/// <summary>
	/// StopAllCoroutines also ends any running MoveRoutine; onStop fires only when a walk was in
	/// progress.
	/// </summary>
	public void Stop() {
		seek.ReleaseClaimedPath();
		StopAllCoroutines();

		constructingPath = false;
		if(!moving) { return; }
		moving = false;

		onStop?.Invoke();
	}

	private void OnDrawGizmos() {
		if (path == null || path.Length == 0) {
			return;
		}

		Gizmos.color = Color.white;
		for (int p = 0; p < path.Length - 1; p++) {
			Gizmos.DrawLine(path[p], path[p + 1]);
		}

		Gizmos.color = Color.red;
		Gizmos.DrawSphere(transform.position, 0.1f);
		Gizmos.DrawCube(path[Mathf.Max(path.Length - 1, 0)], new Vector3(0.1f, 1f, 0.1f));
	}

	public delegate void DirectionEventHandler(Vector3 point);

	public delegate void EventHandler();
}
