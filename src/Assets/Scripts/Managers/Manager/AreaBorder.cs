/*
 * Shows or hides a border object from the state of its dependency zones, and rechecks whenever any
 * zone's timer starts or ends or a dependency changes status. Subscribing in Awake and
 * unsubscribing in OnDestroy lets a hidden border keep receiving events and reappear.
 */
using System;
using Mimenia.SDK;
using UnityEngine;

[SelectionBase]
public class AreaBorder : MonoBehaviour
{
	private void Awake()
	{
		Area.OnTimerBegin += Check;
		Area.OnTimerEnd += Check;
		if (Dependencies != null)
		{
			for (int i = Dependencies.Length - 1; i >= 0; i--)
			{
				if (Dependencies[i] != null)
				{
					Dependencies[i].OnUnlocked += Check;
				}
			}
		}
	}

	private void OnDestroy()
	{
		Area.OnTimerEnd -= Check;
		Area.OnTimerBegin -= Check;
		if (Dependencies != null)
		{
			for (int i = Dependencies.Length - 1; i >= 0; i--)
			{
				if (Dependencies[i] != null)
				{
					Dependencies[i].OnUnlocked -= Check;
				}
			}
		}
	}

	private void Check(Player _player, bool _b)
	{
		Check();
	}

	private void Check(Area area)
	{
		Check();
	}

	private void Check(bool _b)
	{
		Check();
	}

	private void Check()
	{
		bool active = false;
		// ShowWhenClosed hides the border once any dependency is unlocked or in progress.
		// ShowWhenOpenable scans from the end and lets the last openable dependency decide,
		// showing the border only while that zone is not in progress.
		switch (Mode)
		{
			case ShowMode.ShowWhenClosed:
				active = true;
				for (int i = Dependencies.Length - 1; i >= 0; i--)
				{
					if (Dependencies[i].Unlocked || AreaManager.instance.AreasInProgress.Contains(Dependencies[i]))
					{
						active = false;
						break;
					}
				}
				break;
			case ShowMode.ShowWhenOpenable:
				active = false;
				for (int i = Dependencies.Length - 1; i >= 0; i--)
				{
					if (Dependencies[i].EnabledForOpen)
					{
						active = !Dependencies[i].Unlocked && !AreaManager.instance.AreasInProgress.Contains(Dependencies[i]);
						break;
					}
				}
				break;
		}
		gameObject.SetActive(active);
	}

	public enum ShowMode
	{
		ShowWhenClosed,
		ShowWhenOpenable
	}

	public Area[] Dependencies = new Area[0];

	public AreaBorder.ShowMode Mode;
}
