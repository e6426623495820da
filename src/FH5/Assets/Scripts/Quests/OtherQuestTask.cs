/*
 * Describes one quest step: the item the player must hand in, the reward items it pays, and a
 * state of active, sbLoad or done. SetQuestTaskDone changes the state and returns the rewards only
 * once. The owning OtherQuestInfo drives it and stores it through Serialize and Deserialize, which
 * use flat numbered keys for the rewards.
 */
using Mimenia.SDK.Items;
using UnityEngine;


[System.Serializable]
public class OtherQuestTask
{
    /// <summary>
    /// Back-reference to the owning quest; it is excluded from Unity serialization.
    /// </summary>
    [System.NonSerialized] public OtherQuestInfo Quest;
    private OtherQuestState _state;

    public OtherQuestTask(OtherQuestInfo quest)
    {
        this.Quest = quest;
    }

    public OtherQuestTask(OtherQuestInfo quest, Item item, Item[] rewards)
    {
        this.Quest = quest;
        this.Item = item;
        this.RewardItems = rewards;
        this._state = OtherQuestState.active;
    }

    public Item Item { get; private set; }
    public Item[] RewardItems { get; private set; }

    public OtherQuestState State => _state;

    protected internal Item[] SetQuestTaskDone()
    {
        // A second call returns null, which keeps one task from paying its rewards twice.
        if (_state == OtherQuestState.done)
            return null;
        _state = OtherQuestState.done;
        return RewardItems;
    }

    internal void SetQuestTaskSBLoad()
    {
        _state = OtherQuestState.sbLoad;
    }

    #region Serialize | Deserialize

    public virtual void Deserialize(JsonObject data)
    {
        if (data == null)
            return;
        int id = data.Get("i", 0);
        int count = data.Get("c", 0);
        Item = new Item(id, count);
        // The reward count comes from "rewCount", which defaults to 0, so data without it produces
        // an empty reward array.
        RewardItems = new Item[data.Get("rewCount", 0)];
        for (int i = 0; i < RewardItems.Length; i++)
        {
            id = data.Get("iR" + i, 0);
            count = data.Get("cR" + i, 0);
            RewardItems[i] = new Item(id, count);
        }

        // done takes precedence over sbLoad; when neither key is present the task is active.
        this._state = data.ContainsKey("done")
            ? OtherQuestState.done
            : (data.ContainsKey("sbLoad") ? OtherQuestState.sbLoad : OtherQuestState.active);
    }

    public virtual JsonObject Serialize()
    {
        JsonObject data = new JsonObject();

        if (Item != null)
        {
            data.Add("i", Item.id);
            data.Add("c", (int) Item.Count);
        }
        else
        {
            Debug.LogError("item is null in OtherQuestTask");
        }

        if (RewardItems != null)
        {
            data.Add("rewCount", RewardItems.Length);
            int ind = 0;
            // A null slot is written as id 0 and count 0, so later rewards keep their index
            // numbers.
            foreach (Item rr in RewardItems)
            {
                if (rr == null)
                {
                    data.Add("iR" + ind, 0);
                    data.Add("cR" + ind, 0);
                    Debug.LogError("Reward item is null in OtherQuestTask");
                }
                else
                {
                    data.Add("iR" + ind, rr.id);
                    data.Add("cR" + ind, (int) rr.Count);
                }
                ind++;
            }
        }
        else
        {
            // No "rewCount" is written on this path, so Deserialize reads these keys back as no
            // rewards.
            data.Add("iR", 0);
            data.Add("cR", 0);
            Debug.LogError("Reward is null in OtherQuestTask");
        }
        data.Add(this._state == OtherQuestState.done ? "done" : (_state == OtherQuestState.sbLoad ? "sbLoad" : "active"), "active");
        return data;
    }

    #endregion
}
