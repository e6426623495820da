/*
 * Binds a delivery entity to its scene objects. It hands the entity its helicopter, shows the
 * number of ready orders as a sprite, and shows a present while a reward is claimable. When the
 * entity pays out, it grants the active order's coins and experience from the present and then
 * plays a timed opening animation. Handlers added in Init are removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class EntityDeliveryView : MonoBehaviour, IEntityView
{
    private EntityDelivery Owner;

    [SerializeField]
    private SpriteRenderer orderCountText;

    [SerializeField]
    private Sprite[] TextImages;

    [SerializeField]
    private Present reward;
    [SerializeField]
    private Helicopter helicopter;
    

    
    private void Awake()
    {
        // The present stays hidden until UpdateReward finds a claimable reward.
        reward.gameObject.SetActive(false);
    }

    public void Init(EntityBase _base, EntityData _data)
    {
        // Only a delivery entity is wired up; any other entity leaves Owner null and the view does
        // nothing.
        Owner = _base as EntityDelivery;
        if (Owner != null)
        {
            Owner.OnTakeReward += OnTakeReward;
            Owner.OnReturn += UpdateReward;
            Owner.OnOrderCountChange += RefreshOrderText;

            Owner.Vehicle = helicopter;
            
            // After a load the present is synced to the saved reward state, but only for the
            // current player.
            Player.OnAfterLoaded += Player_OnAfterLoaded;
        }
    }

    private void Player_OnAfterLoaded(Player player, bool isFirstLoad)
    {
        if (player.IsCurrent())
        {
            UpdateReward();
        }
    }

    public void RefreshOrderText(int readyQuestCount)
    {
        if (Owner != null && Owner.IsUnlocked)
        {
            orderCountText.enabled = true;
            // The ready-order count picks the sprite from TextImages through GetClamped.
            orderCountText.sprite = TextImages.GetClamped(readyQuestCount);
        }
        else
        {
            orderCountText.enabled = false;
        }
    }
    
    private void OnDestroy()
    {
        if (Owner == null)
        {
            return;
        }

        Owner.OnTakeReward -= OnTakeReward;
        Owner.OnReturn -= UpdateReward;
        Owner.OnOrderCountChange -= RefreshOrderText;
        Player.OnAfterLoaded -= Player_OnAfterLoaded;
    }
    private void UpdateReward()
    {
        // The present is visible exactly while CanTakeReward is set; this runs on every vehicle
        // return.
        reward.gameObject.SetActive(Owner.CanTakeReward);
    }
    
    private void OnTakeReward()
    {
        // Runs inside TakeCarReward before ActiveCarQuest is cleared, so both grants can read the
        // active order; coins appear as a drop and experience normally, both sourced from the
        // present.
        Player.Current.Items.AddItems(new List<Item> {new Item(Player.Current.Items.Coins.id, Owner.ActiveCarQuest.GetCoinReward())}, this.reward != null ? this.reward.gameObject : null, StatisticTag.RECIPE, ProcessMethod.NoCheck, DisplayType.Drop);
        Player.Current.Items.AddItems(new List<Item> {new Item(Player.Current.Items.Experience.id, Owner.ActiveCarQuest.GetExpReward())}, this.reward != null ? this.reward.gameObject : null, StatisticTag.RECIPE, ProcessMethod.NoCheck, DisplayType.Normal);

        StartCoroutine(PlayCollectAnimation());
        
    }
    
    private IEnumerator PlayCollectAnimation()
    {
        // A single effect stack is made and handed to TakePresent, which flushes it once the
        // present has opened.
        var customStacks = new PlayerItems.EffectStack[1];
        for (var i = customStacks.Length - 1; i >= 0; i--)
            customStacks[i] = new PlayerItems.EffectStack();
        int index = 0;
    
        // Waits 0.4 s before the confetti, then 0.3 s more before the present opens in its own
        // coroutine.
        yield return new WaitForSeconds(0.4f);

        ClickerObjectBase.PlayPuff(reward.transform.position, "Confetti");
        
        yield return new WaitForSeconds(0.3f);
        
        StartCoroutine(TakePresent(this.reward, customStacks[index]));
        
        yield return new WaitForSeconds(0.2f);        
    }
    private IEnumerator TakePresent(Present _present, PlayerItems.EffectStack _stack)
    {
        yield return _present.OpenUp();
        Player.Current.Items.EffectDelayExecute(_stack);
        yield return new WaitForSeconds(1f);
        
        // After a 1 s pause the present squashes and settles through these five scales over 0.5 s,
        // then puffs and hides.
        TweenScaleMulti.Begin(_present.gameObject, 0.5f, _present.transform.localScale, new Vector3[5]
        {
          Vector3.one,
          new Vector3(1.2f, 0.9f, 1.2f),
          new Vector3(1.15f, 0.95f, 1.15f),
          new Vector3(1.1f, 1.1f, 1.1f),
          Vector3.one
        });
        
        yield return new WaitForSeconds(0.5f);
        
        ClickerObjectBase.PlayPuff(_present.transform.position, "Puff");
        
        _present.gameObject.SetActive(false);
    }

}
