/*
 * Keeps a "timer" bubble over map areas in step with area events: a clock while an area's unlock
 * timer runs and the area icon when it ends. On a player load every area's bubbles are hidden. On
 * a global unlock event with a false flag, an area that is in progress and past its finish time
 * gets the finished icon.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public static class AreaBubbleCreator
{
    [RuntimeInitializeOnLoadMethod]
    private static void Init() {
        Player.OnBeforeLoad += HideAll;
        Area.OnTimerBegin += PutTimer;
        Area.OnTimerEnd += PutFinishedIcon;
        Area.OnGlobalUnlocked += RefreshIcons;
    }

    private static void HideAll(Player _player, bool _b) {
        if (AreaManager.instance == null)
	    {
	        return;
	    }
        foreach (var keyPair in AreaManager.instance.Areas) {
            // Passing true makes RefreshIcons hide every bubble at the area's node.
            RefreshIcons(keyPair,true);
        }
    }

    private static void PutTimer(Area _area) {
        Bubbles.ShowCustom(Bubbles.GetBubbleNode(_area.Transform), "timer", Bubbles.BClock());
    }

    private static void PutFinishedIcon(Area _area) {
        Bubbles.ShowCustom(Bubbles.GetBubbleNode(_area.Transform), "timer", Bubbles.BIcon(Bubbles.GetSprite(Icons.area)));
    }

    private static void RefreshIcons(Area _area, bool _b)
    {
        if (_b)
        {
            Bubbles.HideAll(Bubbles.GetBubbleNode(_area.Transform));
        }
        else if (AreaManager.instance.AreasInProgress.Contains(_area) && _area.UnlockFinishTime < Mimenia.SDK.Tools.Clocks.time)
        {
            PutFinishedIcon(_area);
        }
    }
}
