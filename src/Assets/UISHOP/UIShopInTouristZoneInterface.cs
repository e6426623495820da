/*
 * Customer window for the tourist zone. Show opens it and, if it opened, fills it from the
 * customer's quest with required-item entries, an optional time limit and an animated copy of the
 * customer's model. A recipe drag that ends away from its start pays the gathered items, and a
 * successful payment asks the customer to complete the quest. Drag events are subscribed on open
 * and removed on close, when model copies are hidden and coroutines stop.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Collections;
using UnityEngine.EventSystems;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tools;

public class UIShopInTouristZoneInterface : WindowBase
{
    [SerializeField] private Text timeText;
    [SerializeField] private GroupLayoutPool taskItems;

    [SerializeField] private Image mobImage;
    [SerializeField] private GameObject myPrefab;
    [SerializeField] private Animator arrowAnimator;

    /// <summary>
    /// Animator objects of model copies made so far; their parents are shown or hidden so copies
    /// are reused rather than recreated.
    /// </summary>
    private List<GameObject> allMobs = new List<GameObject>();
    private EntityCustomer entityCustomer;
    private List<Item> needs;

    public float animDelay = 8;
    private Vector2 startPosition;

    protected override void Awake()
    {
        base.Awake();
    }

    private void CancelQuest()
    {
        // Closes only if the customer accepts the rejection.
        if (entityCustomer.TryRejectQuest())
            Close();
    }

    private void WaitQuest()
    {
        Close();
    }

    public override void OnOpen()
    {
        UIEventManager.onReciepeDragStart += ReciepeDragStart;
        UIEventManager.onReciepeDragEnd += ReciepeDragEnd;
    }

    void ReciepeDragStart(int itemId)
    {
        startPosition = Mimenia.SDK.Input.mousePosition;
    }

    void ReciepeDragEnd()
    {
        // Any movement, however small, counts as a drop; a drag released exactly at its start does
        // nothing.
        if (Vector2.Distance(startPosition,Mimenia.SDK.Input.mousePosition)>0)
        {
            OnRecieptEnter();
        }
    }

    private void OnRecieptEnter()
    {
        // Pays the whole needs list at once with CompleteQuest as the callback; the customer's
        // view object is passed only when a customer is set.
        Payment.Pay(
            needs,
            StatisticTag.TOURIST_ZONE_QUEST,
            CompleteQuest,
            null,
            entityCustomer == null ? null : entityCustomer.ViewGameObject);
    }

    private void CompleteQuest()
    {
        if (entityCustomer.TryCompleteQuest())
            Close();

    }
    public override void OnClose()
    {
        UIEventManager.onReciepeDragStart -= ReciepeDragStart;
        UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;

        HideMobsPrefabs();
        StopAllCoroutines();
    }

    public static void Show(EntityCustomer entity)
    {
        UIShopInTouristZoneInterface window = GUIManager.Instance.GetWindow<UIShopInTouristZoneInterface>();
        window.Open();

        // Init runs only when the window actually opened.
        if (window.IsOpened)
            window.Init(entity);
    }

    /// <summary>
    /// Task i fills list element i and adds an item with the required count to needs, which is
    /// rebuilt on every call.
    /// </summary>
    IEnumerator InitTask(IList<QuestTask> tasks)
    {
        int i = 0;
        needs = new List<Item>();
        foreach(QuestTask task in tasks)
        {
            DragItemPrefab item = taskItems.getElement(i).GetComponent<DragItemPrefab>();
            item.Init(task.itemID, Player.Current.Items.ItemCount(task.itemID), task.itemCount);
            needs.Add(new Item(task.itemID, task.itemCount));
            i++;
        }

        yield return new WaitForSeconds(0.05f);
    }

    private void HideMobsPrefabs()
    {
        foreach(GameObject mob in allMobs)
        {
            // Toggles the parent of each stored Animator object, not the Animator object itself.
            mob.transform.parent.gameObject.SetActive(false);
        }
    }

    private void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();
        foreach (GameObject mob in allMobs)
        {
            // A cached copy matches when the prefab name contains the Animator object's name. The
            // first match is shown and its animation restarted; with no match a new copy is made.
            if(prefab.name.Contains(mob.name))
            {
                mob.transform.parent.gameObject.SetActive(true);
                StartAnim(mob.GetComponent<Animator>());
                return;
            }
        }

        SetMobsPrefab(prefab);
    }

    private void SetMobsPrefab(GameObject prefab)
    {
        // The copy's Billboard and UnitAppearance are disabled and its sprites moved to layer 5,
        // Unity's built-in UI layer.
        GameObject g = Instantiate(prefab);
        g.GetComponent<Billboard>().enabled = false;
        g.GetComponent<UnitAppearance>().enabled = false;

        SpriteRenderer [] renderers = g.GetComponentsInChildren<SpriteRenderer>();
        foreach(SpriteRenderer renderer in renderers)
        {
            renderer.gameObject.layer = 5;
        }

        GameObject mob = g.GetComponentInChildren<Animator>().gameObject;
        allMobs.Add(mob);


        g.transform.SetParent(myPrefab.transform);
        g.transform.localPosition = Vector3.zero;
        // Inverse of the Animator object's x scale, e.g. an animator scaled 2 gives a root scale
        // of 0.5.
        g.transform.localScale = Vector3.one * (1 / mob.transform.localScale.x);
        g.transform.rotation = new Quaternion(0,0,0,0);

        StartAnim(mob.GetComponent<Animator>());
    }

    private void StartAnim(Animator anim)
    {
        anim.CrossFade("Hello", 0);
        arrowAnimator.CrossFade("Start", 0);


        // Leaves only one idle-animation loop running.
        StopAllCoroutines();
        StartCoroutine(UpdateAnimation(anim));
    }

    IEnumerator UpdateAnimation(Animator myAnimator)
    {
        while(true)
        {
            // Every animDelay seconds (8 by default) picks Hello or Wait with equal chance, since
            // integer Random.Range excludes the upper bound 2.
            yield return new WaitForSeconds(animDelay);


            string nextState = UnityEngine.Random.Range(0, 2) == 0 ? "Hello" : "Wait";

            myAnimator.CrossFade(nextState, 0);
            arrowAnimator.CrossFade("Start", 0);
        }
    }

    private void Init(EntityCustomer entity)
    {
        entityCustomer = entity;

        StopAllCoroutines();
        // InitTask does its work before its first yield, so StartAnim later stopping all
        // coroutines does not undo it.
        StartCoroutine(InitTask(entityCustomer.Quest.tasks));

        if (entityCustomer.Quest.time > 0)
        {
            timeText.text = Clocks.SecToTime(entityCustomer.Quest.time);
            timeText.gameObject.SetActive(true);
        }
        else
            timeText.gameObject.SetActive(false);


        ShowMobsPrefab(entity.EntityData.prefab);
    }
}
