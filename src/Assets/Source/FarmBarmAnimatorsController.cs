/*
 * Drives a set of child animators for a farm or barn through grow, harvest and ready states in
 * response to production and drop events. Animals play their states one after another in array
 * order. Crops first let the player brush over them with the pointer, then play a wave that
 * spreads outward in rings from the last animator. The static inProcess flag is shared by every
 * instance and is true while a wave coroutine is running.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;
using Input = Mimenia.SDK.Input;

public class PromoFarmBarnAnimatorsController : MonoBehaviour
{
	public static bool inProcess = false;
	
	public bool IsAnimal;
	public string AnimatorName;
	public PromoFarmBarnAnimator[] animators;
	public Vector3 YardSize;
	public float speed = 1f;

	private void Reset()
	{
		FindIcons();
	}

	private void OnEnable()
	{
		Event();
	}

	private void Event()
	{
		foreach (var item in animators)
		{
			item.Owner = this;
		}

		// Animals get a fresh yard spot on each enable, chosen so they keep clear of the other
		// animators.
		if (IsAnimal)
		{
			foreach (var item in animators)
			{
				item.transform.localPosition = GetYardPosition(item);
			}
		}
	}

	/// <summary>
	/// Resets the per-animator flag only on animators not already in nextState, and cancels any
	/// running wave.
	/// </summary>
	private void InProcessAll(FarmBarmAnimState nextState, bool _inProcess = true)
	{
		StopAllCoroutines();
		foreach (var item in animators)
		{
			if (item.currentState != nextState)
				item.inProcess = _inProcess;
		}
	}

	private void ClearAll()
	{
		StopAllCoroutines();
		foreach (var item in animators)
		{
			item.StopAnimation();
		}
	}

	/// <summary>
	/// Tests for a ring of width 1 ending at distance. For distance 3 it is true when 2 &lt; d
	/// &lt;= 3. For distance 1 or less, such as the 0.5 pointer radius, it is a plain disc.
	/// </summary>
	private bool CheckPos(Vector3 a, Vector3 b, float distance = 1.5f)
	{
		float subDistance = distance - 1f;
		if (subDistance > 0)
		{
			float _state = Vector3.Distance(a, b);
			return _state <= distance && _state > subDistance;
		}
		else
		{
			return Vector3.Distance(a, b) <= distance;
		}
	}

	public void StartGrowAnim(FarmBarmAnimState state, PromoFarmBarnAnimator currentAnim)
	{
		StartCoroutine(StartAnimation(state, currentAnim));
	}

	private IEnumerator StartAnimation(FarmBarmAnimState state, PromoFarmBarnAnimator currentAnim)
	{
		// The ring list is built before anything starts, so each later step uses the positions
		// from the moment of the call.
		var neighborsByDistance = Neighbors(currentAnim);
		currentAnim.TryStartAnimation(state);
		yield return new WaitForSeconds(0.5f);
		foreach (var neighbors in neighborsByDistance)
		{
			bool check = false;
			foreach (var item in neighbors)
			{
				inProcess = true;
				if (item.TryStartAnimation(state))
					check = true;
			}

			// Pauses 0.35 s only after a ring that really started something. Empty rings cost just
			// one frame.
			if (check)
				yield return new WaitForSeconds(0.35f);
			else yield return null;
		}
		inProcess = false;
	}

	public List<List<PromoFarmBarnAnimator>> Neighbors(PromoFarmBarnAnimator currentAnim)
	{
		var retList = new List<List<PromoFarmBarnAnimator>>();

		// The far limit is measured only to the first and last animators in the array, with 2.5
		// added as margin.
		var a = Vector3.Distance(currentAnim.myPosition, animators[0].myPosition);
		var b = Vector3.Distance(currentAnim.myPosition, animators[animators.Length-1].myPosition);

		var d = 1f;
		var farthest = a > b ? a : b;

		// Builds one list per unit ring. For farthest = 3.2, d runs 1 to 5, giving five lists, and
		// some of them may be empty. The array must not be empty.
		while (d <= farthest+2.5f)
		{
			var item = new List<PromoFarmBarnAnimator>();
			foreach (var anim in animators)
			{
				if (anim == currentAnim)
					continue;
				
				if (CheckPos(currentAnim.myPosition, anim.myPosition, d))
				{
					item.Add(anim);
				}
			}
			
			d++;
			retList.Add(item);
		}
	
		return retList;
	}

	private IEnumerator StartAnimation(FarmBarmAnimState state)
	{
		foreach (var anims in animators)
		{
			inProcess = true;
			if (!anims.TryStartAnimation(state))
				yield return null;
			else
				yield return new WaitForSeconds(0.5f);
		}

		inProcess = false;
	}

	public void OnDropUpdate(ComponentJobQueueData arg1, EntityDrop arg2)
	{
		InProcessAll(FarmBarmAnimState.harvest, false);
		if (IsAnimal)
		{
			StopAllCoroutines();
			StartCoroutine(StartAnimation(FarmBarmAnimState.harvest));
		}
		
		if (!IsAnimal)
			CheckStartAnim(FarmBarmAnimState.harvest);
	}

	public void OnProduceFinish(ComponentJobQueueData arg1, EntityJob arg2)
	{
		StopAllCoroutines();
		foreach (var animator in animators)
		{
			animator.StartAnimation(FarmBarmAnimState.ready);
		}
	}

	void OnProduceUpdate(ComponentJobQueueData jobData, EntityJob arg2)
	{
		// Splits the job into thirds of the first recipe's time. With Time 90 and 61 s left,
		// 3*60/90 = 2, so level is 1. Near the end, level reaches 3.
		var level = 3 - (int)(3f*(jobData.GetCurrentJob().endingTime - Clocks.time - 1)/jobData.Settings.RecipeList[0].Time);
		foreach (var item in animators)
		{
			item.TryStartAnimation(level);
		}
	}

	private void CheckStartAnim(FarmBarmAnimState state = FarmBarmAnimState.grow)
	{
		StopCoroutine(CheckAnimation(state));
		StartCoroutine(CheckAnimation(state));
	}

	private IEnumerator CheckAnimation(FarmBarmAnimState state)
	{
		// Runs each frame while the primary button is held, telling every animator within 0.5 nav
		// units of the pointer that it was touched.
		while (Input.GetMouseButton(0))
		{
			var currentPos = GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition, null);
			foreach (var item in animators)
			{
				if (CheckPos(item.myPosition, currentPos, 0.5f))
				{
					item.MouseEnter(state == FarmBarmAnimState.grow);
				}
			}
			
			yield return null;
		}

		// Once the button is released, the wave starts from the last animator in the array.
		var start = animators.Length - 1;
		StartGrowAnim(state, animators[start]);
		StopCoroutine(CheckAnimation(state));
	}

	void OnProduceBegin(ComponentJobQueueData arg1, EntityJob arg2)
	{
		// Per-animator flags are cleared before ClearAll stops the animations, so a new grow cycle
		// starts from a clean state.
		InProcessAll(FarmBarmAnimState.grow, false);
		ClearAll();
		if (IsAnimal)
		{
			StopAllCoroutines();
			StartCoroutine(StartAnimation(FarmBarmAnimState.grow));
		}
		
		if (!IsAnimal)
			CheckStartAnim();
	}

	/// <summary>
	/// Also called from Reset, so adding the component in the editor fills the array from the
	/// active children.
	/// </summary>
	public void FindIcons()
	{
		animators = GetComponentsInChildren<PromoFarmBarnAnimator>();
		foreach (var item in animators)
		{
			item.Owner = this;
		}
	}

	public UnitPath GetPath()
	{
		var _path = GetComponentInChildren<UnitPathMono>();
		return _path != null ? _path.Path : null;
	}

	/// <summary>
	/// Without a path, the spot is a random XZ point from YardSize.
	/// </summary>
	public Vector3 GetYardPosition(PromoFarmBarnAnimator _except = null)
	{
		var path = GetPath();
		if (path == null)
			return Extensions.RandomXZ(YardSize, -0.4f, 0.4f);

		var n = 0;
		Vector3 pos = Vector3.zero;

		// Makes up to five tries. A candidate is rejected if its squared distance to another
		// animator's local position is under 0.8, about 0.9 units. If all five are rejected, the
		// last one is returned anyway.
		while (n++ < 5)
		{
			UnitPathPosition o = path.GetRandom();
			pos = o.GetRandomPoint(true, transform);

			bool exist = false;

			foreach (var item in animators)
			{
				if (_except == item)
					continue;

				if ((item.transform.localPosition - pos).sqrMagnitude < 0.8f)
				{
					exist = true;
					break;
				}
			}

			if (!exist)
				break;
		}

		return pos;
	}
}
