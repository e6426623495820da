/*
 * Holds a quest made of tasks, each asking for one item and paying reward items, together with the
 * rewards collected so far and the quest state. Completion goes through the tasks: SetDone and
 * SetTaskDone ask each task to mark itself done and append the reward array it returns to the
 * rewards list. Serialize and Deserialize store tasks, reward arrays and state in a JsonObject and
 * keep the last one in the serialized field. Clone deep-copies the tasks by passing each one
 * through that JSON form, so the copy's tasks refer back to the copy.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;

[System.Serializable]
public class OtherQuestInfo
{
    public OtherQuestState state;
    /// <summary>
    /// Last JsonObject read or written by this quest; derived classes reuse it in their Serialize.
    /// </summary>
    protected JsonObject serialized;
    
    public OtherQuestTask[] tasks = new OtherQuestTask[0];
    /// <summary>
    /// Each entry is the reward array of one completed task.
    /// </summary>
    public List<Item[]> rewards = new List<Item[]>();

    public OtherQuestInfo(OtherQuestTask[] tasks)
    {
        this.tasks = tasks;
        this.state = OtherQuestState.active;
    }

    public OtherQuestInfo() { }

    /// <summary>
    /// Вернет награды к заданиям, которые еще надо забрать
    /// </summary>
    /// <returns></returns>
    public List<Item[]> SetDone()
    {
        // Skips tasks that are already done. Each remaining task's rewards are appended to the
        // rewards collected earlier, and the whole list is returned.
        foreach (var task in tasks)
        {
            if (task.State != OtherQuestState.done)
            {
                rewards.Add(task.SetQuestTaskDone());
            }
        }
        state = OtherQuestState.done;
        return rewards;
    }

    /// <summary>
    /// Returns false at the first unfinished task and leaves the state unchanged. When every task
    /// is done, or there are none, it also marks the quest done.
    /// </summary>
    public bool CheckTasksDone()
    {
        foreach (var task in tasks)
        {
            if (task.State != OtherQuestState.done)
            {
                return false;
            }
        }
        state = OtherQuestState.done;
        return true;
    }

    public void SetTaskDone(OtherQuestTask pTask)
    {
        // SetQuestTaskDone returns null for a task that is already done, so that case appends a
        // null entry, which Serialize skips.
        rewards.Add(pTask.SetQuestTaskDone());
    }

    public void SetTaskLoad(OtherQuestTask pTask)
    {
        // Only an active task moves to sbLoad; done or sbLoad tasks are left alone.
        if (pTask.State == OtherQuestState.active)
        {
            pTask.SetQuestTaskSBLoad();
        }
    }

    /// <summary>
    /// Вернет список того, что просят сделать.
    /// </summary>
    /// <returns></returns>
    public List<Item> NeededItemQuest()
    {
        List<Item> result = new List<Item>();

        foreach (var task in tasks)
        {
            // Tasks in the sbLoad state still count as needed, because only done tasks are
            // skipped.
            if (task.State != OtherQuestState.done)
                result.Add(task.Item);
        }

        return result;
    }

    #region Serialize | Deserialize

    public virtual void Deserialize(JsonObject data, Player _player = null)
    {
        // A null input leaves the current tasks, rewards and state as they are.
        if (data == null)
            return;
        serialized = data;
        
        // Tasks are replaced only when the key is present. Each task is written back to its own
        // index, so the reverse loop keeps the JSON order.
        JsonArray jsonTasks = data.Get<JsonArray>("tasks", null);
        if (jsonTasks != null)
        {
            tasks = new OtherQuestTask[jsonTasks.Count];
            for (int i = jsonTasks.Count-1; i >= 0 ; i--)
            {
                var taskData = (JsonObject) jsonTasks[i];
                tasks[i] = new OtherQuestTask(this);
                tasks[i].Deserialize(taskData);
            }
        }
        
        // Reward entries are appended from the last JSON element to the first. An entry can be a
        // single object, read as a one-item array, or an array of objects; missing ids and counts
        // become 0.
        JsonArray jsonRewards = data.Get<JsonArray>("rew", null);
        if (jsonRewards != null)
        {
            rewards = new List<Item[]>();
            for (int i = jsonRewards.Count-1; i >= 0; i--)
            {
                Item[] rewardItems;
                bool jsonContainsItem = jsonRewards[i] is JsonArray;
                if(!jsonContainsItem)
                {
                    rewardItems = new Item[1];
                    JsonObject itemData = (JsonObject) jsonRewards[i];
                    int id = itemData.Get("iR", 0);
                    int count = itemData.Get("cR", 0);
                    rewardItems[0] = new Item(id, count);
                    rewards.Add(rewardItems);
                }
                else
                {
                    JsonArray items = (JsonArray) jsonRewards[i];
                    rewardItems = new Item[items.Count];
                    for (int d = items.Count - 1; d >= 0; d--)
                    {
                        JsonObject itemData = (JsonObject) items[d];
                        int id = itemData.Get("iR", 0);
                        int count = itemData.Get("cR", 0);
                        rewardItems[d] = new Item(id, count);
                    }
                    rewards.Add(rewardItems);
                }
            }
        }
        // The state is taken from whether a "done" key exists, so any other state loads as active.
        this.state = data.ContainsKey("done") ? OtherQuestState.done : OtherQuestState.active;
    }

    public virtual JsonObject Serialize()
    {
        JsonObject data = new JsonObject();

        if (tasks != null)
        {
            var jsonTasks = new JsonArray();
            foreach (var task in tasks)
            {
                if (task != null)
                    jsonTasks.Add(task.Serialize());
            }
            data.Add("tasks", jsonTasks);
            // The key name carries the state and the value is ignored, matching the ContainsKey
            // check in Deserialize.
            data.Add(this.state == OtherQuestState.done ? "done" : "active", "active");
        }
        else
        {
            Debug.LogError("tasks is null in quest");
        }

        if (rewards != null)
        {
            var rew = new JsonArray();
            // Every reward entry is written in array form, and null entries or null items are left
            // out.
            foreach (var reward in rewards)
            {
                if (reward == null)
                    continue;
                var rewardItems = new JsonArray();
                foreach (var r in reward)
                {
                    if (r == null)
                        continue;
                    var jsonRew = new JsonObject();
                    jsonRew.Add("iR", r.id);
                    jsonRew.Add("cR", (int) r.Count);
                    rewardItems.Add(jsonRew);
                }
                rew.Add(rewardItems);
            }
            data.Add("rew", rew);
        }
        else
        {
            Debug.LogError("reward is null in quest");
        }

        this.serialized = data;
        return this.serialized;
    }

    #endregion

    public OtherQuestInfo Clone()
    {
        // MemberwiseClone shares every reference, including serialized, so tasks and rewards are
        // replaced below.
        OtherQuestInfo info = MemberwiseClone() as OtherQuestInfo;
        if (tasks != null)
        {
            info.tasks = new OtherQuestTask[tasks.Length];
            for (int i = 0; i < tasks.Length; i++)
            {
                if (tasks[i] == null)
                    continue;
                info.tasks[i] = new OtherQuestTask(info);
                // The serialize-deserialize round trip gives each copied task its own Item and
                // reward array and points it at the clone.
                info.tasks[i].Deserialize((JsonObject) tasks[i].Serialize());
            }
        }
        if (rewards != null)
            info.rewards = new List<Item[]>(rewards);
        return info;
    }
}
