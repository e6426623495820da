/*
 * Confirm/cancel panel for road editing that also shows the current price. Unlike the confirmation
 * dialog, it does not close itself; closing is left to the callbacks.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIRoadEditInterface : WindowBase
{
    public Button CancelButton;
    public Button ConfirmButton;
    public Text PaymentText;

    public void Init(UnityEngine.Events.UnityAction onConfirm, UnityEngine.Events.UnityAction onCancel)
    {
        ConfirmButton.onClick.RemoveAllListeners();
        ConfirmButton.onClick.AddListener(onConfirm);
        CancelButton.onClick.RemoveAllListeners();
        CancelButton.onClick.AddListener(onCancel);
    }
    public override void OnOpen()
    {
        base.OnOpen();
        PaymentText.gameObject.SetActive(true);
    }

    public override void OnClose()
    {
        PaymentText.gameObject.SetActive(false);
        base.OnClose();
    }

    /// <summary>
    /// Shows the price as a plain integer, for example 30 for three cells at 10 each.
    /// </summary>
    public void UpdateText(int payment)
    {
        PaymentText.text = payment.ToString();
    }
}
