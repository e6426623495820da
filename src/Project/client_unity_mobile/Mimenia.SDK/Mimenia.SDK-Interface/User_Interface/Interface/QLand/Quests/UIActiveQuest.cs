/*
 * Keeps the on-screen list of active quest buttons for the current player. A player load clears
 * the list and rebuilds it from the current orders of every quest list, adding them one at a time
 * after a short delay. A quest-begin event adds a single button. A list of quest data decides
 * which buttons show the new marker, and buttons take themselves off it through RemoveFromNew.
 * Window open and close events, and changes of the active player, hide and show the whole list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI.Extensions;
using Mimenia.SDK.Items;
using Mimenia.SDK;

public class UIActiveQuest : MonoBehaviour
{
    [SerializeField]
    private GUIList questGuiList;

    /// <summary>
    /// Set in Awake, where a later instance replaces an earlier one; quest buttons reach
    /// RemoveFromNew through it.
    /// </summary>
    public static UIActiveQuest instance;

    /// <summary>
    /// Holds quests begun without save data. AddToList checks membership here to decide whether a
    /// button gets the new marker.
    /// </summary>
    List<QuestData> _newsList = new List<QuestData>();

    void Awake()
    {
        instance = this;
        Mimenia.SDK.Player.OnBeforeLoad += Cleanup;
        Mimenia.SDK.Player.OnAfterLoaded += OnPlayerLoaded;
        Mimenia.SDK.Player.OnActiveChanged += OnPlayerChanged;
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened += GUIManager_OnWindowOpened;
        Mimenia.SDK.GUI.GUIManager.OnWindowClosed += GUIManager_OnWindowClosed;
        CBQuestManager.OnQuestBegin += OnQuestBegin;
    }

    void GUIManager_OnWindowClosed(Mimenia.SDK.GUI.WindowBase obj = null)
    {
        // Nothing to do if the list is already visible, and it stays hidden while GUIManager still
        // reports an open window.
        if (questGuiList.gameObject.activeSelf) return;
        if (Mimenia.SDK.GUI.GUIManager.Instance.AnyWindowsOpened(true)) return;

        // A null window comes from OnPlayerChanged. Secondary windows and windows that do not hide
        // quests never hid the list in GUIManager_OnWindowOpened, so closing them changes nothing.
        if (obj != null)
            if (obj.Settings.IsSecondary() || !obj.Settings.HideQuests()) return;

        if (Player.Active.IsCurrent())
            questGuiList.gameObject.SetActive(true);
    }

    void GUIManager_OnWindowOpened(Mimenia.SDK.GUI.WindowBase obj = null)
    {
        if (!questGuiList.gameObject.activeSelf) return;
        if (!Mimenia.SDK.GUI.GUIManager.Instance.AnyWindowsOpened(true, false)) return;

        if (obj != null)
            if (obj.Settings.IsSecondary() || !obj.Settings.HideQuests()) return;

        questGuiList.gameObject.SetActive(false);
    }

    void OnPlayerChanged(Player player)
    {
        // Reuses the window handlers with no window, so a player switch goes through the same
        // visibility checks.
        if (player.IsCurrent())
            GUIManager_OnWindowClosed();
        else GUIManager_OnWindowOpened();
    }

    void Cleanup(Player _player, bool _b)
    {
        for (int i = questGuiList.count - 1; i >= 0; i--)
            ((UiActiveQuestButton)questGuiList[i]).DisableObject();
    }

    void OnPlayerLoaded(Player _player, bool _isFirstLoad)
    {
        if (_player.IsCurrent())
        {
            questGuiList.gameObject.SetActive(true);
            _newsList.Clear();
            Reset();
        }
        else questGuiList.gameObject.SetActive(false);
    }

    void OnQuestBegin(QuestActionsOrder _quest)
    {
        if (!Mimenia.SDK.Player.Active.IsCurrent())
            return;

        if (!_quest.GotSavedata)
            _newsList.Add(_quest.OwnerQuest);

        AddToList(_quest);
    }

    void AddToList(QuestActionsOrder _quest)
    {
        // Asks the list for an item whose order is null, meaning a free button. Init then binds
        // the order and subscribes that button to the quest events.
        bool isNew = _newsList.Contains(_quest.OwnerQuest);
        ((UiActiveQuestButton)questGuiList.GetItem(_elem => ((UiActiveQuestButton)_elem).QuestActionsOrder == null)).Init(_quest, isNew);
    }

    void Reset()
    {
        for (int i = questGuiList.count - 1; i >= 0; i--)
            ((UiActiveQuestButton)questGuiList[i]).DisableObject();
        questGuiList.Clear();

        List<QuestActionsOrder> setContainer = new List<QuestActionsOrder>();
        foreach (CBQuestManager.QuestList list in Mimenia.SDK.Player.Current.Quests.AllQuests)
             setContainer.AddRange(list.GetCurrents());

        // Stopping older routines keeps an earlier rebuild from adding its quests on top of this
        // one.
        StopAllCoroutines();
        StartCoroutine(ResetRoutine(setContainer));
    }

    IEnumerator ResetRoutine(List<QuestActionsOrder> _quests)
    {
        // Two frames pass before the first button is added, and each later one waits 0.2 seconds.
        // For 5 quests, the last button appears about 0.8 seconds after the first.
        yield return null;
        yield return null;
        var waiter = new WaitForSeconds(0.2f);
        foreach (QuestActionsOrder quest in _quests)
        {
            AddToList(quest);
            yield return waiter;
        }
    }

    public void RemoveFromNew(QuestData _order)
    {
        _newsList.Remove(_order);
    }


}
