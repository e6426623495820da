/*
 * Counts clicks per clicker group and gives them back over time. Each group's count drops by one
 * every RestoreSpeed minutes, checked at most once a minute in Update. ClickerManager re-activates
 * a group whenever its count falls. Counts are saved as group index plus clicks, and on load the
 * minutes elapsed since the last save are subtracted. A date change or a level-up wipes all counts
 * and re-activates the clickers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using UnityEngine;

public class ClickerSavedata : PlayerStored
{
    public const string NameShort = "cms";
    public const string NameFull = "Clickers";
    private class ClickInfo
    {
        public ClickerManager.ClickerGroup Group;
        public int Clicks;
        public float NextDecrease;

        public ClickInfo(ClickerManager.ClickerGroup _group, int _clicks, float _nextDecrease)
        {
            Group = _group;
            Clicks = _clicks;
            NextDecrease = _nextDecrease;
        }
        public ClickInfo(ClickerManager.ClickerGroup _group, float _nextDecrease)
        {
            Group = _group;
            Clicks = 1;
            NextDecrease = _nextDecrease;
        }
        public void AddClick()
        {
            Clicks++;
        }
        public void FreeClick()
        {
            Clicks--;
            // The next due time moves on from the previous due time, not from now, so Update can
            // catch up on intervals it missed.
            NextDecrease += ((int)Group.RestoreSpeed * 60.0f);
        }
    }

    private readonly Dictionary<ClickerManager.ClickerGroup, ClickInfo> clicksDict = new Dictionary<ClickerManager.ClickerGroup, ClickInfo>();
    /// <summary>
    /// The list mirrors the dictionary so Update can walk entries by index and remove them as it
    /// goes.
    /// </summary>
    private readonly List<ClickInfo> clicksList = new List<ClickInfo>();
    static ClickerSavedata()
    {
        Player.OnLoaded += (_player, _b) =>
        {
            if (_player.IsCurrent())
            {
                ClickerManager.Instance.Activate();
            }
        };
        Player.OnLevelUp += _player =>
        {
            if (!_player.IsCurrent())
            {
                return;
            }

            _player.Clickers.BeforeDeserialize();
            ClickerManager.Instance.Activate();
        };
    }
    public float GetNextTimeAppear(ClickerManager.ClickerGroup group)
    {
        if (!clicksDict.ContainsKey(group))
        {
            return -1f;
        }

        // Rounds the due time up to a whole minute, so 125 s gives 180 s. A result of -1 means the
        // group has no pending clicks.
        return (float)Math.Ceiling(clicksDict[group].NextDecrease / 60.0) * 60f;
    }
    public override void BeforeDeserialize()
    {
        clicksDict.Clear();
        clicksList.Clear();
    }
    public void AddClick(ClickerManager.ClickerGroup _group)
    {
        if (_group == null)
        {
            return;
        }

        if (clicksDict.ContainsKey(_group))
        {
            clicksDict[_group].AddClick();
        }
        else
        {
            // First click of a group: the count starts at 1 and the click is due back RestoreSpeed
            // minutes from now.
            ClickInfo ci = new ClickInfo(_group, Time.time + (int)_group.RestoreSpeed * 60.0f);
            clicksDict.Add(_group, ci);
            clicksList.Add(ci);
        }
    }
    public int GetClicks(ClickerManager.ClickerGroup _group)
    {
        ClickInfo ci = clicksDict.GetOrDefault(_group);
        return ci != null ? ci.Clicks : 0;
    }

    private float lastCheck;
    private void Update()
    {
        if (!Player.IsCurrent())
            return;

        float time = Time.time;
        // Runs at most once per 60 s. Because lastCheck is reset to 0 on load, the first check
        // comes once Time.time reaches 60.
        if ( (time-lastCheck) < 60.0f)
            return;

        lastCheck = time;

        for (int i = clicksList.Count - 1; i >= 0; i--)
        {
            ClickInfo clickInfo = clicksList[i];
            bool changed = false;
            // Several overdue intervals are returned in one pass. With RestoreSpeed 1 and
            // NextDecrease at 100 s, a check at 280 s frees four clicks (due at 100, 160, 220 and
            // 280).
            while (clickInfo.Clicks > 0 && time >= clickInfo.NextDecrease)
            {
                changed = true;
                clickInfo.FreeClick();
            }

            if (!changed)
                continue;

            ClickerManager.Instance.ActivateAuto(clickInfo.Group);
            if (clickInfo.Clicks > 0)
            {
                continue;
            }

            // A fully restored group leaves both collections. Walking backwards keeps the indexes
            // valid after RemoveAt.
            clicksList.RemoveAt(i);
            clicksDict.Remove(clickInfo.Group);
        }
    }

    public override JsonObject Serialize()
    {
        JsonObject data = new JsonObject
        {
            {"t", DateTime.Now.ToBinary()}
        };

        // On a day change the counts are wiped rather than saved, and only the timestamp is
        // written.
        if (Player.IsDateChangedNow)
        {
            Player.Clickers.BeforeDeserialize();
            ClickerManager.Instance.Activate();
            return data;
        }

        if (clicksList.Count > 0)
        {
            JsonArray ca = new JsonArray(clicksList.Count);
            foreach (ClickInfo click in clicksList)
            {
                ca.Add(new JsonObject
                       {
                           {"i", click.Group.Index},
                           {"c", click.Clicks}
                       }
                );
            }

            data.Add("c", ca);
        }

        return data;
    }

    public override void Deserialize(JsonObject _data)
    {
        clicksDict.Clear();
        clicksList.Clear();
        lastCheck = 0f;
        if (Player.IsDateChanged)
        {
            return;
        }

        JsonArray ca = _data.Get<JsonArray>("c");
        if (ca == null)
        {
            return;
        }

        TimeSpan tsSinceLastSave = DateTime.Now - Player.LastSave;
        foreach (JsonObject oClick in ca)
        {
            ClickerManager.ClickerGroup group = ClickerManager.Instance.FindGroup<ClickerManager.ClickerGroup>(oClick.Get<int>("i", -1));
            if (group == null)
            {
                continue;
            }

            int nts = group.RestoreSpeed.Value;
            // Subtracts at least one restore interval. For example, 5 saved clicks with
            // RestoreSpeed 10 and 35 minutes since the save give 5 - 35/10 = 2. A RestoreSpeed of
            // 0 or less drops the group.
            int cnt = nts > 0 ? oClick.Get<int>("c") - Math.Max(1, (int)tsSinceLastSave.TotalMinutes / nts) : 0;
            if (cnt > 0)
            {
                ClickInfo ci = new ClickInfo(group, cnt, Time.time + (int)group.RestoreSpeed * 60.0f);
                clicksDict.Add(group, ci);
                clicksList.Add(ci);
            }
        }
    }
}
