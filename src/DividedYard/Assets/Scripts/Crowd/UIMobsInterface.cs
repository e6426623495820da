/*
 * Runs the window where a citizen asks for items and offers rewards, and shows a small copy of
 * that citizen's model. Show or Open(EntityBase) opens the window, then Init fills the needed-item
 * slots and the reward slots and stops the citizen. InitReward then makes the model copy visible.
 * Dragging a recipe far enough pays with the needed items; on success the quest completes and the
 * window closes. The "show item" button walks through a chain of fallbacks to point the player at
 * where the first needed item can be obtained. OnClose removes the event handlers, hides the
 * models and lets an unserved citizen walk again.
 */
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using DG.Tweening;
using System.Linq;


public class UIMobsInterface : WindowBase
{
    [SerializeField]
    private Mimenia.SDK.GUI.GroupLayoutPool taskItems;
    [SerializeField]
    private GUIList rewardItems;
    [SerializeField]
    private Animator arrowAnimator;
    /// <summary>
    /// Shown only while the quest is not ready; see Init.
    /// </summary>
    public Button showItemButton;

    EntityCitizen _entityCustomer;
    /// <summary>
    /// Items and counts the quest asks for, rebuilt by InitTask; payment and ShowItem read it.
    /// </summary>
    private List<Item> _needs;
    public GameObject needs;
    
    [SerializeField]
    private Text bubbleText;

    /// <summary>
    /// Set when the quest completes, so OnClose does not send the served citizen walking again.
    /// </summary>
    private bool didSell = false;
    Vector2 startPosition;
    private Coroutine animRoutine;
    public GameObject mobParent;

    /// <summary>
    /// Model copies kept for reuse, one per entity name; they are hidden on close but never
    /// removed.
    /// </summary>
    List<GameObject> allMobs = new List<GameObject>();

    private void ReciepeDragStart(int itemId)
    {
        startPosition = Mimenia.SDK.Input.mousePosition;
    }

    private void ReciepeDragEnd()
    {
        // A drag counts only if the pointer moved more than 64 units, e.g. from (100,100) to
        // (150,100) is 50 and does nothing.
        if (Vector2.Distance(startPosition, Mimenia.SDK.Input.mousePosition) > 64f)
        {
            OnRecieptEnter();
        }
    }

    private void OnRecieptEnter()
    {
        // The callback runs after payment; if the quest then fails to complete, the window stays
        // open.
        Payment.Pay(
            _needs,
            Mimenia.SDK.Plugins.StatisticTag.MOB,
            () =>
            {
                if(_entityCustomer.TryCompleteQuest())
                {
                    didSell = true;
                    Close();
                }
                else
                {
                    didSell = false;
                }
            },
            null,
            _entityCustomer == null ? null : _entityCustomer.ViewGameObject
        );
        
    }

    private void StartClickerAnim(GameObject clicker)
    {
        UnitAppearance.StartAnimationLoop(clicker.GetComponent<UnitAppearance>(), this, ref animRoutine);
    }

    void HideMobsPrefabs()
    {
        // Stops the running model animation first so it does not keep driving a copy that is now
        // hidden.
        this.StopCoroutine(ref animRoutine);
        foreach (var item in allMobs)
        {
            item.SetActive(false);
        }
    }

    void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();
        foreach (var item in allMobs)
        {
            // Copies are matched by name, which SetMobsPrefab sets to the entity data name, so
            // each kind of citizen is built only once.
            if(_entityCustomer.EntityData.name == item.name)
            {
                item.SetActive(true);
                StartClickerAnim(item);
                return;
            }
        }

