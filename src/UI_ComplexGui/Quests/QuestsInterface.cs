/*
 * Quest window that shows a quest's title, its description, one row per objective across all
 * stages, the reward items and a 3D model of the quest giver. Show queues the opening through
 * GUIManager, and LoadData then restarts the IenumeratorLoad coroutine. That coroutine fills the
 * UI over several frames and closes the window if the order's active stage is gone after a pause.
 * Giver models are instantiated once, cached in allMobs under their prefab name and reactivated on
 * reuse. OnClose stops coroutines, hides the models and removes button listeners.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Items;

public class QuestsInterface : WindowBase
{
    [SerializeField] private Text titleText;
    [SerializeField] private Text descriptionText;
    [SerializeField] private GUIList rewardsItem;
    [SerializeField] private GUIList questItem;
    [SerializeField] private Button takeRewardButton;
    [SerializeField] private Button closeButton;

    /// <summary>
    /// Set by Show and used later by the queued callback, which runs when GUIManager processes its
    /// queue.
    /// </summary>
    private static QuestsInterface _wnd;

    private QuestActionsOrder _questActionsOrder;

    public GameObject mobParent;
    /// <summary>
    /// Holds the running giver animation so HideMobsPrefabs can stop it by reference.
    /// </summary>
    Coroutine animRoutine = null;
    /// <summary>
    /// When false, the take-reward button only closes the window and never claims the reward.
    /// </summary>
    private bool _isSkip = true;
    /// <summary>
    /// Recomputed during each load: stays true only if every objective in every stage is complete.
    /// </summary>
    private bool allDone = true;

    List<GameObject> allMobs = new List<GameObject>();

    public override void OnOpen()
    {
        // OnClose removes all listeners, so opens and closes in turn do not pile up handlers.
        closeButton.onClick.AddListener(() => { Close(false); });
        
        
        base.OnOpen();
    }
    public override void OnClose()
    {
        StopAllCoroutines();
        HideMobsPrefabs();
        closeButton.onClick.RemoveAllListeners();
        takeRewardButton.onClick.RemoveAllListeners();
        base.OnClose();
    }

    /// <summary>
    /// Returns without opening when the order or its owner quest is null; otherwise the open and
    /// the load both run inside the queued callback.
    /// </summary>
    internal static void Show(QuestActionsOrder _questActionsOrder, bool isSkip = true)
    {
        if (_questActionsOrder == null || _questActionsOrder.OwnerQuest == null)
            return;

        _wnd = GUIManager.Instance.GetWindow<QuestsInterface>();

        GUIManager.Instance.CallInQueue(() =>
        {
            _wnd.Open();
            _wnd.LoadData(_questActionsOrder, isSkip);
        });
    }

    IEnumerator IenumeratorLoad(QuestActionsOrder questActionsOrder)
    {
        if (questActionsOrder == null || questActionsOrder.Active == null)
        {
            Close(false);
            yield break;
        }

        _questActionsOrder = questActionsOrder;

        QuestData questData = _questActionsOrder.OwnerQuest;
    
        titleText.text = questData.Title;
        descriptionText.text = questData.Description;

        // The order's Active stage can become null while waiting a frame, so it is checked again
        // before the rows are built.
        yield return null;
        
        if (questActionsOrder.Active == null)
        {
            Close(false);
            yield break;
        }

        int i = 0;
        // Rows come from questItem by one running index i over all stages, so objectives of every
        // stage form a single flat list.
        questItem.Clear();
        var stages = _questActionsOrder.Acts;
        allDone = true;
        int skipPrice = 0;
        List<QuestActions.Objective> skipList = new List<QuestActions.Objective>();
        foreach (var stage in stages)
        {
            var objective = stage.GetObjectives();
            foreach (var obj in objective)
            {
                QuestLine line = questItem.getElement(i++) as QuestLine;
                line.Init(obj);

                if (obj.IsComplete == false)
                {
                    allDone = false;
                    skipList.Add(obj);
                    skipPrice += obj.ScalePrice(3);
                }
                
                // One frame per row spreads the UI work over several frames.
                yield return null;                           
            }
        }

        takeRewardButton.GetComponentInChildren<Text>().text = allDone ? Language.Get("take_reward") : Language.Get("next");
        // Closes in every case; the reward is claimed only when _isSkip is set and every objective
        // was complete.
        takeRewardButton.onClick.AddListener(() =>
        {
            Close(false);
            if (_isSkip && allDone)
                GetReward();
        });
        yield return null;        
        // The giver model is picked by the name of GiverImage, with "Default" used when GiverImage
        // is null.
        var prefab = CharacterPrefabs.Instance.GetPrefab(questData.GiverImage != null ? questData.GiverImage.name : "Default");
        ShowMob(prefab);
        if (questActionsOrder.Active == null)
        {
            Close(false);
            yield break;
        }

        SetRewardItems(questActionsOrder.Active.GetReward());
    }

    private void LoadData(QuestActionsOrder questActionsOrder, bool isSkip)
    {
        // Stops an earlier load that is still running before a new one starts.
        StopAllCoroutines();

        _isSkip = isSkip;

        StartCoroutine(IenumeratorLoad(questActionsOrder));
    }

    private void SetRewardItems(IList<Item> items)
    {
        int i = 0;
        rewardsItem.Clear();
        // Each reward item fills the ItemPrefab at the same index and is labelled with its count.
        foreach (var e in items)
        {
            ((rewardsItem.getElement(i) as ItemPrefab))
                .Init(e.id, e.Count.ToString());
            i++;
        }
    }

    private void GetReward()
    {
        Mimenia.SDK.Player.Current.Quests.GetReward(_questActionsOrder);
    }

    public void ShowMob(GameObject entityCustomer)
    {
        mobParent.SetActive(true);
        ShowMobsPrefab(entityCustomer);
    }

    private void HideMobsPrefabs()
    {
        this.StopCoroutine(ref animRoutine);
        
        foreach (var mob in allMobs)
        {
            mob.SetActive(false);
        }
    }

    /// <summary>
    /// Lookup is by name: SetMobsPrefab names each instance after its prefab, so later calls find
    /// it here instead of instantiating again.
    /// </summary>
    private void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();

        foreach (var mob in allMobs)
        {
            if (prefab.name == mob.name)
            {
                mob.gameObject.SetActive(true);
                StartClickerAnim(mob);
                return;
            }
        }
        SetMobsPrefab(prefab);
    }
    /// <summary>
    /// Makes a display copy of the prefab: gameplay components such as appearance, billboard, yard
    /// unit, collider and clicker are disabled, leaving only a model for the window.
    /// </summary>
    private void SetMobsPrefab(GameObject prefab)
    {
        var mobInMenu = GameObject.Instantiate(prefab);
        mobInMenu.name = prefab.name;
        allMobs.Add(mobInMenu);

        var appearance = mobInMenu.GetComponent<UnitAppearance>();
        if (appearance != null)
            appearance.enabled = false;

        var billboard = mobInMenu.GetComponent<Billboard>();
        if (billboard != null)
            billboard.enabled = false;

        var yardUnit = mobInMenu.GetComponent<YardUnit>();
        if (yardUnit != null)
            yardUnit.enabled = false;

        var boxCollider = mobInMenu.GetComponent<BoxCollider>();
        if (boxCollider != null)
            boxCollider.enabled = false;

        var clickerObject = mobInMenu.GetComponent<ClickerObject>();
        if (clickerObject != null)
            clickerObject.enabled = false;

        // Layer 5 is Unity's built-in UI layer; it is set on the root and on every child, inactive
        // ones included.
        mobInMenu.gameObject.layer = 5;
        var transforms = mobInMenu.GetComponentsInChildren<Transform>(true);
        mobInMenu.layer = 5;
        foreach (Transform t in transforms)
        {
            t.gameObject.layer = 5;
        }

        mobInMenu.SetActive(false);
        mobInMenu.transform.SetParent(mobParent.transform, false);
        mobInMenu.transform.localPosition = Vector3.zero;
        // Scale is multiplied by 100, so a model at scale 1 becomes 100.
        mobInMenu.transform.localScale = mobInMenu.transform.localScale * 100;
        mobInMenu.transform.rotation = new Quaternion(0f, 0f, 0f, 0f);
        mobInMenu.SetActive(true);

        StartClickerAnim(mobInMenu);
    }
    private void StartClickerAnim(GameObject clicker)
    {
        // animRoutine is passed by ref so the started loop is stored where HideMobsPrefabs can
        // stop it.
        UnitAppearance.StartAnimationLoop(clicker.GetComponent<UnitAppearance>(), this, ref animRoutine);
    }

}
