/*
 * Yes/no dialog whose question text comes from a language tag. Each button closes the window and
 * then runs the caller's callback.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIConfirmAction : WindowBase
{
    public Button CancelButton;
    public Button ConfirmButton;
    public Text Question;

    public void Init(UnityEngine.Events.UnityAction onConfirm, UnityEngine.Events.UnityAction onCancel = null, string questionTag = "")
    {
        Question.text = Language.Get(questionTag);
        
        // Listeners are cleared first so that a reused window runs only the current callbacks. The
        // close listener is added before the callback, so it runs first.
        ConfirmButton.onClick.RemoveAllListeners();
        ConfirmButton.onClick.AddListener(()=> this.Close(false));
        ConfirmButton.onClick.AddListener(onConfirm);

        CancelButton.onClick.RemoveAllListeners();
        CancelButton.onClick.AddListener(() => this.Close(false));
        CancelButton.onClick.AddListener(onCancel);
    }

    public override void OnOpen()
    {
        base.OnOpen();
        Question.gameObject.SetActive(true);
    }

    public override void OnClose()
    {
        Question.gameObject.SetActive(false);
        base.OnClose();
    }
}