        // No cached copy matched, so a new one is built.
        SetMobsPrefab(prefab);

    }

    void SetMobsPrefab(GameObject prefab)
    {
        // The copy is display-only: the components below are disabled so it does not act as a
        // gameplay unit or take clicks.
        GameObject go = Instantiate(prefab);
        var unifyingRange = go.GetComponent<UnitAppearance>();
        if (unifyingRange != null) unifyingRange.enabled = false;

        var billboard = go.GetComponent<Billboard>();
        if (billboard != null) billboard.enabled = false;

        var yardUnit = go.GetComponent<YardUnit>();
        if (yardUnit != null) yardUnit.enabled = false;

        var boxCollider = go.GetComponent<BoxCollider>();
        if (boxCollider != null) boxCollider.enabled = false;

        var clickerObject = go.GetComponent<ClickerObject>();
        if (clickerObject != null) clickerObject.enabled = false;

        // Layer 5 is Unity's built-in UI layer; the loop below also sets it on every child,
        // including inactive ones, so the whole model is drawn with the UI.
        go.gameObject.layer = 5;

        go.name = _entityCustomer.EntityData.name;
        go.transform.SetParent(mobParent.transform);
        Transform[] children = go.GetComponentsInChildren<Transform>(true);
        go.layer = 5;
        foreach (Transform child in children)
        child.gameObject.layer = 5;

        go.SetActive(false);
        go.transform.SetParent(mobParent.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        go.transform.rotation = new Quaternion(0,0,0,0);
        go.SetActive(true);

        allMobs.Add(go);

        StartClickerAnim(go);
    }

    public void ShowMob(GameObject entityCustomer)
    {
        mobParent.SetActive(true);
        ShowMobsPrefab(entityCustomer);
    }

    IEnumerator WaitAndClose()
    {
        yield return new WaitForSeconds(1f);
        Close();
    }

 
    void ShowItem()
    {
        // Only the first needed item is looked up.
        Item item = _needs != null && _needs.Count > 0 ? _needs[0] : null;
        if (item == null)
        {
            return;
        }

        // The window closes before any camera move or other window opens.
        Close();

        // First choice: existing producers; the camera moves to the nearest one.
        List<Extensions.Producer> producers = Extensions.GetProducers(item, Extensions.ProducerType.Entity | Extensions.ProducerType.Clicker | Extensions.ProducerType.NPC | Extensions.ProducerType.Railway | Extensions.ProducerType.Ship);
        if (producers.Count > 0)
        {
            List<GameObject> tmp = new List<GameObject>();
            foreach (var producer in producers)
            {
                tmp.Add(producer.Object);
            }

            if (tmp.Count > 0)
            {
                GameCamera.instance.ShowObject(GameCamera.instance.FindNearest(tmp).transform);
            }
            return;
        }

        // Second choice: a clicker that can produce the item; the first matching prefab group gets
        // its appear timer.
        int[] producers_Cliker = ClickerManager.Instance.GetProducer(item.id);
        if(producers_Cliker.Length > 0)
        {
            ClickerManager.PrefabGroup enabledProducer = ClickerManager.Instance.temps.Find(x => producers_Cliker.Contains(x.Index));
            StartCoroutine(ClickerManager.Instance.ShowAppearTimer(enabledProducer));
            return;
        }

        // Third choice: the shop, for an animal-category producer type (its parent is shown) or
        // else for the first producer type.
        List<EntityData> animals = item.GetProducerTypes();
        EntityData animalType = animals.Find(x => x.Category == Mimenia.SDK.Entities.EntityCategory.Animal);
        if (animalType != null)
        {
            ShopWindow.Show(animalType.GetParent());
            return;
        }
        if (animals.Count > 0)
        {
            ShopWindow.Show(animals[0]);
            return;
        }

        // A citizen with no quest, or a skippable one, gets no further help.
        if (_entityCustomer.Quest == null || _entityCustomer.Quest.IsSkipable)
        {
            return;
        }

        // The player already holds the item, so nothing more is done.
        if (Mimenia.SDK.Player.Current.Items.ItemCount(item.id) > 0)
        {
            return;
        }

        // Find by item
        foreach (var questGiver in TaskDatabase.instance.entries)
        {
            TaskData entry = (TaskData)questGiver;
            foreach (PremadeQuest premadeQuest in entry.PremadeQuests)
            {
                if (Mimenia.SDK.Player.Current.CitizenQuests.IsComplete(premadeQuest))
                    continue;
                if (premadeQuest.rewards.Contains(t => t.itemID == item.id))
                {
                    // Citizens created by this task entry are candidates to hand out a quest that
                    // rewards the item.
                    List<EntityCitizen> potentialCitizens = Mimenia.SDK.Player.Current.Entities.GetEntities<EntityCitizen>().FindAll(t => t.MainGenerator == entry);
                    if (potentialCitizens.Count > 0)
                    {
                        // Citizens with a view object sort first, e.g. [hidden, visible] becomes
                        // [visible, hidden].
                        potentialCitizens.Sort((l, r) =>
                        {
                            bool lIsVisible = l.ViewObject != null;
                            bool rIsVisible = r.ViewObject != null;
                            if (lIsVisible == rIsVisible)
                                return 0;
                            return lIsVisible ? -1 : 1;
                        });
                        EntityCitizen citizen = potentialCitizens.First();
                        citizen.ViewObjectCreate();
                        citizen.GiveQuest();
                        // The camera moves only if the new quest given really rewards the item.
                        if (citizen.Quest != null && citizen.Quest.rewards.Contains(t => t.itemID == item.id))
                        {
                            GameCamera.instance.ShowObject(citizen.ViewObjectTransform);
                        }
                    }

                    // Returns once a matching uncompleted quest is found, even if no citizen was
                    // available.
                    return;
                }
            }
        }

        // Just spawn if everything failed
        Mimenia.SDK.Plugins.Statistics.UserStuck(item.Name);
        Debug.LogError("Spawned " + item.Name + " since player can't recieve it anymore.");
        // Last resort: the item is placed at a random point on the border of a random unlocked
        // area.
        ItemObject itemObject = ItemObject.Create(item, AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder.GetRandomPoint());
        GameCamera.instance.ShowObject(itemObject.transform);
    }


    public override void OnOpen()
    {
         didSell = false;
        UIEventManager.onReciepeDragStart += ReciepeDragStart;
        UIEventManager.onReciepeDragEnd += ReciepeDragEnd;

        showItemButton.onClick.AddListener(ShowItem);
    }

    public override void OnClose()
    {
        
        // An unserved customer resumes walking, except a tourist who still holds a quest.
        if (_entityCustomer != null && !didSell)
        {
            if(!(_entityCustomer is EntityTourist) || _entityCustomer.Quest == null)
                _entityCustomer.MoveStart();
        }

        UIEventManager.onReciepeDragStart -= ReciepeDragStart;
        UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
        HideMobsPrefabs();
        showItemButton.onClick.RemoveAllListeners();
        StopAllCoroutines();
        FloatingGUI.Hide(gameObject);
    }

    public static void Show(EntityCitizen entity)
    {
        var window = GUIManager.Instance.GetWindow<UIMobsInterface>();
        window.Open();
        // Init runs only if Open actually opened the window.
        if (window.IsOpened)
            window.Init(entity);
        
    }

    public override bool Open(EntityBase _entity)
    {
        EntityCitizen entity = _entity as EntityCitizen;

        if (entity == null)
        {
            return false;
        }

        // A citizen without a quest only greets, unless it is a tourist, and the window stays
        // shut.
        if (entity.Quest == null)
        {
            if (!(entity is EntityTourist))
                entity.PlayHello("stay_hello");
            return false;
        }

        // A girl in the BROKEN state does not greet.
        if (!(entity is EntityGirl) || entity.CurrentEntityState != Mimenia.SDK.Entities.EntityState.BROKEN)
            entity.PlayHello("stay_hello");

        if (Open())
        {
            Init(entity);
            return true;
        }
        return false;
    }

    IEnumerator InitTask(IList<QuestTask> tasks, bool _isActive = true)
    {
        int i = 0;
        _needs = new List<Item>();
        foreach (QuestTask task in tasks)
        {
            // Slot i of the pool shows the player's current count next to the count required.
            DragItemPrefab drag = taskItems.getElement(i, true).GetComponent<DragItemPrefab>();
            drag.Init(task.itemID, Mimenia.SDK.Player.Current.Items.ItemCount(task.itemID), task.itemCount);
            // Slots can be dragged only when Init decided the order can be sold.
            drag.SetActive(_isActive);
            _needs.Add(new Item(task.itemID, task.itemCount));
            i++;
        }

        yield return null;
    }

    void Init(EntityCitizen entity)
    {
        _entityCustomer = entity;
        bool canSell = true;
        bool isReady = true;
        if (_entityCustomer.Quest != null)
        {
            isReady = _entityCustomer.Quest.ready;
            // A quest can be sold when ready or when skippable; with no quest both stay true.
            canSell = isReady || _entityCustomer.Quest.IsSkipable;
        }


        needs.SetActive(true);
        rewardItems.gameObject.SetActive(true);
        bubbleText.text = Language.Get("mob_rewards");

        // Stops routines from an earlier Init so two fills do not overlap on the same slots.
        StopAllCoroutines();
        StartCoroutine(InitTask(entity.Quest != null ? entity.Quest.tasks : new List<QuestTask>(), canSell));
        StartCoroutine(InitReward(entity.Quest != null ? entity.Quest.rewards : new List<QuestReward>()));
        entity.MoveStop();
        
        showItemButton.gameObject.SetActive(!isReady);
    }

    IEnumerator InitReward(IList<QuestReward> rewards)
    {
        int i = 0;
        rewardItems.Clear();

        foreach (QuestReward reward in rewards)
        {
            // Hidden rewards are skipped without taking a slot, so visible ones stay packed from
            // index 0.
            if (reward.visibility == QuestRewardVisibility.Hidden)
                continue;

            ItemPrefab itemPrefab = (ItemPrefab)rewardItems.getElement(i, true);
            itemPrefab.Init(reward.itemID, reward.itemCount.ToString());
            i++;
        }
        yield return null;
        // The model is shown one frame after the slots are filled.
        ShowMob(_entityCustomer.EntityData.prefab);
    }

    private bool CanSpeedUp()
    {
        int gems = Player.Current.Quests.FestivalSpeedUp;

        // Gems are removed only when the player can pay the speed-up price.
        if (Player.Current.Items.RemoveItem(Player.Current.Items.Gems, gems, Festival.Instance.gameObject, Mimenia.SDK.Plugins.StatisticTag.ENTITY_SPEEDUP))
            return true;
        return false;
    }

    void SpeedUp()
    {
        if (CanSpeedUp())
        {
            // A paid speed-up extends the festival end time; otherwise the bank page for gems
            // opens.
            Player.Current.Quests.FestivalEndTime += Player.Current.Quests.addedFestivalTime;
        }
        else
            UIBank.ShowPage(Player.Current.Items.Gems.id, Mimenia.SDK.Plugins.StatisticTag.RECIPE_SPEEDUP);
    }
}
