/*
 * Registers the zones in a scene, hands out zone ids, tracks unlocked zones and selects zones from
 * clicks on empty ground. A click becomes a nav coordinate, is looked up in MapSimple's area grid
 * stamped by each Area, and is resolved through the ordered zone array. It is also the default
 * unlock controller and passes each zone's own price, reward and time through unchanged unless
 * CustomController is assigned.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;

[ExecuteInEditMode]
public class AreaManager : AreaInfoController
{
	[NonSerialized]
    public List<Area> AreasUnlocked;

    [NonSerialized]
    public int UnlockedByDefaultCount = 0;

    Area selectedArea;

    public static AreaManager instance;

    public AreaInfoController CustomController;
    static AreaInfoController controller;

    [SerializeField]
    int maxID = -1;
    public int MaxID
    {
        get
        {
            return maxID;
        }
    }
    /// <summary>
    /// Pre-increments, so with maxID at -1 the first id handed out is 0.
    /// </summary>
    public int GetFreeID()
    {
        return ++maxID;
    }

    [SerializeField]
    List<Area> allAreas = new List<Area>();

    [SerializeField]
    List<Area> areas = new List<Area>();
    public List<Area> Areas
    {
        get
        {
            return areas;
        }
    }

    [SerializeField]
    Area[] areasOrdered = new Area[0];

    [SerializeField]
    List<Area> blockers = new List<Area>();
    public List<Area> Blockers
    {
        get
        {
            return blockers;
        }
    }
    public List<Area> AllAreas
    {
        get
        {
            return allAreas;
        }
    }

	/// <summary>
	/// Builds a new list on each read from zones with a finish time set, including zones whose
	/// timer has elapsed but not been completed.
	/// </summary>
	public List<Area> AreasInProgress
    {
        get
        {
            return AllAreas.FindAll(x => x.UnlockFinishTime > 0);
        }
    }

    /// <summary>
    /// Indices out of range, such as -1, return null.
    /// </summary>
    public Area this[int _index]
    {
        get
        {
            if (areasOrdered.IsInRange(_index))
            {
                return areasOrdered[_index];
            }

            return null;
        }
    }

    public string[] Groups = new[] { "Default" };

    public static Area GetArea(int _index)
    {
        return AreaManager.instance[_index];
    }

    public static bool GetUnlocked(int _index)
    {
        var a = AreaManager.instance[_index];
        // A missing zone counts as unlocked.
        return a == null || a.Unlocked;
    }

    /// <summary>
    /// Resolved once and cached in a static field, which Awake also assigns.
    /// </summary>
    public static AreaInfoController Controller
    {
        get
        {
            if (controller == null)
            {
                controller = instance.CustomController ?? instance;
            }

            return controller;
        }

        private set
        {
            controller = value;
        }
    }

    void Awake()
    {
        instance = this;
        AreasUnlocked = new List<Area>(AllAreas.Count);
        GameCamera.OnEmptyClick += OnEmptyClick;
        UnlockedByDefaultCount = 0;
        // Counts default-unlocked zones for AreaInfoByOrder's tier index.
        foreach (var area in Areas)
        {
            if (area.UnlockedByDefault)
            {
                UnlockedByDefaultCount++;
            }
        }

        Controller = CustomController ?? this;
    }

    void OnDestroy()
    {
        GameCamera.OnEmptyClick -= OnEmptyClick;
    }

    /// <summary>
    /// All Set calls run before any Apply so that each zone's EnabledForOpen sees the final state
    /// of every neighbour; every zone is refreshed afterwards, so the non-recursive Apply is
    /// enough. Blockers are forced locked.
    /// </summary>
    public void Apply()
    {
        foreach (var area in Areas)
        {
            area.Set(area.Unlocked || area.UnlockedByDefault, false);
        }

        foreach (var area in Blockers)
        {
            area.Set(false, false);
        }

        foreach (var area in AllAreas)
        {
            area.Apply(false);
        }
    }

    public override bool GetAreaUnlockable(Area _area)
    {        
        // Level is checked before population, so only one message shows per attempt.
        if (Player.Current.level < _area.Level)
        {
            string str = string.Format(Language.Get("Level_needed"), _area.Level);
            SoaringText.instance.Init(str);
            return false;
        }

        if (Player.Current.Population.Value < _area.Population)
        {
            NeedPeopleMessages.Instance.Show();
            return false;
        }

        return true;
    }

    public override List<Mimenia.SDK.Items.Item> GetAreaPrice(Area _area, List<Mimenia.SDK.Items.Item> _customPrice)
    {
        return _customPrice;
    }

    public override List<Mimenia.SDK.Items.Item> GetAreaReward(Area _area, List<Mimenia.SDK.Items.Item> _customReward)
    {
        return _customReward;
    }

    public override int GetAreaUnlockTime(Area _area, int _customTime)
    {
        return _customTime;
    }

    public static Action OnActivate;

    /// <summary>
    /// A second click on the selected zone raises OnActivate, and a click on another zone moves the
    /// selection.
    /// </summary>
    public void Activate(int areaIndex)
    {
        if (selectedArea == this[areaIndex])
        {
            if (OnActivate != null)
            {
                OnActivate();
            }
        }
        else
        {
            Select(areaIndex);
        }
    }

    void Select(int areaIndex)
    {
        Deselect();
        selectedArea = this[areaIndex];
        selectedArea.ToggleHighlight(true);
    }

    void Deselect()
    {
        if (selectedArea != null)
        {
            selectedArea.ToggleHighlight(false);
            selectedArea = null;
        }
    }

    void OnEmptyClick()
    {
        if (!Player.Active.IsCurrent())
            return;

        Vector3 vec = GameCamera.instance.ScreenPointToNavCoord();
        var id = MapSimple.Instance.AreaGet(vec);
        var selected = this[id];

        if (selected != null && selected.IsClickable)
        {
            Activate(id);
            GUIManager.Instance.OnAreaSelect(selected);
        }
        else
        {
            Deselect();
        }
    }

    public static Area FindArea(Vector3 _position)
    {
        var _areaID = MapSimple.Instance.AreaGet(_position);
        return instance[_areaID];
    }
}
