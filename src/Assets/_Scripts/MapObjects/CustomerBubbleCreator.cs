/*
 * Shows quest and sale bubbles for customers and citizens through static event handlers registered
 * at startup. A quest reminder shows the first task item's icon. For a citizen that bubble is
 * named questBubble and stays. For a customer it is shown only while the customer waits for a
 * quest and is hidden after 2 seconds. A sale shows a smile that is hidden after 3 seconds, and
 * citizens also have their bubbles cleared on sale or rejection.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

namespace Mimenia.SDK
{
    public static class CustomerBubbleCreator {
        [UnityEngine.RuntimeInitializeOnLoadMethod]
        private static void Init() {

            EntityCustomer.OnQuestRemind += ShowBubble;
            EntityCustomer.OnGlobalSold += OnSell;
            EntityCitizen.OnQuestRemind += ShowBubble;
            // Clears the citizen's bubbles before the smile is shown, so the clearing does not
            // remove it.
            EntityCitizen.OnGlobalSold += (_citizen, _info) => { HideBubble(_citizen, _info); OnSell(_citizen, _info); };
            EntityCitizen.OnGlobalRejected += HideBubble;
        }

        private static void HideBubble(EntityCitizen _entityCitizen, QuestInfo _questInfo) {
            Bubbles.HideAll(_entityCitizen.BubbleNode);
        }

        private static void ShowBubble(EntityCitizen _entityCitizen, QuestInfo _questInfo) {
            MakeBubble(_questInfo, _entityCitizen.BubbleNode, "questBubble");
        }

        private static void OnSell(EntityBase _customer, QuestInfo _questInfo)
        {
            var bubbleGroup = Bubbles.ShowCustom(_customer.BubbleNode, Bubbles.BSmile());
            Bubbles.Hide(bubbleGroup,3);
        }

        private static void ShowBubble(EntityCustomer _customer, QuestInfo _quest) {
            // Comparing the node to false uses Unity's object-to-bool conversion, so a missing or
            // destroyed node stops here.
            if (!_customer.IsWaitingForQuest || _customer.BubbleNode == false) {
                return;
            }

            var bubble = MakeBubble(_quest, _customer.BubbleNode);

            if (bubble == null) {
                return;
            }

            Bubbles.Hide(bubble, 2f);
        }

        private static BubbleGroup MakeBubble(QuestInfo _info, UnityEngine.Transform _bubbleNode, string _name = "") {
            // A missing quest, a quest with no tasks or a missing node yields no bubble, and
            // callers check for null.
            if (_info == null || _info.tasks.Count == 0 || _bubbleNode == null)
            {
                return null;
            }
            // Only the first task's item is shown, even when the quest has several tasks.
            var item = ItemDatabase.instance[_info.tasks.First().itemID];
            var iconBubble = Bubbles.BIcon(item.icon);
            return Bubbles.ShowCustom(_bubbleNode, _name, iconBubble);
        }
    }
}
