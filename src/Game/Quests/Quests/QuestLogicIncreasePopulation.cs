/*
 * Quest logic requiring population to rise from the objective's StartPopulation to its
 * TargetPopulation. The required gain is the quest cost, and the bonus reward scales RewardPerMan
 * by that gain. After OnStart, every population change reports progress and completes the quest
 * once the target is reached.
 */
#region

using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Objective = QuestActions.Objective;
#endregion

public class QuestLogicIncreasePopulation : QuestLogic<QuestLogicIncreasePopulation_Objective>
{
    public const string Name = "Quests/IncreasePopulation";
    public const string Description = "Поднять население на определенный уровень относительно текущих значений";
    [Tooltip("Награда за квест за каждого нового жителя")]
    public ItemFloat[] RewardPerMan;
    [Tooltip("Если население тербуется поднять ниже, чем на данное значение - квест отменяется")]
    public int AbandonTreshold = 10;

    public override int GetCost()
    {
        // Example: a start of 40 and a target of 55 give a cost of 15.
        return Obj.TargetPopulation - Obj.StartPopulation;
    }

    public override Item[] GetBonusReward()
    {
        return ItemHelper.Convert(RewardPerMan, GetCost());
    }

    public override bool ShouldAbandon()
    {
        // Example: with the default threshold of 10, a required gain of 8 makes the quest
        // abandonable, while a gain of 10 keeps it.
        return Obj.TargetPopulation - Obj.StartPopulation < AbandonTreshold;
    }

    protected override void OnStart()
    {
        Player.Current.Population.OnValuesChanged += Check;
    }

    protected override void OnOwnerEnd()
    {
        Player.Current.Population.OnValuesChanged -= Check;
    }

    void Check()
    {
        // Progress listeners are notified on every change, not only when the target is reached.
        onProgressUpdate.Execute();
        if (Player.Current.Population.Value >= Obj.TargetPopulation)
            Complete();
    }

    public override Objective GetObjectivesInfo()
    {
        return new Objective(this,
                             Language.Get("QuestIncreasePopulation", Obj.TargetPopulation.ToString()),
                             Language.Get("QuestIncreasePopulation_hint"),
                             Icons.people.GetSprite(),
                             Mathf.Max(0, Player.Current.Population.Value - Obj.StartPopulation),
                             Obj.TargetPopulation - Obj.StartPopulation);
    }

    public override void Show()
    {
        ShopWindow.Show(Mimenia.SDK.Entities.EntityCategory.Housing);
    }
}
