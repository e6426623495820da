/*
 * Settings of a job queue: recipes, queue slots with a price formula, and an upgrade track. The
 * sum of all upgrade levels bought so far selects the next entry in Upgrades as the price, while
 * each upgrade type keeps its own level and its growth per level in UpgradeSettings, where zero
 * means the type never upgrades. TryUpgrade raises a type only when its level equals the lowest
 * level among upgradeable types, so the types advance in turns. After a successful payment the
 * level rises and OnUpgradeLevelChanged fires with the new level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Entities {
	public class ComponentJobQueueSettings : ComponentSettingsBase {
		[Serializable]
		public class UpgradeLevel {
			[Serializable]
			public class Price {
				public Item[] Items = new Item[0];
			}

			public Price[] Prices = new Price[0];
		}

		public static event Action<ComponentJobQueueSettings, ComponentJobQueue.UpgradeType, int> OnUpgradeLevelChanged;

		public List<ItemCraftData> RecipeList = new List<ItemCraftData>();
		public byte queueSlotsBasic;
		public byte queueSlotsMax;
		[ExpressionArgument("i", 1, "Номер покупаемого слота")]
		public Expression SlotPrice = new Expression(string.Empty);
		public Sprite CollectorImage;

		public bool AllowUpgrades;
		public List<UpgradeLevel> Upgrades = new List<UpgradeLevel>();
		[Tooltip("Прирост множителя за уровень улучшения, по типам. 0 - тип не улучшается")]
		public float[] UpgradeSettings = new float[ComponentJobQueue.UpgradeTypeNames.Length];
		[SerializeField]
		private int[] upgradeLevels = new int[ComponentJobQueue.UpgradeTypeNames.Length];

		public bool UpgradesPossible {
			get { return AllowUpgrades && Upgrades.Count > 0; }
		}

		public ItemCraftData GetRecipe(int _itemId) {
			// Returns the first recipe whose item id matches, or null.
			return RecipeList.Find(t => t.Item.id == _itemId);
		}

		public ItemCraftData GetRecipe(ItemData _item) {
			return _item != null ? GetRecipe(_item.id) : null;
		}

		public bool GotRecipe(int _itemId) {
			return GetRecipe(_itemId) != null;
		}

		public bool GotRecipe(ItemData _item) {
			return GetRecipe(_item) != null;
		}

		private bool IsUpgradeable(ComponentJobQueue.UpgradeType _type) {
			// A type beyond the end of UpgradeSettings counts as not upgradeable.
			return (int)_type < UpgradeSettings.Length && UpgradeSettings[(int)_type] != 0f;
		}

		public int GetUpgradesDone() {
			int result = 0;
			foreach (int level in upgradeLevels) {
				result += level;
			}
			return result;
		}

		public int GetUpgradeLevel(ComponentJobQueue.UpgradeType _type) {
			return (int)_type < upgradeLevels.Length ? upgradeLevels[(int)_type] : 0;
		}

		public int GetUpgradeLevel() {
			// Takes the minimum over upgradeable types only: levels 2 and 1 give 1, and with no
			// upgradeable type the result is 0.
			int result = int.MaxValue;
			for (int i = 0; i < UpgradeSettings.Length; i++) {
				if (IsUpgradeable((ComponentJobQueue.UpgradeType)i)) {
					result = Mathf.Min(result, GetUpgradeLevel((ComponentJobQueue.UpgradeType)i));
				}
			}
			return result == int.MaxValue ? 0 : result;
		}

		public int GetNextUpgradeLevel(int _level, ComponentJobQueue.UpgradeType _type) {
			if (!IsUpgradeable(_type) || GetUpgradePrice() == null) {
				return -1;
			}
			// One above the larger of the given and the stored level: _level 0 with stored 2 gives
			// 3; -1 means no further upgrade.
			return Mathf.Max(_level, GetUpgradeLevel(_type)) + 1;
		}

		public List<Item> GetUpgradePrice() {
			int done = GetUpgradesDone();
			// The price index is the number of upgrades done, so after two upgrades Upgrades[2] is
			// charged; past the end there is no price.
			if (!AllowUpgrades || done >= Upgrades.Count) {
				return null;
			}
			var result = new List<Item>();
			foreach (var price in Upgrades[done].Prices) {
				result.AddRange(price.Items);
			}
			return result;
		}

		public float GetUpgradeKoef(int _level, ComponentJobQueue.UpgradeType _type) {
			// The multiplier is 1 plus growth times level: 0.1 at level 3 gives 1.3.
			return IsUpgradeable(_type) ? 1f + UpgradeSettings[(int)_type] * _level : 1f;
		}

		public float GetUpgradeKoef(ComponentJobQueue.UpgradeType _type) {
			return GetUpgradeKoef(GetUpgradeLevel(_type), _type);
		}

		public bool TryUpgrade(ComponentJobQueue.UpgradeType _type = ComponentJobQueue.UpgradeType.Price, GameObject _object = null) {
			var price = GetUpgradePrice();
			// Refuses when the type is ahead of the slowest upgradeable type.
			if (price == null || !IsUpgradeable(_type) || GetUpgradeLevel(_type) != GetUpgradeLevel()) {
				return false;
			}
			Payment.Pay(price, StatisticTag.BUILD, () => {
				// The saved levels array can be shorter than UpgradeSettings after types are
				// added, so it is resized before the increment.
				if (upgradeLevels.Length < UpgradeSettings.Length) {
					Array.Resize(ref upgradeLevels, UpgradeSettings.Length);
				}
				int level = ++upgradeLevels[(int)_type];
				if (OnUpgradeLevelChanged != null) {
					OnUpgradeLevelChanged(this, _type, level);
				}
			}, null, _object);
			return true;
		}
	}
}
