/*
 * A field that grows items through its job queue and shows growth, ready and harvest animations
 * named after the item. IsLastSeed tells whether spending a growable item would use up the
 * player's last one while no farm is producing it or holding it as a drop. Growth progress maps to
 * three animation stages. Claiming a drop sets the state to NONE and plays the harvest animation.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;

[RequireComponent(typeof(ComponentJobQueue), typeof(ComponentAnimator), typeof(ComponentMapObject))]
public class EntityFarmField : EntityProducer {
    public static bool IsLastSeed(Item _itemsConsumed, Player _player = null)
    {
        // Only items tagged as growable count as seeds.
        if (!_itemsConsumed.Data.GotTag("Growable")) return false;

        if (_player == null) _player = Player.Current;

        // A player who has none left can't be spending their last seed.
        if (_player.Items.ItemCount(_itemsConsumed.id) <= 0) return false;

        // Holding more than the amount consumed means some are left; for example, 5 held and 3
        // consumed returns false.
        if (_player.Items.ItemCount(_itemsConsumed.id) - _itemsConsumed.Count > 0) return false;

        var farms = _player.Entities.GetEntities<EntityFarm>();
        // A farm that is growing this item or holding a drop of it is still a source, so the seed
        // isn't the last one.
        foreach (var farm in farms)
        {
            var job = farm.jobs.GetCurrentJob();
            if (job != null && job.AsItem == _itemsConsumed.Data) return false;

            var drops = farm.jobs.GetDrop();
            foreach (var drop in drops)
            {
                if (drop.AsItem == _itemsConsumed.Data) return false;
            }
        }

        return true;
    }

    protected override void Init()
    {
        base.Init();
        jobs.OnProduceUpdate += OnGrowUpdate;
        jobs.OnDropClaimed += OnHarvest;
    }

    protected virtual void OnGrowUpdate(ComponentJobQueueData d, EntityJob jobData)
    {
        var data = ItemDatabase.instance[jobData.ID];
        if(data == null) return;
        // Turns the remaining time into a stage from 1 to 3. For a 30 s job with 21 s left, 3 -
        // (int)(3*20/30) = 1. With 5 s left, 3 - (int)(0.4) = 3.
        var state = Mathf.Clamp(3 - (int)(3f * (jobData.endingTime - Clocks.time - 1) / jobData.Length), 1, 3);

        anim.SwitchToState("grow_" + data.name + "_" + state);
    }

    protected virtual void OnHarvest(ComponentJobQueueData _componentJobQueueData, EntityDrop _drop)
    {
        CurrentEntityState = EntityState.NONE;
        anim.SwitchToState("harvest_" + _drop.AsItem.name);
    }

    public override bool StartJob(ItemCraftData _recipe)
    {
        if (!base.StartJob(_recipe)) return false;
        // The sowing sound plays only when the base call actually started the job.
        AudioController.Play("sow");
        return true;
    }

    protected override EntityState OnStateChanged(EntityState _newState)
    {
        // Without a view there is nothing to animate, so the state passes through unchanged.
        if (ViewObject == null)
        {
            return _newState;
        }

        switch (_newState)
        {
            case EntityState.PRODUCE:
                OnGrowUpdate(jobs, jobs.GetCurrentJob());
                break;
            case EntityState.NONE:
            case EntityState.IDLE:
                var drops = jobs.GetDrop();
                // If drops are waiting, the first drop's item chooses the ready animation;
                // otherwise the idle animation plays.
                if (drops.Length > 0)
                {
                    var item = drops[0].AsItem;
                    anim.SwitchToState("ready_" + item.name);
                }
                else
                {
                    anim.SwitchToState("idle");
                }
                break;
        }

        return _newState;
    }
}
