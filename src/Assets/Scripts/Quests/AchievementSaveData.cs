/*
 * Saves and restores each achievement's progress, level, RewardDone flag and timed submissions
 * under keys built from the achievement's index in AchievementManager.Instance.Achivements, so
 * saved state depends on list order. Data serialized or loaded while the active player is the
 * current one is cached so OnActivated can reload it on switching back. Loading resets
 * SubmitTimes, restarts pruning, recomputes timed progress and refreshes the notification bubble.
 */
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using System;

public class AchievementSaveData : Mimenia.SDK.PlayerStored
{
    public const string NameShort = "asd";
    public const string NameFull = "AchievementSaveData";

    /// <summary>
    /// Last data serialized or deserialized while the active player was the current one.
    /// </summary>
    private JsonObject currentData;

    public override JsonObject Serialize()
    {
        JsonObject result = new JsonObject();
        for (int i = 0; i < AchievementManager.Instance.Achivements.Count; i++)
        {
            // The index prefixes each key, so the achievement at index 2 writes "2_p", "2_l",
            // "2_r" and, when it has submissions, "2_t".
            result.Add(string.Concat(i, "_p"), AchievementManager.Instance.Achivements[i].progress);
            result.Add(string.Concat(i, "_l"), AchievementManager.Instance.Achivements[i].level);
            result.Add(string.Concat(i, "_r"), AchievementManager.Instance.Achivements[i].RewardDone);
            
            // сохранение времен выполнения
            if (AchievementManager.Instance.Achivements[i].SubmitTimes != null && AchievementManager.Instance.Achivements[i].SubmitTimes.Count > 0)
            {
                // Each submission is stored as a [time, amount] pair. The key is left out entirely
                // when there are no submissions.
                JsonArray times = new JsonArray();
                foreach (KeyValuePair<long, int> time in AchievementManager.Instance.Achivements[i].SubmitTimes)
                {
                    JsonArray array = new JsonArray();
                    array.Add(time.Key);
                    array.Add(time.Value);
                    times.Add(array);
                }
                result.Add(string.Concat(i, "_t"), times);
            }
        }

        if (Player.Active.IsCurrent())
        {
            currentData = result;
        }
        return result;
    }

    public override void Deserialize(JsonObject _data)
    {
        // Cached only for the current player, so loading a visited player's data does not replace
        // it.
        if (Player.Active.IsCurrent())
        {
            currentData = _data;
        }

        for (int i = 0; i < AchievementManager.Instance.Achivements.Count; i++)
        {
            // Missing keys fall back to 0 or false, which resets that achievement.
            AchievementManager.Instance.Achivements[i].progress = _data.Get(string.Concat(i, "_p"), 0);
            AchievementManager.Instance.Achivements[i].level = _data.Get(string.Concat(i, "_l"), 0);
            AchievementManager.Instance.Achivements[i].RewardDone = _data.Get(string.Concat(i, "_r"), false);
            // Always assigned here, even without saved times, so SubmitProgressInTime always finds
            // a dictionary after loading.
            AchievementManager.Instance.Achivements[i].SubmitTimes = new Dictionary<long, int>();
            
            // загрузка времен выполнения
            JsonArray submitTimes = _data.Get(string.Concat(i, "_t"), (JsonArray)null);
            if (submitTimes != null)
            {
                foreach (JsonArray array in submitTimes)
                {
                    // A malformed pair, or a duplicate time that makes Dictionary.Add throw, is
                    // logged and skipped while the remaining pairs still load.
                    try
                    {
                        long t = long.Parse(array[0].ToString());
                        int v = int.Parse(array[1].ToString());
                        AchievementManager.Instance.Achivements[i].SubmitTimes.Add(t, v);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("AchievementSaveData desrialize error: \n" + e);
                    }
                }
                // Every achievement in this loop passes the same submitTimeRoutine field by
                // reference to this StartCoroutine overload.
                AchievementManager.Instance.StartCoroutine(
                    AchievementManager.Instance.Achivements[i].CheckSubmitTimes(), ref submitTimeRoutine);
                // For timed achievements the saved "_p" value is replaced by the sum of the loaded
                // submissions.
                AchievementManager.Instance.Achivements[i].progress = AchievementManager.Instance.Achivements[i].GetProgressForTime();
            }
        }
        // Refreshes the bubble once every achievement has been loaded.
        AchievementManager.Instance.Notification();
    }

    Coroutine submitTimeRoutine;

    /// <summary>
    /// Вызывается при переключении на игрока, отобрать данные, отложенные до активации.
    /// </summary>
    public override void OnActivated()
    {
        // Re-applies the cached data of the current player.
        Deserialize(currentData); // загрузка отложенных данных игрока
    }
}
