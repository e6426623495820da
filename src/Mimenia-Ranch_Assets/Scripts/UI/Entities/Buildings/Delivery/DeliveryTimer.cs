/*
 * Shows the countdown of a single delivery quest: ShowPanel binds the quest and activates the
 * panel, and UpdateTimer writes the text only for that same quest reference.
 */
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class DeliveryTimer : MonoBehaviour
{
    [SerializeField]
    private Text timerText;

    private CarQuestInfo quest;

    public void ShowPanel(CarQuestInfo _quest)
    {
        quest = _quest;
        gameObject.SetActive(true);
    }

    public void UpdateTimer(CarQuestInfo _quest, long _timeLeft)
    {
        if (_quest == quest)
            timerText.text = Clocks.SecToTime(_timeLeft);
    }
}
