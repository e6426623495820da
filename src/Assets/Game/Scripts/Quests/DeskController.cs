/*
 * Mirrors a quest manager's active quests onto a row of desk icons. On enable it finds the manager
 * component of the chosen type on the current player, hooks Refresh to quest updates and item
 * changes, and redraws once. On disable it removes both handlers. Refresh gives each icon slot the
 * quest at the same index and picks a sprite from that quest's state.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

public class DeskController : MonoBehaviour
{
    [TypeSerialisedFilter(typeof(QuestManagerBasic))]
    public TypeSerialized ManagerType;
    public Sprite IconActive;
    public Sprite IconReady;
    public Sprite IconComplete;

    public SpriteRenderer[] Icons;

    private QuestManagerBasic QuestManager;

    private void Refresh()
    {
        for (int i = 0; i < Icons.Length; i++)
        {
            var quest = QuestManager.ActiveQuests.Get(i);

            // A slot shows an icon only when quests are not hidden, a quest exists at that index,
            // it is active or complete, and it has at least one task; otherwise its sprite is
            // cleared.
            if (QuestManager.hideQuests == false && quest != null && (quest.state == QuestState.Active || quest.state == QuestState.Complete) && quest.tasks.Count > 0)
            {
                if (quest.state == QuestState.Complete)
                {
                    Icons[i].sprite = IconComplete;
                }
                else
                {
                    Icons[i].sprite = quest.ready ? IconReady : IconActive;
                }
            }
            else
            {
                Icons[i].sprite = null;
            }
        }
    }

    private void OnEnable()
    {
        QuestManager = (QuestManagerBasic)Player.Current.GetComponent(ManagerType);
        QuestManager.OnUpdate += Refresh;
        QuestManager.Player.Items.ItemsUpdatedEvent += OnItems;
        Refresh();
    }

    private void OnDisable()
    {
        QuestManager.OnUpdate -= Refresh;
        QuestManager.Player.Items.ItemsUpdatedEvent -= OnItems;
    }

    private void OnItems(int _pId, int _pCount, StatisticTag pStatisticTag)
    {
        Refresh();
    }
}
