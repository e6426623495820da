/*
 * Runs one quest stage as a tutorial step whose goals are a set of QuestLogic objects. Objective
 * snapshots those goals for display, with progress, icon and hint, and the stage is complete only
 * when every reported objective is. Beginning and stopping the stage raise global events keyed by
 * quest name and the stage's index in its QuestActionsOrder. The stage also assembles rewards and
 * manages an optional easy mode with auto-collected rewards. It saves its logic state with a
 * structure hash, so saves from a changed quest are dropped.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;

[ExecuteInEditMode]
public class QuestActions : TutorialBase, ISerializable<JsonObject>
{
    /// <summary>
    /// A display snapshot of one QuestLogic's progress; Skip and Show forward to the owning logic.
    /// </summary>
    public class Objective
    {
        public QuestLogic Owner;

        [NotNull] public string Text;
        public int Progress;
        public int MaxProgress;
        private Sprite icon;
        [CanBeNull]
        public string Hint;

        public Objective(QuestLogic _owner, string _text, int _progress, int _maxProgress)
        {
            Owner = _owner;
            Text = _text;
            Progress = _progress;
            MaxProgress = _maxProgress;
        }

        public Objective(QuestLogic _owner, string _text, Sprite _icon, int _progress, int _maxProgress)
        {
            Owner = _owner;
            Text = _text;
            Icon = _icon;
            Progress = _progress;
            MaxProgress = _maxProgress;
        }

        /// <summary>
        /// Yes/no goals are modelled as progress 0 or 1 out of 1.
        /// </summary>
        public Objective(QuestLogic _owner, string _text, bool _isDone)
        {
            Owner = _owner;
            Text = _text;
            Progress = _isDone ? 1 : 0;
            MaxProgress = 1;
        }

        public Objective(QuestLogic _owner, string _text, Sprite _icon, bool _isDone) : this(_owner, _text, _isDone)
        {
            Icon = _icon;
        }

        public Objective(QuestLogic _owner, string _text, string _hint, int _progress, int _maxProgress)
            : this(_owner, _text, _progress, _maxProgress)
        {
            Hint = _hint;
        }

        public Objective(QuestLogic _owner, string _text, string _hint, Sprite _icon, int _progress, int _maxProgress)
            : this(_owner, _text, _icon, _progress, _maxProgress)
        {
            Hint = _hint;
        }

        public Objective(QuestLogic _owner, string _text, string _hint, bool _isDone) : this(_owner, _text, _isDone)
        {
            Hint = _hint;
        }

        public Objective(QuestLogic _owner, string _text, string _hint, Sprite _icon, bool _isDone)
            : this(_owner, _text, _hint, _isDone)
        {
            Icon = _icon;
        }

        [CanBeNull]
        public Sprite Icon
        {
            // Falls back to the owning quest's icon, found through the logic's root stage, and
            // caches it on first read.
            get
            {
                if (icon != null)
                {
                    return icon;
                }

                var tutorialAction = Owner.Root as QuestActions;
                if (tutorialAction != null && tutorialAction.OwnerQuest != null)
                {
                    icon = tutorialAction.OwnerQuest.icon;
                }
                return icon;
            }

            set { icon = value; }
        }

        /// <summary>
        /// Skipping the owning logic completes the objective regardless of progress.
        /// </summary>
        public bool IsComplete { get { return Progress >= MaxProgress || Owner.IsSkipped; } }
        public bool IsSkipped { get { return Owner.IsSkipped; } }

        public void Skip()
        {
            Owner.Skip();
        }

        public void Show()
        {
            Owner.Show();
        }

        /// <summary>
        /// Scales a price by the share of progress still missing, rounded up and never below 1:
        /// price 100 at 3 of 4 gives 25, and at 4 of 4 gives 1.
        /// </summary>
        public int ScalePrice(int _price)
        {
            return Math.Max(1, Mathf.CeilToInt(_price * Mathf.Clamp01((MaxProgress - Progress) / (float) MaxProgress)));
        }
    }

    public static event Action<string, int> OnGlobalQuestActionBegin;
    public static event Action<string, int> OnGlobalQuestActionEnd;

    /// <summary>
    /// Not serialized with the asset; filled from save data, and defaults to the player's current
    /// level.
    /// </summary>
    [NonSerialized]
    public int LevelFixed;

    public QuestData OwnerQuest;
    [UnityEngine.SerializeField]
    private QuestLogic[] logic;
    [UnityEngine.SerializeField]
    private bool easyModeAllowed;
    public QuestWindowStatus WindowStatus;
    [CanBeNull, HideInInspector]
    public QuestActionsOrder Orders;

    public bool EasyModeAllowed
    {
        get { return easyModeAllowed; }
        // Disallowing easy mode also switches EasyMode off, so it cannot stay on without
        // permission.
        set
        {
            easyModeAllowed = value;
            if (!easyModeAllowed)
            {
                EasyMode = false;
            }
        }
    }

    public QuestLogic[] AllObjectives
    {
        get { return logic; }
    }

    /// <summary>
    /// Reports a cutscene only while some tutorial is active and camera clicks are restricted. Only
    /// the first active tutorial is examined: a non-quest tutorial counts unless it is weak, and a
    /// quest stage counts only when it has no logic.
    /// </summary>
    public static bool IsCutsceneActive()
    {
        if (TutorialBase.Active.Count == 0)
        {
            return false;
        }
        if ((GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks) == 0)
        {
            return false;
        }

        foreach (TutorialBase tutorialBase in TutorialBase.Active)
        {
            var tutorialAction = tutorialBase as QuestActions;
            if (tutorialAction == null)
            {
                return !tutorialBase.IsWeak;
            }
            return !tutorialAction.IsConditionalStage;
        }

        return false;
    }

    /// <summary>
    /// A stage with any QuestLogic waits on conditions; one with none is treated as a scripted
    /// step.
    /// </summary>
    public bool IsConditionalStage
    {
        get
        {
            return logic != null && logic.Length > 0;
        }
    }

    /// <summary>
    /// Forced statuses override. Otherwise only conditional stages show, and only until their order
    /// completes.
    /// </summary>
    public bool IsVisible()
    {
        switch (WindowStatus)
        {
            case QuestWindowStatus.ForcedHidden:
                return false;
            case QuestWindowStatus.ForcedVisible:
                return true;
            default:
                return IsConditionalStage && (Orders == null || !Orders.IsComplete);
        }
    }

    /// <summary>
    /// Merges the quest rewards without duplicates, then adds each logic's bonus items. An
    /// experience item with a count of zero or less is set to the experience the player still needs
    /// for the next level.
    /// </summary>
    public List<Item> GetReward()
    {
        var rewards = new List<Item>(OwnerQuest.Reward.Length + 4);
        PlayerItems.AddItemsToListWithoutDuplicates(OwnerQuest.Reward, rewards);

        foreach (Item item in rewards)
        {
            if (item.id == ItemDatabase.instance.expId &&
                item.Count <= 0)
            {
                item.Count = (ProtectedValue) Mimenia.SDK._PlayerExperience.ExpNeedToLevel(Player.Current);
            }
        }

        foreach (QuestLogic questLogic in logic)
        {
            Item[] questItems = questLogic.GetBonusReward();
            if (questItems != null)
            {
                PlayerItems.AddItemsToListWithoutDuplicates(questItems, rewards);
            }
        }
        return rewards;
    }
    #region EasyMode

    [SerializeField]
    private bool easyMode;

    public bool EasyMode
    {
        get { return easyMode; }
        set
        {
            easyMode = value;
        }
    }

    public enum AutoCollectMode
    {
        Manual,
        AutoOpen,
        AutoComplete
    }

    [SerializeField]
    private AutoCollectMode autoCollect;

    /// <summary>
    /// Assigning the same mode does nothing; a change re-runs AutoCollectRefresh.
    /// </summary>
    public AutoCollectMode AutoCollect
    {
        get
        {
            return autoCollect;
        }
        set
        {
            if (autoCollect == value)
            {
                return;
            }

            autoCollect = value;

            AutoCollectRefresh();
        }
    }

    /// <summary>
    /// Acts only in easy mode. With no logic, a reward-collecting stage is removed and destroyed,
    /// assets included. With logic, the collector is moved to the end of Stages so it runs last,
    /// and it is given the current mode.
    /// </summary>
    private void AutoCollectRefresh()
    {
        if (!EasyMode)
        {
            return;
        }

        var collector = (QuestActionPutReward) Stages.Find(t => t is QuestActionPutReward);
        if (logic.Length == 0)
        {
            if (collector != null)
            {
                Stages.Remove(collector);
                DestroyImmediate(collector, true);
            }
        }
        else
        {
            if (collector == null)
            {
                return;
            }

            if (Stages.IndexOf(collector) != Stages.Count - 1)
            {
                Stages.Remove(collector);
                Stages.Add(collector);
            }
            collector.CollectMode = autoCollect;
        }
    }
    #endregion

    /// <summary>
    /// True when every objective reported by GetObjectives is complete, including when none are
    /// reported.
    /// </summary>
    public bool IsComplete()
    {
        var objs = GetObjectives();
        foreach (Objective obj in objs)
        {
            if (!obj.IsComplete)
            {
                return false;
            }
        }
        return true;
    }

    protected override void OnBegin()
    {
        // The stage index is this stage's position in its order, or -1 when no order is attached.
        OnGlobalQuestActionBegin.Execute(OwnerQuest.name, Orders != null ? Orders.Acts.IndexOf(this) : -1);
        base.OnBegin();
    }

    protected override void OnStop()
    {
        FloatingGUI.ClearVisible(this);
        OnGlobalQuestActionEnd.Execute(OwnerQuest.name, Orders != null ? Orders.Acts.IndexOf(this) : -1);
        base.OnStop();
    }

    public override string ToString()
    {
        return OwnerQuest.name + " STG[" + (Orders != null ? Orders.Acts.IndexOf(this).ToString() : "?") + "]";
    }

    /// <summary>
    /// Structure fingerprint: 5 stages and 2 logic entries give 5 + 200 = 205. A save with a
    /// different value is ignored on load.
    /// </summary>
    private int GetSaveHash()
    {
        return Stages.Count + logic.Length*100;
    }

    /// <summary>
    /// Logic that returns no info is left out, so the list may be shorter than the logic array.
    /// </summary>
    public List<Objective> GetObjectives()
    {
        var objectives = new List<Objective>(logic.Length);
        foreach (var questLogic in logic)
        {
            var objective = questLogic.GetObjectivesInfo();
            if (objective != null)
            {
                objectives.Add(objective);
            }
        }

        return objectives;
    }

    public QuestLogic[] GetTasks()
    {
        return logic;
    }

    public void Show()
    {
        // Prefers the current stage when it is a logic; otherwise it shows the first logic still
        // playing.
        QuestLogic targetStage = Stage as QuestLogic;
        if (targetStage != null)
        {
            targetStage.Show();
        }
        else
        {
            foreach (QuestLogic questLogic in logic)
            {
                if (questLogic.IsPlaying)
                {
                    questLogic.Show();
                    return;
                }
            }

            Debug.LogWarning("No targets or logic. Can't say what to show");
        }
    }

    public void ShowObject(Transform _trans)
    {
        GameCamera.instance.ShowObject(_trans, this, true);
    }

    /// <summary>
    /// Saves the logic states in array order under d, the structure hash under h and the fixed
    /// level under l. Returns null when there is no logic.
    /// </summary>
    public JsonObject Serialize()
    {
        if (logic.Length == 0)
        {
            return null;
        }
        JsonArray logicArray = new JsonArray(logic.Length);
        foreach (QuestLogic questLogic in logic)
        {
            logicArray.Add(questLogic.Serialize());
        }
        if (logicArray.Count == 0)
        {
            return null;
        }

        JsonObject saveData = new JsonObject();
        saveData["d"] = logicArray;

        saveData["h"] = GetSaveHash();
        saveData["l"] = LevelFixed;

        return saveData;
    }

    public void Deserialize(JsonObject _data)
    {
        // The level is restored even when the rest of the data is missing or rejected.
        LevelFixed = JSONHelper.Get(_data, "l", Player.Current.level);
        var logicDatas = JSONHelper.Get<JsonArray>(_data, "d");
        if (logicDatas == null)
        {
            return;
        }

        if (JSONHelper.Get<int>(_data, "h") != GetSaveHash())
        {
            Debug.LogWarning("Quest was modified. Old savedata does not work");
            return;
        }

        // Entries are matched to logic by position, which is why the hash check must pass first.
        for (int i = 0; i < logic.Length; i++)
        {
            QuestLogic logicItem = logic[i];
            JsonObject logicData = logicDatas[i] as JsonObject;

            logicItem.Deserialize(logicData);
        }
    }

    public enum QuestWindowStatus : byte
    {
        Normal = 0,
        ForcedVisible = 1,
        ForcedHidden = 2,
    }
}
