/*
 * The railway station entity that every train belongs to. It counts how many trains have been
 * sent, works out the cooldown for each send from an expression, and handles the player selecting
 * the station on the map. Init subscribes to the player's after-load event, and that handler
 * attaches OnSelect to the map object's first-select event; Destroy removes both. On selection it
 * walks the bought trains, takes rewards from any train standing at the station, and opens the
 * speed-up window for the first train still travelling. The nested Request class holds one train
 * task: the requested item, a completion flag, the rewards and the source quest, all saved to and
 * loaded from JSON.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using Item = Mimenia.SDK.Items.Item;

[RequireComponent(typeof(ComponentMapObject))]
[EntityFriendKeepBehaviour]
public class EntityRailway : EntityRepairable
{
    /// <summary>
    /// Filled lazily by Trains from the current player's entities. It is reset to null when the
    /// view is disabled or the entity destroyed, so the next read queries the entities again.
    /// </summary>
    private EntityTrain[] trains;

    [NonSerialized]
    public int SendCount = 0;

    public int Level = 5;

    [SerializeField]
    [Tooltip("Суммарное количество отправленных поездов")]
    [ExpressionArgument("C", 0d, "Суммарное количество отправленных поездов")]
    [ExpressionArgument("L", 0d, "Уровень игрока")]
    private Expression cooldown = new Expression("min( 60 + C * 60, 18000)");

    /// <summary>
    /// Paid out in place of all per-request rewards while IsFirst is set; see
    /// EntityTrain.TakeRewards.
    /// </summary>
    public Item[] FirstReward = new Item[1];

    public EntityTrain[] Trains
    {
        get
        {
            if (trains == null)
                trains = Player.Current.Entities.GetEntities<EntityTrain>().ToArray();
            return trains;
        }
    }

    /// <summary>
    /// Cooldown для отправки каждого поезда, сек
    /// </summary>
    public int Cooldown
    {
        get
        {
            float baseTime = (float)
                cooldown.Evaluate(
                        new Expression.Arg("C", SendCount),
                        new Expression.Arg("L", Player.level)
                    );

            // The time upgrade factor is applied before rounding. For example, 240 s with a factor
            // of 0.5 rounds to 120.
            return Mathf.RoundToInt(baseTime * Job.Settings.GetUpgradeKoef(ComponentJobQueue.UpgradeType.Time));
        }
    }

    public float ExpKoef
    {
        get { return Job.Settings.GetUpgradeKoef(ComponentJobQueue.UpgradeType.Experience); }
    }

    public bool IsAvailible
    {
        // Trains check this on load before they summon themselves, so a station below the player's
        // level or not yet repaired keeps them idle.
        get { return Level <= Player.level && IsRepaired; }
    }

    /// <summary>
    /// Set by a successful repair. While it is true, EntityTrain reports every request as complete
    /// and pays FirstReward, and TakeRewards clears it afterwards.
    /// </summary>
    public bool IsFirst { get; set; }
    
    protected override void Init()
    {
        base.Init();
        Player.OnAfterLoaded += Player_OnAfterLoaded;
    }

    private void Player_OnAfterLoaded(Player player, bool arg2)
    {
        // The handler removes itself first, so later reloads do not run it again.
        Player.OnAfterLoaded -= Player_OnAfterLoaded;
        ComponentMapObjectData map = GetData<ComponentMapObjectData>();
        // Removing the handler before adding it keeps a single OnSelect subscription even if this
        // runs more than once.
        map.OnSelectFirst -= OnSelect;
        map.OnSelectFirst += OnSelect;
    }

    public override bool TryRepair(bool _forced = false)
    {
        if (base.TryRepair(_forced))
        {
            IsFirst = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only when it opened the speed-up window.
    /// </summary>
    public bool OnSelect(bool isCurrent)
    {
        if (!isCurrent)
            return false;

        // If the player is below the station level, the required level is shown as floating text
        // and nothing else happens.
        if (Level > Player.level)
        {
            SoaringText.instance.Init(Level, 1);
            return false;
        }

        for (int i = 0; i < Trains.Length; i++)
        {
            if (!Trains[i].IsBought)
                continue;

            // Trains standing at the station hand over their rewards first; TakeRewards itself
            // does nothing unless every request is done.
            if (Trains[i].Train.available)
                Trains[i].TakeRewards();

            // A train counts as travelling when its arrival time is not negative and not yet
            // reached; SpeedUp sets -1 to pass this check. The first travelling train opens the
            // window and ends the loop, so later trains are not visited.
            if (Trains[i].NextArriveTime >= 0 && Trains[i].NextArriveTime >= Clocks.time)
            {
                GUIManager.Instance.OpenWindow<UISpeedUpTrain>(this);
                return true;
            }
            else if (!Trains[i].Train.available)
                SoaringText.instance.Init(Language.Get("TrainComes"));
        }

        return false;
    }

    protected override void OnViewDisable()
    {
        trains = null;
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        trains = null;

        ComponentMapObjectData map = GetData<ComponentMapObjectData>();
        map.OnSelectFirst -= OnSelect;

        Player.OnAfterLoaded -= Player_OnAfterLoaded;
        base.Destroy(_isClearing, _removeViewObject);
    }

    public override JsonObject Serialize()
    {
        JsonObject r = base.Serialize();
        // Only the send counter is added to the base entity data; Deserialize reads it back with 0
        // as the default.
        r["s"] = SendCount;
        return r;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        SendCount = JSONHelper.Get(_data, "s", 0);
    }

    public class Request : ISerializable<JsonObject>
    {
        /// <summary>
        /// Запрашиваемый предмет
        /// </summary>
        public Item Item;
        /// <summary>
        /// Комплит реквеста
        /// </summary>
        public bool IsComplete;
        /// <summary>
        /// Награда за реквест
        /// </summary>
        public Item[] Rewards;

        public QuestInfo BaseQuest;

        public Request() { }

        public Request(QuestInfo _quest)
        {
            // Only the first task's item is kept; any extra tasks are logged and dropped.
            if (_quest.tasks.Count > 1)
            {
                Debug.LogWarning("Train got a task with " + _quest.tasks.Count + " requests. Only first item saved.");
            }
            Item = _quest.tasks.First(null).Item;
            BaseQuest = _quest;
            List<Item> rewards = new List<Item>(_quest.rewards.Count);
            foreach (var reward in _quest.rewards)
            {
                rewards.Add(reward.Item);
            }
            Rewards = rewards.ToArray();
        }

        public Request(JsonObject _data)
        {
            Deserialize(_data);
        }

        public JsonObject Serialize()
        {
            JsonObject r = new JsonObject();
            r["i"] = Item.Serialize();

            // The completion flag is written only when it is true; Deserialize treats a missing
            // "c" as false.
            if (IsComplete)
                r["c"] = IsComplete;

            JsonArray rew = new JsonArray(Rewards.Length);
            for (int i = 0; i < Rewards.Length; i++)
            {
                rew.Add(Rewards[i].Serialize());
            }
            r["rew"] = rew;
            r["q"] = BaseQuest.Serialize();
            return r;
        }

        public void Deserialize(JsonObject _data)
        {
            Item = new Item(JSONHelper.Get<JsonObject>(_data, "i"));
            IsComplete = JSONHelper.Get(_data, "c", false);

            JsonArray rew = JSONHelper.Get<JsonArray>(_data, "rew");
            // A missing "rew" array gives an empty reward array rather than null.
            if (rew != null)
            {
                Rewards = new Item[rew.Count];

                for (int i = rew.Count - 1; i >= 0; i--)
                {
                    Rewards[i] = new Item((JsonObject)rew[i]);
                }
            }
            else
            {
                Rewards = new Item[0];
            }
            // BaseQuest is always a new QuestInfo. It is filled from "q" only when that key
            // exists, and its type is set to Railway whatever was saved.
            BaseQuest = new QuestInfo();

            if(_data.ContainsKey("q"))
            {
                BaseQuest.Deserialize(JSONHelper.Get<JsonObject>(_data, "q"));
            }
            BaseQuest.type = QuestType.Railway;
        }
    }
}
