/*
 * Maps quest reward and task types to the item system. Item-based types resolve to the
 * ItemCategory type and the ItemDatabase instance, and every other type resolves to null. Progress
 * for item get and sell tasks is read from the current player's inventory count. The hooks for
 * giver unlocking, icons and quest state changes return fixed values or do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Quests
{
    public static class QuestConnections
    {
        public static Type GetQuestObjectCategory(QuestRewardType type)
        {
            if (type == QuestRewardType.Items)
            {
                return typeof(ItemCategory);
            }

            return null;
        }

        public static Type GetQuestObjectCategory(QuestTaskType type)
        {
            if (type == QuestTaskType.Items_Get || type == QuestTaskType.Items_Sell || type == QuestTaskType.Items_Use)
            {
                return typeof(ItemCategory);
            }
            return null;
        }

        public static Database GetQuestObjectDB(QuestRewardType type)
        {
            if (type == QuestRewardType.Items)
			{
                return ItemDatabase.instance;
            }

            return null;
        }

        public static Database GetQuestObjectDB(QuestTaskType type)
        {
            if (type == QuestTaskType.Items_Get || type == QuestTaskType.Items_Sell || type == QuestTaskType.Items_Use)
            {
                return ItemDatabase.instance;
            }
            return null;
        }

        /// <summary>
        /// Returns an empty list for every input.
        /// </summary>
        public static List<int> GetAvaliableTasks(QuestTaskType task, List<int> categoryList)
        {
            List<int> tasks = new List<int>();

            if (task == QuestTaskType.Items_Sell)
            {
                List<ItemCategory> itemsCategory = new List<ItemCategory>();
                foreach (int i in categoryList)
                {
                    itemsCategory.Add((ItemCategory)i);
                }
            }

            return tasks;
        }

        public static bool CheckQuestGiverUnlock(QuestType type, byte id)
        {
            // Every quest giver counts as unlocked.
            return true;
        }

        public static bool NeedSaveProgress(QuestTaskType type)
        {
            // GetTaskProgress reads item get and sell progress live, so those tasks and Entity_Get
            // are left out of saved progress.
            return type != QuestTaskType.Items_Sell && type != QuestTaskType.Items_Get && type != QuestTaskType.Entity_Get;
        }
        
        public static int GetTaskProgress(QuestTask task)
        {
            if (task.type == QuestTaskType.Items_Sell || task.type == QuestTaskType.Items_Get)
            {
                // Progress is the player's current count of the task item, so selling or using
                // items can lower it.
                return Player.Current.Items.ItemCount(task.itemID);
            }

            return 0;
        }

        public static Sprite GetQuestIcon(QuestType type, byte giver)
        {
            return null;
        }

        public static void SetPending(QuestInfo quest)
        {
        }

        public static void SetActive(QuestInfo quest)
        {
        }

        public static void SetActiveOnLoad(QuestInfo quest)
        {
        }

        /// <summary>
        /// Always reports success.
        /// </summary>
        public static bool SetDone(QuestInfo quest)
        {
            return true;
        }
    }
}
