/*
 * Tops the player up with premade quests of the chosen manager type until RequiredQuests of them
 * are active. Each new quest asks for one unit of a resource the player currently owns. Resources
 * are drawn at random from a working list of the player's resource items, and a resource leaves
 * that list once its count reaches zero. When the manager is the citizen type, the new quests are
 * also registered with the manager and handed out to citizens.
 */
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionGiveQuest : TutorialAction
{
    public new const string Name = "Misc/GiveQuests";

    [TypeSerialisedFilter(typeof(QuestManagerBasic), false)]
    public TypeSerialized QuestType;

    [Tooltip("Требуемкое количество квестов данного типа")]
    public int RequiredQuests = 1;

    protected override void Begin()
    {
        // The manager component is looked up by the serialised type. If the player has no such
        // component, the action completes without creating quests.
        var manager = (QuestManagerBasic)Mimenia.SDK.Player.Current.GetComponent(QuestType);
        if (manager == null)
        {
            Complete();
            return;
        }

        // This list is the pool of candidate resources. Each quest lowers a resource's Count, so a
        // resource with Count 2 can back at most two quests.
        var itemsStack = new System.Collections.Generic.List<Mimenia.SDK.Items.Item>(Player.Current.Items.GetItemTypesByCategory(Mimenia.SDK.Items.ItemCategory.Resource));
        var quests = new System.Collections.Generic.List<QuestInfo>(RequiredQuests);

        // Counting starts from the premade quests already active. With RequiredQuests 3 and one
        // active, two new quests are built.
        var currentQuests = 0;
        foreach (var quest in manager.ActiveQuests)
            if (quest.complex == QuestComplexity.Premade)
                currentQuests++;

        for (; currentQuests < RequiredQuests; currentQuests++)
        {
            var resource = itemsStack.GetRandom(null);
            // An empty pool ends the loop early, leaving fewer quests than requested.
            if (resource == null)
                break;

            if (--resource.Count <= 0)
                itemsStack.Remove(resource);

            var questInfo = new QuestInfo
            {
                type = manager.GetQuestType(),
                tasks = new System.Collections.Generic.List<QuestTask>
                {
                    new QuestTask
                    {
                        itemCount = 1,
                        itemID = resource.id,
                        progress = 0,
                        type = QuestTaskType.Items_Get
                    }
                }
            };
            quests.Add(questInfo);
        }

        if (quests.Count > 0 && QuestType.Type == typeof(QuestManagerCitizen))
        {
            // Citizens already holding a premade quest are dropped from the candidates.
            var citizens = Player.Current.Entities.GetEntities<EntityCitizen>();
            for (var i = citizens.Count - 1; i >= 0; i--)
            {
                if (citizens[i].Quest != null && citizens[i].Quest.complex == Mimenia.SDK.Quests.QuestComplexity.Premade)
                    citizens.RemoveAt(i);
            }
            // Remaining citizens that hold some quest sort before those with none. Citizens within
            // the same group compare equal.
            citizens.Sort((_l, _r) =>
            {
                if (_l.Quest == null && _r.Quest == null)
                    return 0;
                if (_l.Quest != null && _r.Quest != null)
                    return 0;
                if (_l.Quest != null)
                    return -1;
                if (_r.Quest != null)
                    return 1;
                return 0;
            });

            foreach (var citizen in citizens)
            {
                // First(null) yields null once every built quest has been given out. Each quest
                // goes to one citizen, in sorted order.
                var quest = quests.First(null);
                if (quest == null)
                    break;
                quests.RemoveAt(0);
                manager.AddQuest(quest);
                citizen.GiveQuest(quest);
            }
        }
        Complete();
    }
}
