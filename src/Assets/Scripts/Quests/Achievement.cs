/*
 * Holds one tiered achievement: its list of levels with goals and rewards, the current level and
 * progress, and an optional time window. Progress is either added up directly or, when
 * achievementTime is above zero, rebuilt as the sum of timestamped submissions, which
 * CheckSubmitTimes prunes as they age out of the window. GetReward pays out the current level and
 * either moves to the next level, carrying over any surplus progress, or marks the whole
 * achievement as rewarded. compare scores two achievements so that List.Sort puts the most
 * relevant ones first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
    [System.Serializable]
    public class AchievementLevel
    {
        [Tooltip("Целевой прогресс")]
        public int goal;

        [Tooltip("Награда")]
        public Item reward;

        [Tooltip("Награда экспой")]
        public int ExpReward;
    }
    [System.Serializable]
    public class Achievement
    {
        [Tooltip("Наименование")]
        public string name;

        /// <summary>
        /// Ordered tiers. The level field indexes this list, and each tier's goal is the threshold
        /// that progress is measured against.
        /// </summary>
        [Tooltip("Уровни ачивки")]
        public List<AchievementLevel> levels = new List<AchievementLevel>();

        [Tooltip("Время, за которое должна быть выполенна ачивка (c.)")]
        public long achievementTime;
        /// <summary>
        /// Maps a Clocks.time stamp to the amount submitted at that stamp. As a property it is not
        /// serialized by Unity; in the shown code only AchievementSaveData.Deserialize assigns it,
        /// and SubmitProgressInTime needs it to be non-null.
        /// </summary>
        public Dictionary<long, int> SubmitTimes { get; set; }

        /// <summary>
        /// AchievementManager uses this to choose which game event feeds progress. questTypeNeeded,
        /// itemIds and EntityCategory are filters read only by some of those event types.
        /// </summary>
        [Tooltip("Тип ачивки")]
        public AchievementType actionType;
        [Tooltip("Тип квеста")]
        public QuestType questTypeNeeded;
        [SerializeField, Id(typeof(ItemDatabase)), Tooltip("Айдишники айтемов")]
        public List<int> itemIds;
        [Tooltip("Категории сущностей"), SerializeField]
        public EntityCategory[] EntityCategory;

        [Tooltip("Текущий прогрес")] public int progress;
        [Tooltip("Текущий уровень")] public int level;
        /// <summary>
        /// Returns -1 when level falls outside levels, for example when levels is empty or the
        /// index is past the last tier.
        /// </summary>
        public int maxProgress { get { return levels.IsInRange(level) ? levels[level].goal : -1; } }
        public bool done { get { return progress >= maxProgress; } }
        public static int compare(Achievement x, Achievement y)
        {
            float xp, yp;
            if (Player.Active.IsCurrent())
            {
                // When the achievement is on its last tier and already rewarded, the score is
                // fixed at -20, which sinks it to the bottom. Otherwise the score is the fraction
                // of the goal reached, so 5 of 10 gives 0.5, and a done achievement gains 1 (10 of
                // 10 scores 2).
                xp = x.level == x.levels.Count - 1 && x.RewardDone ? -20f : (float)x.progress / (float)x.maxProgress;
                if (x.done) { xp += 1f; }
                if (x.RewardDone) { xp -= 5f; }
                yp = y.level == y.levels.Count - 1 && y.RewardDone ? -20f : (float)y.progress / (float)y.maxProgress;
                if (y.done) { yp += 1f; }
                if (y.RewardDone) { yp -= 5f; }
            }
            else
            {
                // When viewing a player other than the current one, the score is the tier plus the
                // fraction, so level 2 at 3 of 6 scores 2.5.
                xp = x.level + (float)x.progress / (float)x.maxProgress;
                yp = y.level + (float)y.progress / (float)y.maxProgress;
            }

            // A higher score returns -1, so List.Sort puts the higher score first.
            if (xp > yp) { return -1; }
            if (xp < yp) { return 1; }
            return 0;
        }

        /// <summary>
        /// Reports completion only when a real goal exists (maxProgress above zero). With goal 10
        /// and progress 8, submitting 3 makes progress 11 and returns true.
        /// </summary>
        public bool SubmitProgress(int progressAmount = 1)
        {
            progress += progressAmount;
            if ((maxProgress > 0) && (progress >= maxProgress))
            {
                return true;
            }
            return false;
        }

        Coroutine submitTimeRoutine;
        /// <summary>
        /// Stamps sharing the same Clocks.time value are merged into one entry. progress is then
        /// overwritten with the sum of every stored entry, not increased. The method always returns
        /// true, so callers run Notification on every submission and let it decide whether anything
        /// is ready.
        /// </summary>
        public bool SubmitProgressInTime(int progressAmount = 1)
        {
            long time = Clocks.time;
            if (!SubmitTimes.ContainsKey(time))
            {
                SubmitTimes.Add(time, progressAmount);
                AchievementManager.Instance.StartCoroutine(CheckSubmitTimes(), ref submitTimeRoutine);
            }
            else
            {
                SubmitTimes[time] += progressAmount;
            }
            progress = GetProgressForTime();
            return true;
        }

        public bool RewardDone { get; set; }
        public void GetReward()
        {
            // Returns early once the final tier has been rewarded, so repeated calls grant
            // nothing.
            if (RewardDone) { return; }

            GameObject buildingView = AchievementManager.Instance.AchievementBuildingView != null ?
                AchievementManager.Instance.AchievementBuildingView.gameObject :
                AchievementManager.Instance.gameObject;

            // If the item reward cannot be added, the method stops before granting experience,
            // advancing the level or notifying, so the claim can be retried.
            if (!Player.Current.Items.AddItem(levels[level].reward,
                   buildingView,
                   StatisticTag.Quests,
                   ProcessMethod.Add,
                   DisplayType.Drop)) { return; }

            Player.Current.Items.AddItem(new Item(Player.Current.Items.Experience.Data, levels[level].ExpReward),
                   buildingView,
                   StatisticTag.Quests,
                   ProcessMethod.Add,
                   DisplayType.Normal);

            // The surplus carries into the next tier: progress 12 on goal 10 becomes 2 at level +
            // 1.
            if (level < levels.Count - 1)
            {
                progress -= levels[level].goal;
                level++;
            }
            else
            {
                RewardDone = true;
            }

            // Refreshes the building bubble, since this achievement may no longer be claimable.
            AchievementManager.Instance.Notification();
        }

        /// <summary>
        /// Prunes SubmitTimes without touching progress. progress is recomputed only by
        /// SubmitProgressInTime and by AchievementSaveData.Deserialize.
        /// </summary>
        public IEnumerator CheckSubmitTimes()
        {
            if (SubmitTimes != null && SubmitTimes.Count > 0)
            {
                // Works on a sorted snapshot of the keys, so entries can be removed from the
                // dictionary while looping.
                List<long> submitKeys = SubmitTimes.Keys.OrderBy(k => k).ToList();
                long targetTime = Clocks.time - achievementTime;
                long minTime = targetTime;
                // Drops entries older than achievementTime before now and stops at the first key
                // that is still inside the window. With achievementTime 60, now 1000 and keys 900
                // and 950, key 900 is removed and minTime ends at 950.
                for (int i = 0; i < submitKeys.Count; i++)
                {
                    minTime = submitKeys[i];
                    if (minTime >= targetTime) { break; }
                    SubmitTimes.Remove(minTime);
                }
                // Second pass over the same snapshot, waiting one frame before each key. Removing
                // a key that is already gone has no effect on a Dictionary.
                foreach (long time in submitKeys)
                {
                    yield return null;
                    if (time < minTime - achievementTime) { SubmitTimes.Remove(time); }
                    else if (time < minTime) { minTime = time; }
                    else if (time > minTime + achievementTime) { SubmitTimes.Remove(minTime); minTime = time; }
                }
            }
            yield return null;
        }

        public int GetProgressForTime()
        {
            int progress = 0;
            foreach (KeyValuePair<long, int> time in SubmitTimes)
            {
                progress += time.Value;
            }
            return progress;
        }
    }
}
