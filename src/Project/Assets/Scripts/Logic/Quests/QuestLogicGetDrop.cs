/*
 * Defines a quest to gather some amount of one item type that drops from buildings, sized by the
 * player's chance of getting it. The objective class combines the drop chances of owned buildings
 * priced in the basic currency and scales the result by Koef to set Target. It saves and restores
 * Target as JSON. The quest picks a random item from PossibleItems allowed at the player's level
 * and watches item updates until the inventory holds Target.Count. When the owner ends, it takes
 * that many items back. Show points at an owned dropper building, or opens the shop on the first
 * dropper type.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class QuestLogicGetDrop_Objective : Objective
{
	/// <summary>
	/// Множитель, из которого высчитывается количество необходимого для сбора дропа.
	/// Koef = 23 при шансе дропа 10% будет означать, что игроку нужно собрать 2.3 -> 3 предмета.
	/// </summary>
	[Tooltip(
		"Множитель, из которого высчитывается количество необходимого для сбора дропа." +
		"Koef = 23 при шансе дропа 10% будет означать, что игроку нужно собрать 2.3 -> 3 предмета.")]
	public float Koef = 30;

	private Item target;

	[NotNull]
	public Item Target
	{
		// Lazily falls back to one unit of the basic currency, so the getter never returns null,
		// as [NotNull] promises.
		get
		{
			if(target == null)
				target = new Item(ItemDatabase.instance.basicCurrencyId, 1);

			return target;
		}
		set { target = value; }
	}

	public void Generate(ItemData _item)
	{
		if(_item == null)
			return;

		float chanceNotGet = 0;

		int basicItemId = ItemDatabase.instance.basicCurrencyId;

		ToolsDropper.ItemKeys dropperInfo = ToolsDropper.GetDropperInfo(_item.id);

		foreach(ToolsDropper.KeyInfo key in dropperInfo.Info)
		{
			// Only droppers bought with the basic currency count, so buildings priced in other
			// currencies are left out.
			if(key.Entity.GetPrice().id != basicItemId)
				continue;

			int count = 0;
					
			foreach(EntityBase entity in Player.Current.Entities.GetEntities())
			{
				if(entity.EntityData == key.Entity)
					++count;
			}

			// Folds each owned dropper into the running value as 1 - (1 - previous) × (1 - c)^n,
			// for chance c and n owned buildings. E.g. previous 0, c 0.1 and n 1 give 0.1, and
			// with Koef 23 the target becomes ceil(2.3) = 3.
			chanceNotGet = 1.0f - (1.0f - chanceNotGet) * (float)Math.Pow(1.0f - key.Chance, count);
		}

		// With no qualifying owned droppers the value stays 0, so the target count is 0 and
		// ShouldAbandon reports the quest.
		Target = new Item(_item, Mathf.CeilToInt(chanceNotGet * Koef));
	}

	public override JsonObject Serialize()
	{
		JsonObject obj = base.Serialize();
		obj["i"] = Target.Serialize();
		return obj;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);

		Target = new Item(_data.Get("i", (JsonObject)null));
	}
}

public class QuestLogicGetDrop : QuestLogic<QuestLogicGetDrop_Objective>
{
	public const string Name = "Quests/GetDrop";
	public const string Description = "Получить предмет определенного типа. Количество генерируется относительно шанса случайного дропа с непремиум зданий.";

	[Tooltip("Список возможных предметов для выдачи задания")]
	public ItemLevelInfo[] PossibleItems;

	public ItemFloat[] RewardPerItem;

	[Serializable]
	public struct ItemLevelInfo
	{
		[Tooltip("Небходимый тип предмета")] public ItemData Item;

		[Tooltip("Минимальный уровень, после которого начинают появляться квесты на данный тип предмета")]
		public int MinLevel;

		public bool CheckCondition()
		{
			return Player.Current.level >= MinLevel;
		}
	}

	public override Item[] GetBonusReward()
	{
		// The bonus scales with the target item count.
		return ItemHelper.Convert(RewardPerItem, (int)Obj.Target.Count);
	}

	protected override void OnGenerate()
	{
		// Only items whose MinLevel the player has reached are candidates for the random pick.
		List<ItemData> customList = new List<ItemData>(PossibleItems.Length);

		foreach(ItemLevelInfo info in PossibleItems)
			if(info.CheckCondition())
				customList.Add(info.Item);

		Obj.Generate(customList.GetRandom());
	}

	public override bool ShouldAbandon()
	{
		// Abandons when generation produced no item type or a zero count, e.g. when no owned
		// droppers qualified.
		return Obj.Target.Data == null || (int)Obj.Target.Count <= 0;
	}

	protected override void OnStart()
	{
		if(CheckCondition())
			Complete();
		else
			Player.Current.Items.ItemsUpdatedEvent += CheckItem;
	}

	private bool CheckCondition()
	{
		// Compares the whole inventory count, so items held before the quest started also count.
		return Player.Current.Items.ItemCount(Obj.Target.id) >= (int)Obj.Target.Count;
	}

	protected override void OnOwnerEnd()
	{
		Player.Current.Items.ItemsUpdatedEvent -= CheckItem;
		// Takes the target amount back from the player when the owner ends, tagged as a quest
		// hand-in.
		Player.Current.Items.RemoveItem(Obj.Target, null, StatisticTag.QuestGive);
	}

	private void CheckItem(int _pId, int _pCount, StatisticTag pStatisticTag)
	{
		if(_pId != Obj.Target.id)
			return;

		// Any change to the tracked item refreshes the progress display, losses included, but the
		// quest completes only once the count is reached.
		onProgressUpdate.Execute();

		if(CheckCondition())
			Complete();
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this,
			Language.Get("QuestGetDrop") + ": " + Obj.Target.Name.CapitalLocalize(),
			Language.Get("QuestGetDrop_hint"),
			Player.Current.Items.ItemCount(Obj.Target.id),
			(int)Obj.Target.Count);
	}

	public override void Show()
	{
		ToolsDropper.ItemKeys info = ToolsDropper.GetDropperInfo(Obj.Target.id);

		if(info.Entities.Length == 0)
		{
			Debug.LogWarning("Not dropper entities found!");
			return;
		}

		// Highlights the first dropper type the player owns and shows a hint text.
		foreach(ToolsDropper.KeyInfo key in info.Info)
		{
			List<EntityBase> list = Player.Current.Entities.GetEntities(key.Entity);

			if(list.Count <= 0) continue;

			SoaringText.instance.Init(Language.Get("QuestGetDrop_show"));
			ShowObject(list, false);
			return;
		}

		string msg = Language.Get("QuestGetDrop_buy", info.Entities.First().name);
		// With no owned dropper, the shop opens on the category of the first dropper entity.
		ShopWindow.instance.Open();
		ShopWindow.instance.changeCategory(info.Entities.First());
	}
}
