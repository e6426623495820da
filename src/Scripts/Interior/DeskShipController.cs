/*
 * Drives the port desk's request boxes and the countdown text for the ship. OnEnable runs only
 * when the active player is the current one: it caches the port entity, subscribes Refresh and
 * Load to the ship events and OnComplete to each box. OnDisable removes those same handlers.
 * Refresh fills the boxes from port.Requests, then asks the port to show its active box when no
 * arrival is pending, or hides the boxes otherwise. Completing a box records the quest and tries
 * to send the ship.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Random = UnityEngine.Random;

public class DeskShipController : MonoBehaviour, IEntityView
{
    /// <summary>
    /// Assigned in OnEnable, and only when the active player is the current one.
    /// </summary>
    public static DeskShipController Instance;

    public Text TimeText;
    private EntityPort port;

    [Tooltip("Первая награда")]
    public List<Item> FirstReward = new List<Item>();
    public BoatBox[] BoatBox = new BoatBox[3];

    private void Refresh()
    {
        InitBoxes();
        if (port.NextArriveTime <= 0)
        {
            port.ShowActiveBox();
        }
        else
        {
            HideBoxes();
        }
    }

    private IEnumerator SetTime()
    {
        var sec = new WaitForSeconds(1f);
        while (port.NextArriveTime > 0)
        {
            // Updates the remaining time once a second while NextArriveTime is positive, then
            // clears the text.
            TimeText.text = Clocks.SecToTime(port.NextArriveTime - Clocks.time);
            yield return sec;
        }
        TimeText.text = string.Empty;
    }

    void OnEnable()
    {
        if (!Player.Active.IsCurrent())
        {
            HideBoxes();
            return;
        }
        Instance = this;
        port = Player.Current.Entities.GetEntity<EntityPort>();
        port.OnShipReturn += Refresh;
        port.OnShipReturn += Load;
        port.OnShipSend += Refresh;
        port.OnGotReward += Refresh;
        port.OnGotReward += Load;
        foreach (var box in BoatBox)
        {
            box.OnComplete += OnComplete;
        }
        Refresh();
    }

    private void OnComplete(EntityRailway.Request request)
    {
        Player.Current.ShipQuests.complete(request.BaseQuest);
        // If the ship cannot be sent, the port shows its active box instead of playing the puff.
        if (port.TrySendShip())
        {
            ClickerObjectBase.PlayPuff(transform.position, "Puff");
        }
        else
        {
            port.ShowActiveBox();
        }
    }

    void OnDisable()
    {
        port.OnShipSend -= Refresh;
        port.OnShipReturn -= Refresh;
        port.OnShipReturn -= Load;
        port.OnGotReward -= Refresh;
        port.OnGotReward -= Load;
        foreach (var box in BoatBox)
        {
            box.OnComplete -= OnComplete;
        }
    }

    public BoatBox GetBox(EntityRailway.Request request)
    {
        // Returns null when no box holds an equal request.
        return BoatBox.ToList().Find(x => x.TargetRequest == request);
    }

    private void Load()
    {
        // A port above the player's level loads nothing; InitBoxes hides the boxes in that same
        // case.
        if (port.Level > Player.Current.level)
        {
            return;
        }
        StopCoroutine(LoadBoxes());
        StartCoroutine(LoadBoxes());
    }

    private IEnumerator LoadBoxes()
    {
        // Loads min(requests, boxes) boxes. With 5 requests and 3 boxes, boxes 0 to 2 load half a
        // second apart.
        var max = port.Requests.Length > BoatBox.Length ? BoatBox.Length : port.Requests.Length;
        for (int i = 0; i < max; i++)
        {
            BoatBox[i].Load();
            yield return new WaitForSeconds(0.5f);
        }
    }

    private void InitBoxes()
    {
        if (port.Level > Player.Current.level || !Player.Current.IsCurrent())
        {
            HideBoxes();
            return;
        }
        var count = 0;
        var requests = port.Requests;
        foreach (var box in BoatBox)
        {
            // A box past the end of the requests gets null, which makes BoatBox.Init hide it.
            var request = count < requests.Length ? requests[count] : null;
            box.Init(request);
            ++count;
        }
    }

    public void HideBoxes()
    {
        foreach (var box in BoatBox)
        {
            box.Hide();
        }
    }

    public void Init(EntityBase _base, EntityData _data)
    {
        // Stores the entity as a port; a non-port entity leaves port null. OnEnable later replaces
        // this value with the current player's port.
        port = _base as EntityPort;
    }
}
