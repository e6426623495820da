/*
 * Shows a pending-quest notification panel with a model of the quest giver. A pending-quest event
 * stores the quest and, when none is already shown, waits one second first; it then looks up the
 * giver prefab and shows it. Each model is instantiated once, turned into a UI copy, cached in
 * allMobs and matched by name on later calls. Clicking the panel hides it and asks the current
 * player's quests to begin the pending one. Window events hide the panel and bring it back with a
 * scale pop, and panel.enabled records that a notification is still waiting.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI.Extensions;
using System.Collections;

public class UIQuestNotification : MonoBehaviour, IPointerClickHandler
{
    public QuestData Quest { get; set; }

    [SerializeField]
    private Image panel;

    Animator currentAnimator;

    public static UIQuestNotification Instance;

    public GameObject mobParent;
    public GameObject parrotParent;

    GameObject currentMob;

    Coroutine animRoutine;

    [SerializeField]
    private float animDelay = 8f;

    /// <summary>
    /// Cached UI copies of giver models. ShowMobsPrefab reuses an entry whose name contains the
    /// requested prefab's name, or is contained in it.
    /// </summary>
    List<GameObject> allMobs = new List<GameObject>();

    void Awake()
    {
        Instance = this;
        HideAll();
        CBQuestManager.OnQuestPending += OnQuestPending;
        Mimenia.SDK.Player.OnBeforeLoad += HideAll;
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened += GUIManager_OnWindowOpened;
        Mimenia.SDK.GUI.GUIManager.OnWindowClosed += GUIManager_OnWindowClosed;
    }

    public void ShowMob(GameObject entityCustomer)
    {
        // The panel object is activated only when canShow allows it. panel.enabled is set either
        // way, so GUIManager_OnWindowClosed can bring the panel back later.
        panel.gameObject.SetActive(canShow);
        panel.enabled = true;
        parrotParent.SetActive(false);
        mobParent.SetActive(true);
        ShowMobsPrefab(entityCustomer);
    }

    void HideMobsPrefabs()
    {
        // Stops the coroutine held in animRoutine before hiding, so only the model chosen next
        // keeps animating.
        Extensions.StopCoroutine(this, ref animRoutine);
        foreach (GameObject i in allMobs)
        {
            i.gameObject.SetActive(false);
        }
    }

    void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();

        foreach (var i in allMobs)
        {
            // Names match in either direction, and the first hit wins. A cached "Mob" matches a
            // prefab named "Mob_Red", and the reverse also matches.
            if (prefab.name.Contains(i.name) || i.name.Contains(prefab.name))
            {
                currentMob = i;
                i.gameObject.SetActive(true);
                StartClickerAnim(i);
                return;
            }
        }
        SetMobsPrefab(prefab);
    }

    void SetMobsPrefab(GameObject prefab)
    {
        GameObject mobPrefab = Instantiate(prefab);
        // Removing the suffix that Instantiate appends keeps the cached name equal to the prefab
        // name for later matching.
        mobPrefab.name = mobPrefab.name.Replace("(Clone)", string.Empty);

        allMobs.Add(mobPrefab);
        // Gameplay components are switched off so the copy acts only as a picture and does not
        // behave as a world unit or take clicks.
        UnitAppearance unitApp = mobPrefab.GetComponent<UnitAppearance>();
        if (unitApp != null)
        {
            unitApp.enabled = false;
        }
        Billboard billboard2 = mobPrefab.GetComponent<Billboard>();
        if (billboard2 != null)
        {
            billboard2.enabled = false;
        }

        YardUnit yardUnit = mobPrefab.GetComponent<YardUnit>();
        if (yardUnit != null)
        {
            yardUnit.enabled = false;
        }

        BoxCollider boxCollider = mobPrefab.GetComponent<BoxCollider>();
        if (boxCollider != null)
        {
            boxCollider.enabled = false;
        }

        ClickerObject clickerObject = mobPrefab.GetComponent<ClickerObject>();
        if (clickerObject != null)
        {
            clickerObject.enabled = false;
        }

        mobPrefab.gameObject.layer = 5;
        mobPrefab.transform.SetParent(mobParent.transform);

        Transform[] trChildren = mobPrefab.GetComponentsInChildren<Transform>(true);
        mobPrefab.layer = 5;
        foreach (Transform child in trChildren)
        {
            child.gameObject.layer = 5;
        }
        mobPrefab.SetActive(false);
        mobPrefab.transform.SetParent(mobParent.transform);
        mobPrefab.transform.localPosition = Vector3.zero;
        // Scaled to 100, the same base scale the pop tween in GUIManager_OnWindowClosed uses.
        mobPrefab.transform.localScale = Vector3.one * 100;
        mobPrefab.transform.rotation = new Quaternion(0, 0, 0, 0);
        mobPrefab.SetActive(true);
        allMobs.Add(mobPrefab);

        currentMob = mobPrefab;

        StartClickerAnim(mobPrefab);

    }

    void StartClickerAnim(GameObject clicker)
    {
        // UnitAppearance starts the loop and stores the coroutine in animRoutine, which
        // HideMobsPrefabs later stops.
        UnitAppearance.StartAnimationLoop(clicker.GetComponent<UnitAppearance>(), this, ref animRoutine);
    }

    void StartParrotRandomAnimation()
    {
        // Random.Range with int bounds excludes the upper bound, so this picks "Quest1" or
        // "Quest2".
        int id = Random.Range(1, 3);
        currentAnimator.CrossFade("Quest" + id, 0);
    }

    /// <summary>
    /// Loops until the coroutines are stopped. Each cycle plays a random quest animation, waits 1.5
    /// seconds, plays Idle and waits animDelay, which gives about 9.5 seconds per cycle with the
    /// default of 8.
    /// </summary>
    IEnumerator UpdateParrotAnimation()
    {
        while (true)
        {
            StartParrotRandomAnimation();
            yield return new WaitForSeconds(1.5f);
            currentAnimator.CrossFade("Idle", 0);

            yield return new WaitForSeconds(animDelay);
        }
    }

    bool canShow
    {
        get
        {
            // True when the camera restrictions exclude UI, GUIManager reports no open window and
            // no tutorial is open.
            return (GameCamera.GetRestrictions() & GameCamera.Restrictions.UI) <= 0 &&
            !Mimenia.SDK.GUI.GUIManager.Instance.AnyWindowsOpened(true, false) &&
            !UITutorialInterface.IsOpen();
        }
    }

    public void HideAll()
    {
        // Stopping coroutines also cancels a waiting WaitPend, so a quest queued before a reload
        // is not shown afterwards.
        StopAllCoroutines();
        Quest = null;
        currentMob = null;
        panel.gameObject.SetActive(false);
        panel.enabled = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The quest is read before HideAll clears it, so only a click while a quest is shown
        // begins it.
        bool oldHasQuest = Quest != null;
        HideAll();
        if (!oldHasQuest) return;
        Quest = null;
        Mimenia.SDK.Player.Current.Quests.QuestPendingBegin();
    }

    void OnQuestPending(QuestData obj)
    {
        StopAllCoroutines();
        // Any earlier WaitPend is cancelled, so only the latest pending quest counts. With nothing
        // shown, the new quest waits one second; otherwise it replaces the current one at once.
        if (Quest == null)
            StartCoroutine(WaitPend(obj));
        else PendQuest(obj);
    }

    IEnumerator WaitPend(QuestData questData)
    {
        yield return new WaitForSeconds(1);
        PendQuest(questData);
    }

    void PendQuest(QuestData obj)
    {
        if (obj == null)
            return;

        Quest = obj;

        // Without a prefab for the giver image, the quest is stored but nothing is displayed.
        var entityCustomer = CharacterPrefabs.Instance.GetPrefab(Quest.GiverImage);

        if (entityCustomer != null)
            ShowMob(entityCustomer);
    }


    private void HideAll(Mimenia.SDK.Player _player, bool _b)
    {
        HideAll();
    }


    void TutorialBaseOnOnGlobalStartEvent(Mimenia.SDK.Tutorial.TutorialBase tutorialBase)
    {
        GUIManager_OnWindowOpened();
    }

    void GUIManager_OnWindowOpened(Mimenia.SDK.GUI.WindowBase obj = null)
    {
        // Windows flagged VisualQuestsOpen leave the notification visible. Any other window, or a
        // null one, hides the panel object, while panel.enabled keeps the waiting state.
        if (obj != null && (obj.Settings & Mimenia.SDK.GUI.WindowSettings.VisualQuestsOpen) > 0)
            return;

        panel.gameObject.SetActive(false);
    }

    void GUIManager_OnWindowClosed(Mimenia.SDK.GUI.WindowBase obj = null)
    {
        if (!canShow)
            return;

        // panel.enabled is true only between ShowMob and HideAll, so this restores a notification
        // that a window hid.
        if (panel.enabled && Mimenia.SDK.Player.Active.IsCurrent())
        {
            panel.gameObject.SetActive(true);
            if (currentMob != null)
            {
                // Tweens the model over 0.4 seconds from the base scale of 100 through the factors
                // 0.1, 1.1 and 1, which gives a pop-in.
                TweenScaleMulti.Begin(currentMob, 0.4f, Vector3.one * 100, new Vector3[] {
                    Vector3.one * 0.1f,
                Vector3.one * 1.1f,
                Vector3.one});
            }
        }
    }
}
