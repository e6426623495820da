/*
 * Runs the daily login reward: the window lists one DayItemPrefab per DailyBonus entry, previews
 * the coins and gems due today, and pays them when it closes. DayInGame is the login streak kept
 * in the "daily" save block; Deserialize advances or resets it on a date change. CurrentDailyBonus
 * clamps the streak to the last array index, and that last entry pays no coins or gems but spawns
 * a chest in the world that drops a random available pack plus one gem. Closing then opens the
 * vote window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.BannerRouter;

public class UIDailyBonus : WindowWithMob {

    [Tooltip("Сундук со случайной наградой последнего дня")]
    [SerializeField]
    GameObject chestPrefab;

    public struct Bonus {
        public int Coins;
        public int Gems;
        
        public Bonus(int _coins, int _gems) {
            Coins = _coins;
            Gems = _gems;
        }

    }
    
    [Tooltip("Ежедневный бонус. Значение из этого массива посылается в формулу в качестве аргумента K."+
                "Для рубинов значение формулой не обрабатывается.")]
    public Item[] DailyBonus = new Item[1];

    [Tooltip("Базовый ежедневный бонус игрока. Зависит от уровня игрока"+
                "L - Уровень, K - Значение для текущего дня из массива бонусов")]
    public Expression DailyBonusPlayer = new Expression("K + L * 5");

    [Tooltip("Дополнительный бонус за каждого другаL - Уровень, K - Значение для текущего дня из массива бонусов")]
    public Expression DailyBonusFriend = new Expression("ceil(L/5)");

    [SerializeField]
    GUIList daysList;

    [SerializeField]
    Button takeButton;

    [SerializeField]
    GUIList rewardList;

    public static UIDailyBonus Instance;

    bool isCollected;

    protected override void Awake() {
        Instance = this;
        PlayerData.SerializationSubscribe<JsonObject>("daily", Serialize, Deserialize);
        base.Awake();
    }

    public override void OnOpen() {
        takeButton.onClick.AddListener(()=> Close());
        LoadData();
    }

    public override void OnClose() {
        base.OnClose();
        takeButton.onClick.RemoveAllListeners();
        daysList.Clear();
        CollectAll();
        UIMainInterface.MainInterface.ShowVote();
        
        BannerRouter.ResetTimer();
    }

    private void LoadData() {
        int daysCount = DailyBonus.Length;
        
        allDays = new DayItemPrefab[daysCount];
        // The reward preview is filled only on regular days, because on the last day the chest is
        // the reward. Coins take slot 0 and gems follow them, so on a gems-only day gems take slot
        // 0.
        if (CurrentDailyBonus != DailyBonus.Length - 1) {
            Bonus newBonus = DailyBonusFind(CurrentDailyBonus);

            int calculateGems = newBonus.Gems;
            int calculateCoins = newBonus.Coins;

            int index = 0;
            ItemPrefab prefab;
            if (calculateCoins > 0) {
                prefab = ((ItemPrefab)rewardList.getElement(index, true));
                prefab.Init(Mimenia.SDK.Player.Current.Items.Coins.id, calculateCoins.ToString());
                index++;
            }
            if (calculateGems > 0) {
                prefab = ((ItemPrefab)rewardList.getElement(index, true));
                prefab.Init(Mimenia.SDK.Player.Current.Items.Gems.id, calculateGems.ToString());
            }
        }

        // Stops any LoadDays run that is still going, so only one loop fills daysList.
        StopAllCoroutines();
        StartCoroutine(LoadDays(daysCount));
    }

    DayItemPrefab[] allDays = new DayItemPrefab[0];

    /// <summary>
    /// Reveals the day cells one at a time, waiting AnimationTime before each, and shows the mob
    /// only after the last one. With 7 days and an AnimationTime of 0.2, that takes 1.6 seconds.
    /// </summary>
    IEnumerator LoadDays(int countDays) {
        yield return new WaitForSeconds(AnimationTime);

        for (int i = 0; i < countDays; i++) {
            DayItemPrefab day = (DayItemPrefab)daysList.getElement(i, true);
            allDays[i] = day;
            day.Show(i);
            yield return new WaitForSeconds(AnimationTime);
        }

        ShowMob();

        yield return null;
    }

    /// <summary>
    /// The day index wraps modulo the array length. A basic-currency entry becomes coins through
    /// DailyBonusPlayer, with L as the player's level and K as the entry's count; any other entry
    /// gives its count as gems. Each friend then adds DailyBonusFriend coins. With the default
    /// expressions, K 100 at level 3 gives 115 coins, and one friend at level 10 adds 2.
    /// </summary>
    public Bonus DailyBonusFind(int _day) {
        if (DailyBonus == null || DailyBonus.Length == 0) {
            Debug.LogError("Daily bonus data not found!");
            return default(Bonus);
        }
        _day %= DailyBonus.Length;
        var item = DailyBonus[_day];
        int gems = 0, coins = 0;
        if (item.Data.id == ItemDatabase.instance.basicCurrencyId) {
            coins = (int)DailyBonusPlayer.Evaluate(Expression.Arg.Make("L", Mimenia.SDK.Player.Current.level), Expression.Arg.Make("K", (int)item.Count));
        } else {
            gems = (int)item.Count;
        }
        foreach (var friend in SocialManager.friends) {
            coins += (int)DailyBonusFriend.Evaluate(Expression.Arg.Make("L", friend.level), Expression.Arg.Make("K", (int)item.Count));
        }
        return new Bonus(coins, gems);
    }



    public int DayInGame { get; private set; }

    public int CurrentDailyBonus {
        get {
            // With 7 entries, DayInGame 9 gives index 6, which is the chest day.
            return DayInGame >= DailyBonus.Length ? DailyBonus.Length - 1 : DayInGame;
        }
    }

    public bool IsCollected {
        get { return isCollected; }
        private set { isCollected = value; }
    }

    public new JsonObject Serialize(Mimenia.SDK.Player player) {
        JsonObject data = new JsonObject();

        #region Daily
        // On a date change, saving starts the new day as well: it clears the collected flag and
        // advances the streak before "cl" and "row" are written.
        if (Mimenia.SDK.Player.Current.IsDateChangedNow) {
            IsCollected = false;
            DayInGame++;
        }
        data["cl"] = IsCollected;
        data["row"] = DayInGame;
        #endregion

        return data;
    }

    public void Deserialize(Mimenia.SDK.Player arg1, JsonObject _data) {
        
        #region Daily
        DayInGame = JSONHelper.Get<int>(_data, "row");
        if(Mimenia.SDK.Player.Current.IsDateChanged) { 
            // After a date change, the streak grows by one when IsDaily is set and restarts at 0
            // otherwise. The collected flag is kept only when the date has not changed.
            DayInGame = Mimenia.SDK.Player.Current.IsDaily ? DayInGame + 1 : 0;
        }
        isCollected = !Mimenia.SDK.Player.Current.IsDateChanged && JSONHelper.Get<bool>(_data, "cl", false);
        #endregion
    }

    /// <summary>
    /// Pays at most once per collected flag, so reopening the window on the same day pays nothing.
    /// Regular days add coins and gems with ProcessMethod.Force; the last day instead starts the
    /// chest coroutine on GUIManager.Instance rather than on this window.
    /// </summary>
    public void CollectAll() {
        if (IsCollected) {
            return;
        }
        IsCollected = true;

        if (CurrentDailyBonus != DailyBonus.Length - 1) {
            Bonus newBonus = DailyBonusFind(CurrentDailyBonus);
            Mimenia.SDK.Player.Current.Items.AddItem(Mimenia.SDK.Player.Current.Items.Coins.id, newBonus.Coins, gameObject, StatisticTag.DAILY_BONUS, ProcessMethod.Force);
            Mimenia.SDK.Player.Current.Items.AddItem(Mimenia.SDK.Player.Current.Items.Gems.id, newBonus.Gems, gameObject, StatisticTag.DAILY_BONUS, ProcessMethod.Force);
        } else {
            GUIManager.Instance.StartCoroutine(GenerateChestReward());
        }
    }

    /// <summary>
    /// Needs at least one unlocked area, since First throws on an empty sequence. The camera
    /// centres and zooms on the chest, stays blocked with the UI restriction, waits 1 second, drops
    /// the rewards, waits 2 seconds, destroys the chest with a puff and unblocks after 0.5 seconds
    /// more.
    /// </summary>
    IEnumerator GenerateChestReward() {
        var chest = Instantiate(chestPrefab);
        var area = AreaManager.instance.AreasUnlocked.First();
        chest.transform.position = area.ZoneBorder.GetRandomPoint();
        var chestAnimator = chest.GetComponentInChildren<Animator>();
        chestAnimator.Play("start");

        GameCamera.instance.Show(chest.transform.position);
        GameCamera.instance.Zoom(GameCamera.ZoomLevel.Minimum);
        GameCamera.Block(GameCamera.Restrictions.UI, false);
        yield return new WaitForSeconds(1);
        var packs = FriendReward.Instance.Packs.GetAvailablePacks();

        Mimenia.SDK.Player.Current.Items.AddItems(packs.GetRandom().Rewards, chest, StatisticTag.DAILY_BONUS, ProcessMethod.NoCheck, DisplayType.Drop);
        Mimenia.SDK.Player.Current.Items.AddItem(new Item(Mimenia.SDK.Player.Current.Items.Gems.Data, 1), chest, StatisticTag.ADMIN, ProcessMethod.Force, DisplayType.Drop);
        yield return new WaitForSeconds(2);

        ClickerObjectBase.PlayPuff(chest.transform.position, "Puff");
        Destroy(chest);
        yield return new WaitForSeconds(0.5f);
        GameCamera.Unblock(false);
    }
    
}
