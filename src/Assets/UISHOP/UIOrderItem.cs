/*
 * List entry for an order or quest. Set switches between an active and an inactive fold. When
 * active, it fills the name, reward labels and icons and a ready check mark, and it always stores
 * the click callback. The button, wired once in Awake, passes the entry's list index to the latest
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;

public class UIOrderItem : GUIItem
{

    public delegate void EventHandler();


    [SerializeField] private GameObject activeFold;
    [SerializeField] private GameObject inactiveFold;

    [SerializeField] private Text name;

    [SerializeField] private Button button;

    [SerializeField] private Text[] rewardLabels;
    [SerializeField] private Image[] rewardIcons;
    [SerializeField] private GameObject checkMark;

    private System.Action<int> onClick;

    void Awake()
    {
        button.onClick.AddListener(()=> { if (onClick != null) onClick.Invoke(index); });
    }

    public void Set(bool active, string name = "Quest", QuestReward[] rewards = null, System.Action<int> onClick = null, bool ready = false)
    {
        activeFold.SetActive(active);
        inactiveFold.SetActive(!active);

        // Only an active entry is refilled, so an inactive one keeps its earlier name and rewards.
        if (active)
        {
            this.name.text = name;
            GUIManager.SetupRewardList(rewardLabels, rewardIcons, rewards);

            checkMark.SetActive(ready);
        }

        this.onClick = onClick;
    }

    public void SetAnimation(bool active)
    {
        // GetComponentInChildren also finds an Animator on this object itself.
        Animator animator = GetComponentInChildren<Animator>();
        if (animator == null)
        {
            return;
        }
        if (active)
        {
            animator.SetTrigger("Active");
        }
        else
        {
            animator.SetTrigger("Normal");
        }
    }
}
