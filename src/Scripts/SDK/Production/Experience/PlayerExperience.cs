/*
 * Turns experience items into player levels using per-level thresholds from a level table supplied
 * by DataManager. check spends held experience in whole thresholds, raising the level once per
 * threshold, until the count falls short or the table ends. Extension methods compute the
 * experience still needed, force a level-up by granting the missing amount, and split progress
 * into quarters.
 */
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK{
	[System.Serializable]
    public class SingleLevedData{
		public int tutorialQuests;
		public int easyQuests;
		public int experience = 100;
		public float challengeChance = 0.05f;
		public List<Item> reward = new List<Item>();
    }
	
    public class PlayerExperience : MonoBehaviour {
        public SingleLevedData[] levels;
        static public PlayerLevelHandler LevelUpEvent;
        public static PlayerExperience instance
        {
            get {
                return DataManager.levelData;
            }
        }
        public static int maxExp{get{
            // Level L uses table entry L-1; at or beyond the table length it returns -1, which
            // stops check from leveling further.
            return (Player.Current.level >= instance.levels.Length)? -1:instance.levels[Player.Current.level-1].experience;
        }}

        public static void check()
        {
			int cmaxExp = maxExp;
            int itemId = ItemDatabase.instance.expId;

			// With thresholds 100 then 120 and 250 held, 100 is spent, then 120, leaving 30 and
			// two levels gained.
			while (cmaxExp > 0 && Player.Current.Items.ItemCount(itemId) >= cmaxExp){
				Player.Current.Items.RemoveItem(itemId, cmaxExp, null, StatisticTag.NONE);
				Player.Current.level++;

				cmaxExp = maxExp;
			}
        }

		public static void TakeReward(){
			// Grants the rewards of the entry at level-1, the same entry whose threshold belongs
			// to the current level.
			Player.Current.Items.AddItems(instance.levels[Player.Current.level-1].reward, null, StatisticTag.LEVELUP);
		}

		static public List<Item> BasicReward(int level){
			List<Item> ans = new List<Item>(){
				new Item(ItemDatabase.instance.basicCurrencyId, 0),
				new Item(ItemDatabase.instance.bankCurrencyId, 0)
			};

			// Out-of-range levels get both currencies with count 0.
			if (level < 1 || level > instance.levels.Length)
				return ans;
			
			for (var i = 0; i < ans.Count; i++) {
				Item it = ans[i];
				// Copies the count of a matching reward item; a currency absent from the level's
				// rewards stays at 0.
				Item curIt = instance.levels[level -1].reward.Find(r => r.id == it.id);
				if (curIt != null)
					it.Count = curIt.Count;
			}
			return ans;
		}
    }

    public static class _PlayerExperience{
        public static int ExpNeedToLevel(this Player _player){
            if (!PlayerExperience.instance.levels.IsInRange(_player.level-1)) return 0;
            return PlayerExperience.instance.levels[_player.level-1].experience-(int)_player.Items.Experience.Count;
        }
        public static int ExpNeedToLevel(this Player _player, int _level){
            if (_player.level >= _level)
                return 0;
            
            int expNeedLevelUp = 0;
			// Sums thresholds from the current level up to, not including, the target, minus held
			// experience, floored at 0. From level 2 to 4 with thresholds 120 and 150 and 50 held:
			// 270 - 50 = 220.
			for (int i = _player.level-1;i<_level-1;i++)
				if (PlayerExperience.instance.levels.IsInRange(i))
                	expNeedLevelUp += PlayerExperience.instance.levels[i].experience;
            
            return Mathf.Max(expNeedLevelUp-(int)_player.Items.Experience.Count, 0);
        }

        public static void LevelUp(this Player _player){
            _player.Items.AddItem(_player.Items.Experience.id, _player.ExpNeedToLevel(), null, StatisticTag.NONE, ProcessMethod.Force);
        }

        public static int LevelQuater(this Player _player){
            // A quarter of the threshold via a right shift by 2: threshold 100 gives 25, so 60
            // held gives 2, capped at 3.
            int levQuater = PlayerExperience.instance.levels[_player.level-1].experience >> 2;
            int quater = (int) _player.Items.Experience.Count / levQuater;
            if (quater <= 0)
                return 0;
            return (quater >= 3)? 3:quater;
        }
    }
}
