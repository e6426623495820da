/*
 * Railway speed-up window built on UIBaseSpeedUp. Open picks the train with the latest
 * NextArriveTime among trains that are unavailable and have a nonzero NextArriveTime. The
 * once-a-second timer shows that train's remaining time and gem price and closes the window when
 * it arrives. Request rewards of all such waiting trains are merged into the reward list, and a
 * successful gem payment speeds up every bought waiting train.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISpeedUpTrain : UIBaseSpeedUp
{
    private EntityRailway entityRailway;
    private EntityTrain fartherTrain;

    protected override IEnumerator UpdateTimer()
    {
        while (this.enabled)
        {
            timeText.text = Clocks.SecToTime(fartherTrain.SecondsTillArrival);
            int price = 0;
            // Only the chosen train adds to price, so the shown price matches the amount the
            // button charges.
            for (int i = 0; i < entityRailway.Trains.Length; i++)
            {
                if (entityRailway.Trains[i] == fartherTrain)
                    price += GamePricing.SpeedUpPrice(entityRailway.Trains[i].NextArriveTime);
            }

            speedUpPriceText.text = price.ToString();

            if (fartherTrain.SecondsTillArrival <= 0)
            {
                Close(false);
            }
            yield return new WaitForSeconds(1);
        }
    }

    public override bool Open(EntityBase _entity)
    {
        entityRailway = _entity as EntityRailway;
        if (entityRailway == null)
            return false;

        fartherTrain = null;
        foreach (EntityTrain train in entityRailway.Trains)
        {
            // Skips trains that are available or have no arrival pending.
            if (train.Train.available || train.NextArriveTime == 0)
                continue;
            // Keeps the latest arrival; with NextArriveTime values 500 and 800, the 800 train is
            // chosen.
            if (fartherTrain == null || fartherTrain.NextArriveTime < train.NextArriveTime)
            {
                fartherTrain = train;
            }
        }
        // base.Open starts UpdateTimer, which reads fartherTrain, so the choice has to be made
        // first.
        if (!base.Open(entityRailway))
            return false;

        InitRewards();
        couseNowButton.onClick.AddListener(() => Payment.Pay(new Item(Player.Current.Items.Gems.id, 
            GamePricing.SpeedUpPrice(fartherTrain.NextArriveTime)), StatisticTag.PORT_SPEEDUP, CouseBoatNow, null, fartherTrain.ViewGameObject));
        return true;
    }

    protected override void InitRewards()
    {
        List<Item> rItms = new List<Item>();

        foreach (EntityTrain train in entityRailway.Trains)
        {
            if (train.Train.available || train.NextArriveTime == 0)
                continue;
            List<Item[]> rewards = new List<Item[]>();
            foreach (EntityRailway.Request request in train.Requests)
            {
                if (request != null)
                    rewards.Add(request.Rewards);
            }

            // Merges each waiting train's request rewards into one list with duplicates merged
            // away.
            PlayerItems.AddItemsToListWithoutDuplicates(Player.Current.Quests.Rewards(rewards), rItms);
        }

        int c = 0;
        foreach (var it in rItms)
        {
            // One list element per merged reward item, filled by index.
            ClickableItemPrefab item = rewardItems.getElement(c++) as ClickableItemPrefab;
            item.Init(it.id, it.Count.ToString());
        }
    }

    protected override void CouseBoatNow()
    {
        foreach (EntityTrain train in entityRailway.Trains)
        {
            // Unlike the selection in Open, this also requires the train to be bought.
            if (train.IsBought && !train.Train.available && train.NextArriveTime > 0)
                train.SpeedUp();
        }
        base.CouseBoatNow();
    }
}
