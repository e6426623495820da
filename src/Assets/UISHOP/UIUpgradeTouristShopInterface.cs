/*
 * Upgrade window for the tourist shop, with close, tourist, coins, experience and service-time
 * buttons, each hooked to its own handler in Awake before the base window setup. The close button
 * closes the window.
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

public class UIUpgradeTouristShopInterface : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button touristButton;
    [SerializeField] private Button coinsButton;
    [SerializeField] private Button expirienceButton;
    [SerializeField] private Button serviceTimeButton;


    /// <summary>
    /// Listeners are added once per Awake; this class never removes them.
    /// </summary>
    protected override void Awake()
    {
        closeButton.onClick.AddListener(CloseWindow);
        touristButton.onClick.AddListener(AddTourist);
        coinsButton.onClick.AddListener(AddCoins);
        expirienceButton.onClick.AddListener(AddExpirience);
        serviceTimeButton.onClick.AddListener(ReduceServiceTime);

        base.Awake();
    }

    private void CloseWindow()
    {
        Close();
    }

    private void AddTourist()
    {
    }
    private void AddCoins()
    {

    }
    private void AddExpirience()
    {
    }
    private void ReduceServiceTime()
    {
    }


}
