/*
 * A reward chest hidden behind a tent until the player reaches LevelRequired, and again while its
 * cooldown runs. Selecting it shows a level hint, opens the chest window when it's available, or
 * otherwise opens a progress window with a speed-up. TryOpen takes payment, and ForceOpen then
 * grants generated rewards, starts the next cooldown and increments TimesUsed, which feeds both
 * the price and the cooldown expressions. ViewObjectInstantiate picks the tent or chest prefab,
 * and the view is rebuilt when a tent finishes waiting or the chest clicker is collected.
 * NextAvailable, CurrentCooldown and TimesUsed are saved as "t", "l" and "c".
 */
using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;


public class EntityHeartChest : EntityBase
{
	public int LevelRequired = 10;

	[TooltipAttribute("Генератор наград для сундука. Награды выносить в Tasks секцию"), SerializeField, IdAttribute(typeof(TaskDatabase))]
	private int RewardGenerator = -1;

	[TooltipAttribute("Предмет, которым оплачивается открытие сундука"), SerializeField, IdAttribute(typeof(ItemDatabase))]
	private int PriceItem = -1;

	[TooltipAttribute("Цена открытия сундука"), SerializeField, ExpressionArgumentAttribute("C", 1, "Количество открытий сундука за всё время")]
	private Expression PriceExp = new Expression("min(100, 1 + C * 2)");

	[ExpressionArgumentAttribute("C", 1, "Количество открытий сундука за всё время"), TooltipAttribute("Время до следующего открытия сундука в секундах"), SerializeField]
	private Expression CooldownExp = new Expression("min(86400, (1 + C) * 3600)");

	[NonSerialized]
	public long NextAvailable = -1;

	[NonSerialized]
	public int CurrentCooldown;

	protected ComponentMapObjectData Map;

	/// <summary>
	/// True when the current view was built from the tent prefab; set in ViewObjectInstantiate.
	/// </summary>
	private bool isTent;

	private ClickerObject _clicker;

	public long TimesUsed { get; private set; }

	/// <summary>
	/// Evaluated on every read from the current TimesUsed, so the price goes up after each opening.
	/// </summary>
	public Item Price { get { return new Item(PriceItem, PriceExp.EvaluateToInt(new Expression.Arg("C", TimesUsed))); } }

	public int Cooldown { get { return CooldownExp.EvaluateToInt(new Expression.Arg("C", TimesUsed)); } }

	public bool IsAvailable { get { return Clocks.time >= NextAvailable; } }

	protected override void Init()
	{
		base.Init();
		this.Map = GetData<ComponentMapObjectData>();
		Map.OnSelectFirst+= OnTap;
		if (Player.level < LevelRequired)
		{
			// Subscribes only while the player is below the required level; OnLevelUp unsubscribes
			// once that level is reached.
			Player.OnLevelUpAnimation += OnLevelUp;
		}
	}

	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
	{
		base.Destroy(_isClearing, _removeViewObject);
		// Removing a handler that was never added, or was already removed, has no effect on a C#
		// event.
		Player.OnLevelUpAnimation -= OnLevelUp;
	}

	private void OnLevelUp(Player _player)
	{
		if (_player.level >= LevelRequired)
		{
			Player.OnLevelUpAnimation -= OnLevelUp;
			GUIManager.Instance.CallInQueue(() =>
			{
				ViewObjectCreate();
				GameCamera.instance.ShowObject(ViewObjectTransform, this, true, default(Vector3), true);
			});
		}
	}

	private bool IsRightViewObject
	{
		// True when the built view matches the state: the tent while on cooldown, the chest while
		// available. Taps on a view that doesn't match are swallowed.
		get { return !(isTent == IsAvailable); }
	}
	 
	private bool OnTap(bool _b)
	{
		if (Player.level < LevelRequired)
		{
			SoaringText.instance.Init(LevelRequired, 1);
			return true;
		}

		if (!IsRightViewObject)
		{
			return true;
		}

		if (IsAvailable)
		{
			WindowBase.Open<UIChestWindow>(this);
		}
		else
		{
			GUIManager.Instance.GetWindow<UIProgressInterface>().Open(NextAvailable, CurrentCooldown, EntityData.name.Localize(), SpeedUp, () =>
			{
				// Speeding up costs 0 until the chest has been opened twice; after that
				// GamePricing sets the price.
				if (TimesUsed < 2)
					return 0;

				return GamePricing.SpeedUpPrice(NextAvailable);
			});
		}

		return true;
	}

	private void SpeedUp()
	{
		// IsAvailable compares with >=, so this makes the chest available at once.
		NextAvailable = Clocks.time;
	}

	public void TryOpen()
	{
		// ForceOpen runs as the callback for a successful payment.
		Payment.Pay(Price, StatisticTag.NONE, ForceOpen, null, ViewGameObject);
	}

	private void ForceOpen()
	{
		var gen = TaskDatabase.instance[RewardGenerator];
		if (gen == null)
		{
			Debug.LogError("Reward generator not found!");
			return;
		}

		var reward = gen.Generate();
		Player.Items.AddItems(reward.tasks.ToItems(), ViewGameObject, StatisticTag.NONE, ProcessMethod.NoCheck, DisplayType.Drop);
		// The cooldown is computed before the increment. For example, a first opening with the
		// default expression (C=0) starts a 3600 s cooldown.
		CurrentCooldown = Cooldown;
		NextAvailable = Clocks.time + CurrentCooldown;
		TimesUsed++;
		if (_clicker != null)
		{
			// The view is rebuilt only after the clicker's collect has finished and the clicker is
			// destroyed. By then the cooldown is running, so the new view is chosen against it.
			_clicker.OnDestroyed += () =>
			{
				ViewObjectDestroy();
				ViewObjectCreate();
			};
			_clicker.Collect();
		}
	}

	protected override GameObject ViewObjectInstantiate(EntityData _entity)
	{
		// Uses the tent prefab while on cooldown or below the required level, and the given
		// entity's own prefab otherwise.
		isTent = !IsAvailable || Player.level < LevelRequired;
		return base.ViewObjectInstantiate(isTent ? EntityBuilder.DatabaseEntry : _entity);
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		if (!isTent)
		{
			_clicker = this.GetViewComponent<ClickerObject>();
			_clicker.IsClickable = false;
		}
		else
		{
			var tent = this.GetViewComponent<TentGenerator>();
			// The tent is sized to the object's world footprint.
			tent.Size = Map.Settings.WorldSize;
			tent.StartCoroutine(WaitForTent(tent));
		}
	}

	private IEnumerator WaitForTent(TentGenerator _tent)
	{
		var delay = new WaitForSeconds(1);
		// Checks once a second until both the cooldown and the level requirement are met.
		while (!IsAvailable || Player.level < LevelRequired)
		{
			yield return delay;
		}

		_tent.AnimateOpen(() =>
		{
			ViewObject = null;
			ViewObjectCreate();
		});
	}

	protected override void OnViewDisable()
	{
		base.OnViewDisable();
		_clicker = null;
	}

	public override JsonObject Serialize()
	{
		var json = base.Serialize();
		// "t" and "l" are written only during a cooldown. When they are missing on load, the
		// defaults -1 and 0 make the chest available.
		if (!IsAvailable)
		{
			json["t"] = NextAvailable;
			json["l"] = CurrentCooldown;
		}
		json["c"] = TimesUsed;
		return json;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
        NextAvailable = JSONHelper.Get(_data, "t", -1L);
        CurrentCooldown = JSONHelper.Get(_data, "l", 0);
        TimesUsed = JSONHelper.Get(_data, "c", 0);
	}
}
