/*
 * Describes a car quest that adds a name, a special flag and a nested base QuestInfo to the shared
 * task and reward logic it inherits from OtherQuestInfo. The reward getters first read the nested
 * quest's rewards and fall back to the per-task rewards only when the nested quest gives none of
 * that item. Deserialize must run before the getters, because it is what creates the nested quest.
 * It also marks that quest as Helicopter type.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using UnityEngine;

public class CarQuestInfo : OtherQuestInfo
{
    public string Name { get; set; }
    public bool IsPremade { get; set; }
    public bool IsSpecialQuest { get; set; }
    public int Number { get; set; }

    public QuestInfo quest;

    #region Methods
    /// <summary>
    /// Sums Experience items from the nested quest's rewards; for example 50 there returns 50 and
    /// the tasks are ignored. Only when that sum is 0 does it add up task rewards, so tasks giving
    /// 10 and 20 return 30.
    /// </summary>
    public int GetExpReward()
    {
        if (tasks == null)
        {
            return 0;
        }

        int totalExp = 0;
        int expId = Player.Current.Items.Experience.id;

        foreach (var item in _QuestHelper.ToItems(quest.rewards))
        {
            if (item.id == expId)
                totalExp += (int)item.Count;
        }
        if (totalExp == 0)
        {
            foreach (var task in tasks)
            {
                foreach (var item in task.RewardItems)
                {
                    if (item.id == expId)
                        totalExp += (int) item.Count;
                }
            }
        }
        return totalExp;
    }

    /// <summary>
    /// Same two-step sum as GetExpReward but for Coins, and without the early return for a null
    /// task array.
    /// </summary>
    public int GetCoinReward()
    {
        int totalCoins = 0;
        int coinId = Player.Current.Items.Coins.id;

        foreach (Item item in _QuestHelper.ToItems(quest.rewards))
        {
            if (item.id == coinId)
                totalCoins += (int) item.Count;
        }
        if (totalCoins == 0)
        {
            foreach (var task in tasks)
            {
                foreach (var item in task.RewardItems)
                {
                    if (item.id == coinId)
                        totalCoins += (int) item.Count;
                }
            }
        }
        return totalCoins;
    }

    /// <summary>
    /// Проверка есть ли у игрока все для выполнения задания.
    /// </summary>
    /// <returns></returns>
    public bool IsReady()
    {
        // Collects the Item of every non-null task, done or not, so the check asks for the full
        // set of required items.
        List<Item> neededItems = new List<Item>();
        foreach (OtherQuestTask task in tasks)
        {
            if (task != null)
                neededItems.Add(task.Item);
        }
        return Player.Current.Items.CanRemoveItems(neededItems);
    }

    public override void Deserialize(JsonObject data, Player _player = null)
    {
        // The base call fills tasks, rewards and state first; the fields below add to that.
        base.Deserialize(data);

        if (data != null)
        {
            Name = data.Get<string>("qname", null);
            // Only the presence of the key matters, which matches Serialize writing "spec" only
            // when the flag is true.
            IsSpecialQuest = data.ContainsKey("spec");
            if (data.ContainsKey("base_quest"))
            {
                if (_player == null)
                {
                    quest = new QuestInfo();
                    quest.Deserialize(data.Get<JsonObject>("base_quest", null));
                }
                else
                {
                    // With a player given, the base quest is built through its DeliveryQuests
                    // instead of a plain QuestInfo.
                    quest = _player.DeliveryQuests.LoadQuest(data.Get<JsonObject>("base_quest", null));
                }
            }
            else
            {
                quest = new QuestInfo();
            }
            // Overwrites whatever type the loaded base quest had, on every path where data is not
            // null.
            quest.type = QuestType.Helicopter;
        }  
    }

    public override JsonObject Serialize()
    {
        JsonObject data = base.Serialize();

        data.Add("qname", this.Name);
        if (IsSpecialQuest)
        {
            data.Add("spec", IsSpecialQuest);
        }
        this.serialized = data;
        // The nested quest is written under its own key so Deserialize can rebuild it from
        // "base_quest".
        this.serialized["base_quest"] = quest.Serialize();
        return this.serialized;
    }

    #endregion
}
