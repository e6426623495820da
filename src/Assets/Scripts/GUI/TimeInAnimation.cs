/*
 * Drives a countdown label that starts from a configurable number of seconds and loses one second
 * per tick while the enclosing window stays open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;

public class TimerInAnimation : MonoBehaviour {

    [SerializeField]
    private Text timeText;
    private float currentTime;
    [SerializeField]
    private float fullTime = 3 * 60;

    private void StartTimer()
    {
        // Stops any countdown already running on this behaviour, so a restart never runs two
        // timers at once.
        StopAllCoroutines();
        currentTime = fullTime;
        timeText.text = Clocks.SecToTime(currentTime);
        StartCoroutine(UpdateTimer());
    }

    private IEnumerator UpdateTimer()
    {
        WindowBase parentWindow = GetComponentInParent<WindowBase>();
        // The loop ends as soon as no parent window is found or that window reports closed; with
        // the default 180 seconds the first tick shows the time for 179 seconds.
        while (parentWindow != null && parentWindow.IsOpened)
        {
            yield return new WaitForSeconds(1);
            currentTime -= 1;
            timeText.text = Clocks.SecToTime(currentTime);
        }
    }
}
