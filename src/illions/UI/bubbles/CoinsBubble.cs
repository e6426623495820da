/*
 * Shows a shine effect on a coin bubble while the festival multiplier is above 1, following
 * festival start and end events only while enabled.
 */
using UnityEngine;

public class CoinsBubble : BubbleButton
{
	private Transform _shine;
	
	private void HideShine()
	{
		if (_shine != null)
			_shine.gameObject.SetActive(false);
	}
	
	public void ShowShine()
	{
		if (_shine == null)
		{
			// The shine is created once as a child and reused, so later calls only reactivate it.
			_shine = Instantiate(Bubbles.GetShine());
                       _shine.SetParent(transform);
                       _shine.localPosition = Vector3.zero;
                       _shine.localScale = Vector3.one;
                       _shine.rotation = new Quaternion(0, 0, 0, 0);
		}
		else
		{
			_shine.gameObject.SetActive(true);
		}
	}
	
	void OnEnable()
	{
		CBQuestManager.OnFestivalStart += CBQuestManager_OnFestivalStart;

		CBQuestManager.OnFestivalEnd += CBQuestManager_OnFestivalEnd;

		// Catches a festival already running, whose start event fired before this subscription.
		if (CBQuestManager.currentFestivalMultiplier > 1)
			ShowShine();
	}

	void CBQuestManager_OnFestivalEnd()
	{
		HideShine();
	}

	void CBQuestManager_OnFestivalStart()
	{
		ShowShine();
	}

	void OnDisable()
	{
		CBQuestManager.OnFestivalStart -= CBQuestManager_OnFestivalStart;

		CBQuestManager.OnFestivalEnd -= CBQuestManager_OnFestivalEnd;
	}
}
