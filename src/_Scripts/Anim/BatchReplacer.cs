/*
 * Animates the Source group of children into the Target group in staggered steps. In the editor,
 * OnValidate pairs each Source child with a Target child at nearly the same position (Replace).
 * Source children with no match shrink out (Disable), and Target children with no match pop in
 * (Enable). OnEnable resets both groups to the starting state: Source children visible, Target
 * children hidden, all at unit scale. Show then runs the steps in list order, pausing Time seconds
 * after every PausePer counted steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BatchReplacer : BatchAnimatorBase
{
	public Transform Source, Target;
	public float Time = 0.2f;
	public int PausePer = 5;
	[SerializeField]
	List<Step> Steps = new List<Step>();

	private enum StepKind { Disable, Enable, Replace }
	[System.Serializable]
	class Step
	{
		public StepKind Kind;
		public Transform TargetA;
		public Transform TargetB;
	}

	void OnEnable()
	{
		Source.gameObject.SetActive(true);
		Target.gameObject.SetActive(true);
		foreach(Transform t in Source)
		{
			t.gameObject.SetActive(true);
			t.localScale = Vector3.one;
		}
		foreach(Transform t in Target)
		{
			t.gameObject.SetActive(false);
			t.localScale = Vector3.one;
		}
	}

	public override Coroutine Show()
	{
		return StartCoroutine (Shower ());
	}

	IEnumerator Shower()
	{
		int i = 0, per = 0;
		while (i < Steps.Count)
		{
			var step = Steps[i++];
			switch (step.Kind)
			{
			case StepKind.Enable :
				step.TargetA.gameObject.SetActive(true);
				DoScaling(step.TargetA, .3f, 
					Vector2.one * .2f, 
					new Vector2 (1.1f, .8f), 
					new Vector2 (.95f, 1.1f),
					Vector2.one);

				AudioController.Play("pop", step.TargetA.position);
				break;
			case StepKind.Disable :
				var scl = DoScaling(step.TargetA, .5f, 
					Vector2.one, 
					new Vector2 (.9f, 1.1f), 
					new Vector3 (.7f, 1.2f),
					Vector2.zero);
				// The callback captures scl itself, so the object is hidden only when the shrink
				// to zero finishes, not when the step starts.
				scl.SetOnFinished(()=> scl.cachedTransform.gameObject.SetActive(false));
				break;
			case StepKind.Replace :
				step.TargetA.gameObject.SetActive(false);
				step.TargetB.gameObject.SetActive(true);
				// This cancels the increment below, so instant swaps never trigger a pause. With
				// PausePer 5 and only Disable steps, the waits come after steps 5, 10, and so on.
				--per;
				break;
			}
			if (++per >= PausePer)
			{
				per = 0;
				yield return new WaitForSeconds (Time);
			}
		}
	}

	private TweenScaleMulti DoScaling(Transform _target, float _time, params Vector2[] _sizes)
	{
		bool is3D;
		GameObject obj;
		Vector3 curScale;
		var billboard = _target.GetComponentInChildren<Billboard>();
		if (billboard != null)
		{
			is3D = true;
			obj = billboard.gameObject;
			curScale = obj.transform.localScale.Abs ();
		}
		else
		{
			is3D = false;
			obj = _target.gameObject;
			curScale = Vector3.one;
		}
		Vector3[] vects = new Vector3[_sizes.Length];
		for (var i = _sizes.Length-1; i >= 0; --i)
		{
			var v = _sizes [i]; 
			// With a Billboard child, depth stays at factor 1 and the tween starts from that
			// child's absolute current scale. Otherwise depth follows the x factor, and the base
			// is unit scale.
			vects [i] = new Vector3 (v.x, v.y, is3D ?  1 : v.x);
		}
		return TweenScaleMulti.Begin(obj, _time, curScale, vects);
	}

	void OnValidate()
	{
		// Steps are rebuilt from scratch on every inspector change. If Source or Target is unset,
		// the list stays empty.
		Steps.Clear ();
		if (Source == null || Target == null)
			return;
		var srcChilds = new List<Transform>(Source.transform.childCount);
		foreach (Transform t in Source.transform)
			srcChilds.Add (t);
		var trgChilds = new List<Transform>(Target.transform.childCount);
		foreach (Transform t in Target.transform)
			trgChilds.Add (t);

		foreach (var src in srcChilds)
		{
			var step = new Step ();
			Steps.Add (step);
			var pos = src.position;

			// A squared distance of .02 means the children are within about 0.14 units. Each
			// matched Target child is removed, so it pairs at most once, and the earliest one in
			// child order wins.
			Transform trg = trgChilds.Find (t => (t.position - pos).sqrMagnitude <= .02f);
			if (trg == null)
			{
				step.Kind = StepKind.Disable;
				step.TargetA = src;
			}
			else
			{
				step.Kind = StepKind.Replace;
				step.TargetA = src;
				step.TargetB = trg;
				trgChilds.Remove(trg);
			}
		}

		foreach (var trg in trgChilds)
			Steps.Add(new Step(){Kind = StepKind.Enable, TargetA = trg});
	}
}
