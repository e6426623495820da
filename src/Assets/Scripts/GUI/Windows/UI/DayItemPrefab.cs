/*
 * Renders one day cell of the daily-bonus list. Show reads that day's reward from
 * UIDailyBonus.Instance, picks gems when the day grants any and coins otherwise, and passes it
 * with the current day index to Init. Init fills the count, the 1-based day label and the
 * highlight states. The last day of the array gets no count, only the label and highlights.
 */
using UnityEngine;
using UnityEngine.UI;

public class DayItemPrefab : ItemPrefab {
    [SerializeField]
    private Image currentDayImage;
    [SerializeField]
    private ImageToggle currentBG;
    [SerializeField]
    private Text dayText;
    [SerializeField]
    private GameObject activePanel;
    
    public int myDay;
    
    private void Init(Mimenia.SDK.Items.Item bonus, int day, int currentDay) {
        countText.text = bonus.Count.ToString();
        dayText.text = string.Format(Language.Get("daily_day"), day + 1);
        // With currentDay 2, days 0 to 2 get the background active but only day 2 shows the
        // current-day marker.
        currentDayImage.enabled = day == currentDay;
        currentBG.Active = day <= currentDay;
    }

    private void Init(int day, int currentDay) {
        dayText.text = string.Format(Language.Get("daily_day"), day + 1);
        currentDayImage.enabled = day == currentDay;
        currentBG.Active = day <= currentDay;
    }

    public bool Active {
        get {
            return activePanel.activeSelf;
        }
        set {
            activePanel.SetActive(value);
        }
    }

    public void Show(int day = 0) {
        Active = true;
        myDay = day;
        if (Active) {
            if (day != UIDailyBonus.Instance.DailyBonus.Length - 1) {
                UIDailyBonus.Bonus bonus = UIDailyBonus.Instance.DailyBonusFind(day);
                Mimenia.SDK.Items.Item item = bonus.Gems > 0 ? new Mimenia.SDK.Items.Item( Mimenia.SDK.Player.Current.Items.Gems.id, bonus.Gems) :
                    new Mimenia.SDK.Items.Item( Mimenia.SDK.Player.Current.Items.Coins.id, bonus.Coins);
                Init(item, day, UIDailyBonus.Instance.CurrentDailyBonus);
            } else {
                Init(day, UIDailyBonus.Instance.CurrentDailyBonus);
            }
        }
    }
}
