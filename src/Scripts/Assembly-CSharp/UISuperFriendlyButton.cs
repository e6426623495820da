/*
 * One step button of the social quest. Init sets both texts from "FB_QUEST_" plus FBType. While
 * UISuperFriendly.QuestStage is below FBType, a clickable button reports FBType to the callback;
 * otherwise the button is hidden and the description and done flag are shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISuperFriendlyButton : MonoBehaviour
{
    public Text buttonText;
    public Button button;
    public int FBType;
    [SerializeField]
    private Text description;
    [SerializeField]
    private Image doneFlag;


    public void Init(Action<int> onClick)
    {
        buttonText.text = Language.Get("FB_QUEST_" + FBType);
        description.text = Language.Get("FB_QUEST_" + FBType);
        // Init runs after every stage change, so old listeners are dropped to avoid duplicate
        // callbacks.
        button.onClick.RemoveAllListeners();
        if (UISuperFriendly.QuestStage < FBType)
        {
            doneFlag.gameObject.SetActive(false);
            description.enabled = false;
            button.gameObject.SetActive(true);
            button.onClick.AddListener(() => onClick(FBType));
        }
        else
        {
            button.gameObject.SetActive(false);
            description.enabled = true;
            doneFlag.gameObject.SetActive(true);
        }
    }
}
