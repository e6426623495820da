/*
 * Opens the festival start window only after a chain of checks: the player is below
 * FestivalManager's level, the festival is repaired, no job is running on the entity, and task
 * list 0 passes. An unrepaired festival goes to the repair window instead, and a running job goes
 * to the progress window. Confirming pays for the festival quest's items and, on success, queues a
 * job of festivalTime on the stored entity and closes.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;

public class UIFestivalInterface : UINeedQuestItem {

    [SerializeField]
    Text bonusText;

    EntityBase _festivalEntityBase;
    
    private void StartFestival() {
        var work = _festivalEntityBase.GetData<ComponentJobQueueData>();
        work.AddJob(Mimenia.SDK.Player.Current.Quests.festivalTime);
        Close();
    }

    public override bool Open(EntityBase _entity) {
        if (Mimenia.SDK.Player.Current.level >= FestivalManager.Instance.Level) return false;
        if (!Mimenia.SDK.Player.Current.Quests.FestivalIsRepaired) {
            if (!Mimenia.SDK.Player.Current.Quests.CheckTaskList(0)) {
                SoaringText.instance.Init(Language.Get("festival_sorry"));
                return false;
            }
            UIRepairFestival.Show(Mimenia.SDK.Player.Current.Quests.FestivalRepairItems, () => Mimenia.SDK.Player.Current.Quests.TryRepairFestival(), StatisticTag.REPAIR, Festival.Instance.gameObject);
            return false;
        }

        // Kept for StartFestival, which runs from the payment callback after Open has returned.
        _festivalEntityBase = _entity;

        if (_festivalEntityBase.GetData<ComponentJobQueueData>().GetCurrentJob() != null) {
            WindowBase.Open<UIProgressFestival>(_festivalEntityBase);
            return false;
        }

        var quest = Mimenia.SDK.Player.Current.Quests.FestivalQuest;

        if (!Mimenia.SDK.Player.Current.Quests.CheckTaskList(0)) {
            SoaringText.instance.Init(Language.Get("festival_sorry"));
            return false;
        }
        
        // A festivalMultiplier of 1.5 shows "+ 50%".
        bonusText.text = "+ " + (Mimenia.SDK.Player.Current.Quests.festivalMultiplier - 1) * 100 + "%";
        SetItems(quest);

        return true;
    }

    public override void OkButtonClick() {
        
	    var items = Mimenia.SDK.Player.Current.Quests.FestivalQuest.NeededItemQuest();
        Payment.Pay(items, StatisticTag.FESTIVAL, StartFestival, null, Festival.Instance.gameObject);
    }
}
