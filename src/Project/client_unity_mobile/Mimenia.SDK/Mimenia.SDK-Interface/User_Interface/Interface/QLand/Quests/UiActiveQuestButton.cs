/*
 * One button in the active-quest list, bound to a quest order. Setting QuestActionsOrder moves the
 * order-event and global quest-event subscriptions from the old order to the new one. Init picks
 * the done or new marker, then plays the New animation or deactivates the button, depending on
 * whether the quest is visible. Progress events switch between the update and done markers.
 * Completion or claiming plays a Hide animation, and HideAnimEnd makes a puff and calls
 * DisableObject, which clears the order so UIActiveQuest can pick the button again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.UI.Extensions;
using UnityEngine.Events;
using Mimenia.SDK.Items;

public class UiActiveQuestButton : GUIItem
{
    [SerializeField]
    private Image image;
    [SerializeField]
    private Button button;

    [SerializeField]
    private ResourceIndicator indicatorDone;
    [SerializeField]
    private ResourceIndicator indicatorUpdate;
    [SerializeField]
    private GameObject indicatorNew;
    [SerializeField]
    private GameObject shine;

    [SerializeField]
    private Animator anim;

    public UIActiveQuest Owner;

    QuestActionsOrder questActionsOrder;
    public QuestActionsOrder QuestActionsOrder
    {
        get { return questActionsOrder; }
        set
        {
            // Assigning the same order returns early, so handlers are not subscribed twice.
            if (ReferenceEquals(questActionsOrder, value))
                return;

            if(questActionsOrder != null)
            {
                // Unsubscribing before the swap keeps a reused button from reacting to its
                // previous quest.
                questActionsOrder.OnStartEvent -= StateChanged;
                questActionsOrder.OnStopEvent -= Complete;
                CBQuestManager.OnQuestUpdateProgress -= OnQuestUpdated;
                CBQuestManager.OnQuestClaimed -= Complete;
            }
            questActionsOrder = value;
            if (questActionsOrder != null)
            {
                questActionsOrder.OnStartEvent += StateChanged;
                questActionsOrder.OnStopEvent += Complete;
                CBQuestManager.OnQuestUpdateProgress += OnQuestUpdated;
                CBQuestManager.OnQuestClaimed += Complete;
            }
        }
    }

    /// <summary>
    /// isInitialized is set by Init and cleared by DisableObject. isShown records whether the New
    /// animation has played for the current binding.
    /// </summary>
    bool isInitialized;
    bool isShown;

    private bool isClickable
    {
        get { return button.interactable; }
        set { button.interactable = value; }
    }

    public void Init(QuestActionsOrder _questActionsOrder, bool _isNew)
    {
        QuestActionsOrder = _questActionsOrder;
        isInitialized = true;
        isClickable = true;
        HideAllIndicators();

        image.sprite = _questActionsOrder.OwnerQuest.icon;

        // A finished quest shows only the done marker, even when it is also new.
        if (IsComplete())
            ShowDone();
        else if (_isNew)
            ShowNew();

        // An invisible quest keeps its binding but is deactivated. OnEnable plays New later, when
        // StateChanged makes it visible.
        isShown = IsIconVisible();
        if (isShown)
        {
            anim.Play("New");
        }
        else
        {
            anim.Play("Default");
            gameObject.SetActive(false);
        }
    }

    void HideAllIndicators()
    {
        indicatorNew.SetActive(false);
        shine.SetActive(false);
        indicatorDone.gameObject.SetActive(false);
        indicatorUpdate.gameObject.SetActive(false);
    }

    void HideIndicators()
    {
        indicatorUpdate.gameObject.SetActive(false);
        // Clearing the new marker also takes the quest off UIActiveQuest's new list, so later Init
        // calls for it no longer show the marker.
        if (indicatorNew.activeSelf)
        {
            indicatorNew.SetActive(false);
            UIActiveQuest.instance.RemoveFromNew(QuestActionsOrder.OwnerQuest);
        }
    }

    void ShowDone()
    {
        HideIndicators();
        shine.SetActive(true);
        indicatorDone.gameObject.SetActive(true);
        indicatorDone.FinalPulseAnimation();
    }

    void ShowUpdate()
    {
        if (indicatorNew.activeSelf)
        {
            indicatorNew.SetActive(false);
            UIActiveQuest.instance.RemoveFromNew(QuestActionsOrder.OwnerQuest);
        }

        indicatorDone.gameObject.SetActive(false);
        indicatorUpdate.gameObject.SetActive(true);
        indicatorUpdate.FinalPulseAnimation();
    }

    void ShowNew()
    {
        indicatorNew.SetActive(true);
    }

    /// <summary>
    /// The order counts as complete only when every objective of every act is complete. An order
    /// with no acts, or with acts that have no objectives, counts as complete.
    /// </summary>
    bool IsComplete()
    {
        List<QuestActions> acts = QuestActionsOrder.Acts;
        foreach (QuestActions act in acts)
        {
            List<QuestActions.Objective> objectives = act.GetObjectives();
            foreach (QuestActions.Objective ob in objectives)
                if(!ob.IsComplete) return false;
        }

        return true;
    }

    void Awake()
    {
        button.onClick.AddListener(() =>
        {
            // A click after the order was cleared runs Complete. Because IsHiddenQuest treats a
            // null order as hidden, that call disables the button.
            if (QuestActionsOrder == null)
            {
                Complete();
                return;
            }

            HideIndicators();
            QuestsInterface.Show(QuestActionsOrder);
        });
    }


    void OnEnable()
    {
        // When re-enabled after its order was cleared, the button plays Hide, or calls
        // DisableObject at once if HideAnim reports it could not start.
        if(isInitialized && QuestActionsOrder == null)
        {
            if (!HideAnim())
                DisableObject();
            return;
        }

        // The first time a button becomes visible after Init hid it, the New animation plays once.
        if (!isShown)
        {
            isShown = true;
            anim.Play("New");
        }

    }

    void OnDestroy()
    {
        QuestActionsOrder = null;
        CBQuestManager.OnQuestUpdateProgress -= OnQuestUpdated;
    }

    bool IsIconVisible()
    {
        // With no active act there is nothing to show, so the icon is treated as hidden.
        if(QuestActionsOrder.Active == null)
            return false;

        return QuestActionsOrder.Active.IsVisible();
    }

    bool IsHiddenQuest()
    {
        if (QuestActionsOrder == null) return true;
        foreach (QuestActions action in QuestActionsOrder.Acts)
            if (action.IsVisible()) return false;
        return true;
    }

    void StateChanged(QuestActions _questActions)
    {
        gameObject.SetActive(IsIconVisible());
    }

    void OnQuestUpdated(QuestActions _quest, QuestLogic _logic)
    {
        if (QuestActionsOrder == null)
        {
            Debug.LogError("Quest Button ( " + name + " ) is subscribed even though quest does not exists");
            DisableObject();
            return;
        }

        // The progress event is global and reaches every bound button, so progress for another
        // quest is ignored here.
        if (QuestActionsOrder.Active != _quest)
            return;

        if (IsComplete())
            ShowDone();
        else ShowUpdate();
    }

    void Complete(QuestData _questData, List<Item> _items)
    {
        // Claim events are global too; only the button whose order owns the claimed quest
        // completes.
        if (QuestActionsOrder.OwnerQuest == _questData)
            Complete();
    }

    void Complete()
    {
        ShowDone();

        // The hidden state is read before the order is cleared, because IsHiddenQuest treats a
        // null order as hidden.
        bool isHidden = IsHiddenQuest();
        QuestActionsOrder = null;
        isClickable = false;
        // The button is activated so the Hide animation can play. Hidden quests, and a HideAnim
        // that returns false, skip the animation and call DisableObject at once.
        gameObject.SetActive(true);

        if(isHidden || !HideAnim())
            DisableObject();
    }

    public void DisableObject()
    {
        // Removes the global handlers directly, then clearing the order lets the setter remove the
        // remaining handlers for any order still bound.
        CBQuestManager.OnQuestUpdateProgress -= OnQuestUpdated;
        CBQuestManager.OnQuestClaimed -= Complete;
        isInitialized = false;
        isShown = false;
        QuestActionsOrder = null;
        HideAllIndicators();
        gameObject.SetActive(false);
    }

    public bool HideAnim()
    {
        // Returns false without animating when the object is not active in the hierarchy, and
        // callers then call DisableObject themselves.
        if (!gameObject.activeInHierarchy) return false;
        isClickable = false;
        anim.Play("Hide");
        return true;
    }

    public void HideAnimEnd()
    {
        // Converts the button's screen point to a navigation coordinate through the active camera,
        // plays "Puff" there, then frees the button.
        ClickerObjectBase.PlayPuff(GameCamera.instance.ScreenPointToNavCoord(RectTransformUtility.WorldToScreenPoint(HUD.Camera, transform.position), GameCamera.CameraActive), "Puff");
        DisableObject();
    }
}
