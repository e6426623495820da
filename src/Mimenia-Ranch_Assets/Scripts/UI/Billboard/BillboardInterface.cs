/*
 * Window for renaming the player's city. Opening it wires the close and OK buttons, and closing it
 * removes all their listeners, so reopening never stacks handlers. Pressing OK sends the input
 * field's text to the player's city billboard entity, closes the window, then records the rename
 * in statistics.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class BillboardInterface : WindowBase
{
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button okButton;
    [SerializeField]
    private InputField inputField;

    public override void OnOpen()
    {
        closeButton.onClick.AddListener(() =>
        {
            Close();
        });
        okButton.onClick.AddListener(RenameCity);
        base.OnOpen();
    }

    public override void OnClose()
    {
        closeButton.onClick.RemoveAllListeners();
        okButton.onClick.RemoveAllListeners();
        base.OnClose();
    }

    void RenameCity()
    {
        var _name = inputField.text;
        Player.Current.Entities.GetEntity<EntityCityBillboard>().SetCityName(_name);
        Close();
        Statistics.CityRenamed();
    }

    internal static void Show()
    {
        var _window = GUIManager.Instance.GetWindow<BillboardInterface>();
        _window.Open();
    }
}
