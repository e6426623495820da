/*
 * Window that displays a block of text, such as the bundle info passed in by the settings window,
 * and closes when its close button is pressed.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Config;
using UnityEngine;
using UnityEngine.UI;


public class UISystemInfo : WindowBase
{
    [SerializeField]
    private Button closeButton;            // Кнопка закрыть
    [SerializeField]
    private Text infoText;

    protected override void Awake()
    {
        base.Awake();
        closeButton.onClick.AddListener(delegate { Close(false); });                        // Закрываем панель по нажатию
    }

    public void Show(string pInfo)
    {
        Open();
        infoText.text = pInfo;
    }
}
