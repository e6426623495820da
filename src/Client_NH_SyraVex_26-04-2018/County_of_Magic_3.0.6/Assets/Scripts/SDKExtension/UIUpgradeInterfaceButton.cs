/*
 * An upgrade entry with an action button. It decides whether this type can be upgraded now, will
 * only become available at a later overall level, or is finished. An upgrade asks for confirmation
 * in a dialog that shows the price. Whether confirmed or cancelled, the upgrade window is queued
 * to reopen, unless reopening is turned off.
 */
using UnityEngine;
using UnityEngine.UI;

using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;


public class UIUpgradeInterfaceButton : UIUpgradeInterfaceItem
{
    [Header("Button")]

    public GameObject UpdateCompleteIcon;

    public Button UpdateButton;
    public GameObject UpdateLevelPanel;
    public Text UpdateLevelText;

    private Image buttonImage;

    /// <summary>
    /// Caches the button's Image, which Init later greys out. Init needs UpdateButton to be
    /// assigned.
    /// </summary>
    private void Awake()
    {
        if (UpdateButton != null)
        {
            buttonImage = UpdateButton.GetComponent<Image>();
        }
    }

    public override void Init(ComponentJobQueueData _job, ComponentJobQueue.UpgradeType _type, bool _showCurrentLevel = false)
    {
        base.Init(_job, _type, _showCurrentLevel);

        var currentLevel = _job.Settings.GetUpgradeLevel();
        var typeLevel = _job.Settings.GetUpgradeLevel(_type);

        // Уровень следующего апгрейда указанного типа
        var typeNextLevel = _job.Settings.GetNextUpgradeLevel(currentLevel, _type);

        // A negative result means this type has no further level, so its current level is used
        // instead.
        if (typeNextLevel < 0)
        {
            typeNextLevel = typeLevel;
        }

        var equalLevels = typeLevel == currentLevel;
        var equalNextLevel = typeLevel == typeNextLevel;

        // Shown when this type is at the overall level, or still has a later level. Example:
        // overall 3, type 2, next 5 gives a greyed button with the level panel showing 5. Overall
        // 3, type 2, no next level gives the complete icon.
        var allowUpdate = equalLevels || !equalNextLevel;

        UpdateButton.onClick.RemoveAllListeners();

        UpdateButton.gameObject.SetActive(allowUpdate);

        if (allowUpdate)
        {
            var price = _job.Settings.GetUpgradePrice();
            // Only a type at the overall level, with a price, can be clicked. Other visible
            // buttons get the grayscale material and stop taking raycasts.
            var canUpgrade = equalLevels && price != null;

            buttonImage.raycastTarget = canUpgrade;
            buttonImage.material = canUpgrade ? null : Materials.Get(MaterialType.Grayscale);

            // Update button
            if (canUpgrade)
            {
                UpdateButton.onClick.AddListener(() =>
                {
                    UIDialog.Show(_job.Entity.EntityData.name.CapitalLocalize(), ("upgrade_" + _type).Localize(), price, new UIDialog.ButtonInfo[]
                    {
                        new UIDialog.ButtonInfo("upgrade".Localize(), () =>
                        {
                            // The window is queued again after the attempt, so it shows the new
                            // state.
                            TryUpdate(_job, _type);

                            GUIManager.Instance.OpenWindowQueued<UIUpgradeInterface>(_job.Entity);
                        }, UIDialog.ButtonType.Blue),
                        new UIDialog.ButtonInfo("cancel".Localize(), () =>
                        {
                            if (!GUIManager.DisableReopenParentWindow)
                            {
                                GUIManager.Instance.OpenWindowQueued<UIUpgradeInterface>(_job.Entity);
                            }
                        }, UIDialog.ButtonType.Red, true)
                    });
                });
            }
        }

        UpdateLevelPanel.SetActive(allowUpdate && !equalLevels);
        UpdateLevelText.text = typeNextLevel.ToString();
        UpdateCompleteIcon.SetActive(!allowUpdate);
    }

    /// <summary>
    /// The entity's view object is passed along with the upgrade type.
    /// </summary>
    private void TryUpdate(ComponentJobQueueData _job, ComponentJobQueue.UpgradeType _type)
    {
        _job.Settings.TryUpgrade(_type, _job.Entity.ViewGameObject);
    }
}
