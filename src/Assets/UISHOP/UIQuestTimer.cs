/*
 * Quest countdown label. Setting Active to false stops its coroutines.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Tools;
using Mimenia.SDK;
using System.Collections;

public class UIQuestTimer : MonoBehaviour
{

	[SerializeField] private Text timeText;

	private long delta;

    public bool Active
    {
        set
        {
            if (value)
                Init();
            else
                StopAllCoroutines();
        }
    }

    public void Init()
    {
    }
	void SetProgress(long _seconds)
	{
		// Shows the absolute difference, e.g. target 100 with clock 160 gives delta -60, shown as
		// 60 seconds.
		delta = _seconds - Clocks.time;
		timeText.text = Clocks.SecToTime(Math.Abs(delta));
	}
	IEnumerator UpdateProgress()
	{
		while (delta > 0)
			yield return new WaitForSeconds(1);
	}
}
