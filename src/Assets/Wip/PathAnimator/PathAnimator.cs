/*
 * Grows one road into another in steps. OnValidate, in the editor and outside play mode, splits
 * Target's initial points into Steps. It starts from those lying on Source's points and takes
 * outward layers within 1.25 cell widths. Show then appends the steps to Source's points,
 * re-initializing and rebuilding Source as it goes, with the pauses set by MidstepPause, StepPause
 * and StepSize.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Road;
using System;

public class PathAnimator : BatchAnimatorBase
{

	public RoadBase Source;
	public RoadBase Target;

	[SerializeField]
	List<Step> Steps = new List<Step>();

	public float MidstepPause = 0.01f;
	public float StepPause = 0.02f;
	public int StepSize = 1;

	public override Coroutine Show()
	{
		return StartCoroutine(animator());
	}

	IEnumerator animator()
	{
		// Waits one frame before changing the road.
		yield return null;

		var original = new List<RoadPoint>(Target.InitPoints.Length);
		original.AddRange(Source.InitPoints);

		// With a positive MidstepPause, the road is rebuilt after every point. Otherwise it is
		// rebuilt only at each StepSize boundary: with StepSize 2, after steps 2, 4 and so on.
		for(int stepSize = 0, i = 0; i < Steps.Count; i++)
		{
			var step = Steps[i];
			foreach (var item in step.Points) {
				original.Add(item);
				if (MidstepPause > 0) {
					Source.Init(original);
					Source.ReBuild(true);
					yield return new WaitForSeconds(MidstepPause);
				}
			}

			if(++stepSize >= StepSize) {
				stepSize = 0;
				if(MidstepPause <= 0) {
					Source.Init(original);
					Source.ReBuild(true);
				}
				yield return new WaitForSeconds(StepPause);
			}
		}
	}

	public void OnValidate() {
		if (Source == null || Target == null || Application.isPlaying) return;
		var current = new List<RoadPoint>();
		var points = new List<RoadPoint>(Target.InitPoints);
		// Target points within squared distance 0.1 of a Source point seed the first layer and are
		// not themselves added as a step.
		for(int i = points.Count - 1; i >= 0; i--) {
			var pnt = points[i];
			if (Source.InitPoints.Contains(t => (t.Point - pnt.Point).sqrMagnitude <= 0.1f)){
				current.Add(pnt);
				points.RemoveAt(i);
			}
		}

		// With a CellWidth of 2, points within 2.5 of the previous layer join the next step.
		float connectDist = Target.CellWidth * 1.25f;

		int timeout = 0;
		Steps.Clear();
		while (true) {
			// Stops after 500 passes and logs an error.
			if(timeout++ >= 500) {
				Debug.LogError("Infinite cycle!");
				break;
			}
			var last = new List<RoadPoint>(current);
			current.Clear();
			for(int i = points.Count - 1; i >= 0; i--) {
				var pnt = points[i];
				if (last.Contains(t => (t.Point - pnt.Point).magnitude <= connectDist)) {
					current.Add(pnt);
					points.RemoveAt(i);
				}
			}
			// When no point reaches the last layer but points remain, one of them starts a new
			// single-point step and the growth continues from there.
			if (current.Count == 0) {
				if (points.Count == 0) break;
				var item = points.First(null);
				points.Remove(item);
				current.Add(item);
				var seedStep = new Step();
				seedStep.Points.Add(item);
				Steps.Add(seedStep);
				continue;
			}
			var step = new Step();
			step.Points.AddRange(current);
			Steps.Add(step);
		}
	}

	[Serializable]
	class Step {
		public List<RoadPoint> Points = new List<RoadPoint>();
	}
}
