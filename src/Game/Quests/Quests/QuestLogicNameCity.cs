/*
 * Quest logic satisfied when the city billboard entity no longer has its default name. OnStart
 * caches the billboard. It completes immediately if the name was already changed or no billboard
 * exists; otherwise it rechecks on each name change.
 */
using UnityEngine;
using Mimenia.SDK;
using Objective = QuestActions.Objective;

public class QuestLogicNameCity : QuestLogic
{
    public const string Name = "Quests/NameCity";
    public const string Description = "Требуется переименовать город для засчитывания задания";

    EntityCityBillboard billboard;

    protected override void OnStart()
    {
        billboard = Player.Current.Entities.GetEntity<EntityCityBillboard>();

        if (IsConditionsComplete())
        {
            Complete();
            return;
        }

        // Without a billboard, IsConditionsComplete can never be true, so the quest completes
        // instead of staying open.
        if (billboard == null)
        {
            Complete();
            return;
        }

        billboard.OnNameChanged += CheckNameChanged;
    }

    protected override void OnEnd()
    {
        // The null check mirrors the no-billboard path in OnStart, where nothing was subscribed.
        if (billboard != null)
            billboard.OnNameChanged -= CheckNameChanged;
    }

    bool IsConditionsComplete()
    {
        return billboard != null && !billboard.IsDefaultName;
    }

    void CheckNameChanged(string _s)
    {
        // Progress is reported on every rename, even one back to the default name.
        onProgressUpdate.Execute();
        if (IsConditionsComplete())
            Complete();
    }

    public override Objective GetObjectivesInfo()
    {
        return new Objective(this, "QuestNameCity".Localize(), IsConditionsComplete());
    }

    public override void Show()
    {
        ShowObject(Player.Current.Entities.GetEntity("Billboard"), true);
    }
}
