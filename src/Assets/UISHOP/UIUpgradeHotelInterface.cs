/*
 * Hotel upgrade window that hooks its close and upgrade buttons in Awake before the base setup;
 * the close button closes the window.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Networking;

public class UIUpgradeHotelInterface : WindowBase
{

    [SerializeField] private Button closeButton;
    [SerializeField] private Button upgradeButton;


    protected override void Awake()
    {
        closeButton.onClick.AddListener(CloseWindow);
        upgradeButton.onClick.AddListener(UpgradeHotel);

        base.Awake();
    }

    private void CloseWindow()
    {
        Close();
    }

    private void UpgradeHotel()
    {
    }


}
