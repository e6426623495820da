/*
 * Job-action step whose goal is starting production on the targets. Subscribe can first grant the
 * player missing recipe components. It then hooks the global produce-begin event so that each
 * start triggers the base class check, and CheckComplete decides when a target counts as started.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;

public class TutorialPrefabJobStart : TutorialPrefabJobAction
{
    #region Constants

    [SkipRename]
    public const string Name = "Entities/JobStart";

    #endregion

    #region Fields/Properties

    public bool AddLacking;

    Action checkEvent;

    #endregion

    #region Methods

    protected override void Subscribe(Action _callThis)
    {
        // Runs on the targets still pending after the base class filtering. The recipe components
        // for Item on each target are merged without duplicates, and only the items the player
        // lacks are added, hidden and tagged for the tutorial.
        if (AddLacking && Owner.Targets.Count > 0)
        {
            var lackingItems = new List<Item>();
            foreach (EntityBase entityBase in Owner.Targets)
            {
                ItemCraftData recipe = Item.GetRecipe(entityBase);
                if (recipe == null)
                {
                    continue;
                }
                PlayerItems.AddItemsToListWithoutDuplicates(recipe.Components, lackingItems);
            }
            Item[] notEnought = Player.Current.Items.NotEnought(lackingItems);
            if (notEnought != null && notEnought.Length > 0)
            {
                Player.Current.Items.AddItems(notEnought, null, StatisticTag.TUTORIAL, ProcessMethod.NoCheck,
                    DisplayType.Hidden);
            }
        }
        checkEvent = _callThis;
        ComponentJobQueueData.OnGlobalProduceBegin += Callback;
    }

    protected override void Unsubscribe()
    {
        ComponentJobQueueData.OnGlobalProduceBegin -= Callback;
    }

    void Callback(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        checkEvent();
    }

    protected override bool CheckComplete(ComponentJobQueueData _job)
    {
        // While any window is open a job never counts as started, unless DoNotCloseWindow is set.
        if (!DoNotCloseWindow && GUIManager.Instance.AnyWindowsOpened(true, false))
        {
            return false;
        }
        // Farm targets also count when they hold a drop, so a farm with a drop waiting passes as
        // well.
        if (_job.Entity is EntityFarm || _job.Entity.EntityData.Category == EntityCategory.Farm)
        {
            return _job.GotJob() || _job.GotDrop();
        }
        return _job.GotJob();
    }

    #endregion
}
