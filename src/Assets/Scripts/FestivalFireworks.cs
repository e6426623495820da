/*
 * Runs a short fireworks show inside a window that can open only once the level has been running
 * for at least five seconds. On open it raises the static play event and starts a coroutine. The
 * first show instantiates random prefabs and later shows reuse them, placing each at a random
 * local position 0.2 seconds apart. After five seconds the fireworks are hidden one per frame and
 * the window closes itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;

public class FestivalFireworks : WindowBase
{
	public Transform[] fireworkPrefab;
	public int fireworkCount;
	public static Action OnFireworksPlay;
	public float timeDelay = .2f;
	
	private List<GameObject> fireworks = new List<GameObject>();
	private Vector2 fireworkTransform;

	protected override bool TryOpen()
	{
		return Time.timeSinceLevelLoad >= 5;
	}

	public override void OnOpen()
	{
		OnFireworksPlay.Execute();
		StartCoroutine(FireworkShow());
		base.OnOpen();
	}

	private Vector2 NewFireworkTransform()
	{
		// Unity's integer Random.Range excludes the upper bound, so x falls in -450..449 and y in
		// -250..249; the shared field is a struct, so callers get a copy.
		fireworkTransform.x = UnityEngine.Random.Range(-450, 450);
		fireworkTransform.y = UnityEngine.Random.Range(-250, 250);
		return fireworkTransform;
	}

	public IEnumerator FireworkShow()
	{
		var sec = new WaitForSeconds(.2f);
		// When the list holds fewer than fireworkCount objects, a full batch of fireworkCount is
		// created and appended; otherwise every stored object is repositioned and shown again.
		if (fireworks.Count < fireworkCount)
		{
			for (var i = 0; i < fireworkCount; i++)
			{
				var newItemObjectTransform = Instantiate(fireworkPrefab[UnityEngine.Random.Range(0, fireworkPrefab.Length)]);

				newItemObjectTransform.SetParent(transform);
				newItemObjectTransform.localScale = Vector3.one;
				newItemObjectTransform.localPosition = NewFireworkTransform();
				newItemObjectTransform.gameObject.SetActive(true);
				fireworks.Add(newItemObjectTransform.gameObject);
				
				yield return sec;
			}
		}
		else
		{
			foreach (var firework in fireworks)
			{
				firework.transform.localPosition = NewFireworkTransform();
				firework.SetActive(true);
				yield return sec;
			}
		}
		yield return new WaitForSeconds(5);
		foreach (var firework in fireworks)
		{
			firework.SetActive(false);
			yield return null;
		}
		Close();
	}
}
