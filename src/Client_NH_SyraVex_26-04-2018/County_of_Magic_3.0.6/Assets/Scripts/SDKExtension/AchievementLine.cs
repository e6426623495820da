/*
 * Shows one achievement as a row in a pooled scroll list: its title, its description, its progress
 * or a take-reward button, the next rewards, and up to three medals. The list stores an Info as
 * Data, and OnShow passes it to Init, which redraws every widget from the Achievement. Taking a
 * reward claims it and redraws the row. It then calls the CheckDone callback, so the owning window
 * can rebuild. It closes the achievement window once no finished achievement still has an
 * unclaimed reward.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;


public class AchievementLine : GUIItem, IPooledScrollPanelItem
{
    /// <summary>
    /// One image per medal slot; Init indexes these by reward level.
    /// </summary>
    [SerializeField]
    private Image[] medals = new Image[3];

    /// <summary>
    /// Indexes 0 to 2 are the earned medals for each slot, and index 3 is the sprite for an
    /// unearned slot.
    /// </summary>
    [SerializeField]
    private Sprite[] medalsSprite = new Sprite[4];

    [SerializeField]
    private GameObject ActivePanel;

    [SerializeField]
    private Text achievementTitle;

    [SerializeField]
    private Text achievementDescription;

    [SerializeField]
    private Button takeRewardButton;

    [SerializeField]
    private UIValueSlider progressSlider;

    [SerializeField]
    private ItemPrefab rewardGemItem;

    [SerializeField]
    private ItemPrefab rewardExpItem;

    [SerializeField]
    private Text scoreCount;

    [SerializeField]
    private GameObject tick;
    /// <summary>
    /// World position of the row, recorded each time Init runs.
    /// </summary>
    public Vector3 myPos;
    private Achievement myAchieve;
    private Action checkDone;

    /// <summary>
    /// Payload the scroll panel keeps for each row, so a pooled row can be rebuilt in OnShow.
    /// </summary>
    public class Info
    {
        public Achievement Achievement;
        public Action CheckDone;

        public Info()
        { }

        public Info(Achievement _achievement, Action _checkDone)
        {
            Achievement = _achievement;
            CheckDone = _checkDone;
        }
    }

    private Info data;

    /// <summary>
    /// Must run before the reward button is pressed, because TakeRewards uses the achievement and
    /// callback stored here.
    /// </summary>
    public void Init(Achievement achieve, Action checkDone)
    {
        myPos = this.transform.position;
        this.checkDone = checkDone;
        myAchieve = achieve;
        achievementTitle.text = achieve.name.Localize();
        // If the localized text has a placeholder that string.Format cannot fill, it throws a
        // FormatException, and the catch shows the raw text instead.
        try
        {
            achievementDescription.text = string.Format(Language.Get(achieve.name + "_info"), achieve.maxProgress);
        }
        catch
        {
            achievementDescription.text = Language.Get(achieve.name + "_info");
        }

        int progress = achieve.progress;
        int max = achieve.maxProgress;

        tick.SetActive(false);

        if (achieve.RewardDone)
        {
            // A fully claimed achievement hides the reward preview, slider and button, and shows
            // only the tick.
            rewardGemItem.transform.parent.gameObject.SetActive(false);
            progressSlider.gameObject.SetActive(false);
            tick.SetActive(true);
            takeRewardButton.gameObject.SetActive(false);
        }
        else
        {
            rewardGemItem.transform.parent.gameObject.SetActive(true);
            // The reward preview is taken from the entry in levels at the current level, together
            // with an experience item built from that level's ExpReward.
            var Item = myAchieve.levels[achieve.level].reward;
            var expReward = new Item(Player.Current.Items.Experience.Data, myAchieve.levels[achieve.level].ExpReward);

            rewardGemItem.Init(Item.id, Item.Count.ToString());
            rewardExpItem.Init(expReward.id, expReward.Count.ToString());
            if (progress >= max)
            {
                // Some quests become active only for current player

                if (Player.Active.IsCurrent())
                {
                    progressSlider.gameObject.SetActive(false);
                    takeRewardButton.gameObject.SetActive(true);
                }
                else
                {
                    // Another player's finished achievement shows a full bar (max/max) rather than
                    // a claim button.
                    takeRewardButton.gameObject.SetActive(false);
                    scoreCount.text = max + "/" + max;
                    progressSlider.SetWithoutAnimation(max, max);
                    progressSlider.gameObject.SetActive(true);
                }
            }
            else
            {
                scoreCount.text = progress + "/" + max;
                progressSlider.SetWithoutAnimation(progress, max);
                progressSlider.gameObject.SetActive(true);
                takeRewardButton.gameObject.SetActive(false);
            }
        }

        // Resets every slot to the unearned sprite first, then fills the earned ones. Example: at
        // level 2, not fully claimed, slots 0 and 1 get sprites 0 and 1, and slot 2 stays on
        // sprite 3.
        foreach (var medallion in medals)
        {
            medallion.sprite = medalsSprite[3];
        }

        for (int i = 0; i < (achieve.RewardDone ? achieve.levels.Count : achieve.level); i++)
        {
            medals[i].sprite = medalsSprite[i];
        }
    }

    private void TakeRewards()
    {
        // Claims the reward, then calls Init again so this row shows the new level before the
        // callback lets the owner refresh.
        myAchieve.GetReward();
        Init(myAchieve, checkDone);
        checkDone();

        // Looks for any achievement that is done but not yet claimed, so the window stays open
        // while more rewards are waiting.
        var reward = AchievementManager.Instance.Achivements.Find(x => x.done && !x.RewardDone);

        if (reward == null)
        {
            UIAchievementInterface.Close<UIAchievementInterface>();
        }
    }

    private void OnEnable()
    {
        // The listener is added on enable and all listeners are cleared on disable, so a reused
        // pooled row never holds more than one handler.
        takeRewardButton.onClick.AddListener(TakeRewards);
    }

    private void OnDisable()
    {
        takeRewardButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// The setter casts to Info, so any other non-null type throws InvalidCastException.
    /// </summary>
    public object Data
    {
        get
        {
            return data;
        }
        set
        {
            data = (Info)value;
        }
    }

    public void OnShow()
    {
        // A row that was never given Data keeps whatever it showed before.
        if (Data == null)
        {
            return;
        }

        Init(data.Achievement, data.CheckDone);
    }

    public void OnHide()
    {

    }

    /// <summary>
    /// These explicit interface members pass the component's own gameObject and transform to the
    /// pooled panel.
    /// </summary>
    GameObject IPooledScrollPanelItem.gameObject
    {
        get
        {
            return gameObject;
        }
    }

    Transform IPooledScrollPanelItem.transform
    {
        get
        {
            return transform;
        }
    }
}
