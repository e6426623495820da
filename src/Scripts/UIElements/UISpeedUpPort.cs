/*
 * Speed-up window for the port ship. Open accepts only an EntityPort, lists the combined rewards
 * of all its requests, and binds the buy button to a gem payment priced from the arrival time. The
 * timer coroutine refreshes the countdown and price every second and closes the window once the
 * ship has arrived. A successful payment speeds up the port before the base speed-up handling
 * runs.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;


public class UISpeedUpPort : UIBaseSpeedUp
{
    private EntityPort entityPort;

    protected override IEnumerator UpdateTimer()
    {
        while (enabled)
        {
            timeText.text = Clocks.SecToTime(entityPort.SecondsTillArrival);
            // The price is computed from NextArriveTime, while the countdown shows
            // SecondsTillArrival.
            int price = GamePricing.SpeedUpPrice(entityPort.NextArriveTime);
            speedUpPriceText.text = price.ToString();

            // A non-positive remaining time closes the window on the same tick in which the final
            // text is written.
            if (entityPort.SecondsTillArrival <= 0)
            {
                Close(false);
            }
            yield return new WaitForSeconds(1);
        }
    }
        

    public override bool Open(EntityBase _entity)
    {
        entityPort = _entity as EntityPort;
        // Returns false for a non-port entity before the base window opens.
        if (entityPort == null)
        {
            return false;
        }
        
        if (!base.Open(entityPort))
        {
            return false;
        }

        InitRewards();

        couseNowButton.onClick.AddListener(delegate
        {
            // The gem price is recomputed at click time, so it matches the timer's latest figure.
            Payment.Pay(new Item(Player.Current.Items.Gems.id, GamePricing.SpeedUpPrice(entityPort.NextArriveTime)), StatisticTag.EarlyShipArrive, CouseBoatNow, null, Steamship.instance.gameObject);
        });
        
        return true;
    }
        

    protected override void InitRewards()
    {
        var rewardList = new List<Item[]>();
        foreach (var request in entityPort.Requests)
        {
            rewardList.Add(request.Rewards);
        }
        // The rewards of every request are passed together to Quests.Rewards, and each resulting
        // item fills the next slot in order.
        var expand = Player.Current.Quests.Rewards(rewardList);
        var count = 0;
        foreach (var reward in expand)
        {
            var item = (ClickableItemPrefab) rewardItems.getElement(count++, true);
            item.Init(reward.id, reward.Count.ToString());
        }
    }

    protected override void CouseBoatNow()
    {
        // The port is sped up before the base handling runs.
        entityPort.SpeedUp();
        base.CouseBoatNow();
    }
}
