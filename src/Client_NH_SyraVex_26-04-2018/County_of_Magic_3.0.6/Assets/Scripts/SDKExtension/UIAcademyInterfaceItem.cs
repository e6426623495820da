/*
 * Shows one academy row for a building: its icon, name and next level, the upgrade bonuses it has,
 * and either the upgrade price with a button or a done tick. The panel first gives Data as a
 * ComponentJobQueueData, and on first show ConvertData replaces it with a CachedData. Later shows
 * reuse the same names, level text and price, so changes made after the first show appear only
 * when Data is set again. The button opens UIUpgradeInterface with the academy window as its
 * parent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;


public class UIAcademyInterfaceItem : PooledScrollPanelItem
{
    /// <summary>
    /// Must be assigned, because price icons are resolved through the owner's GetIcon.
    /// </summary>
    public UIAcademyInterface Owner;

    [Header("Images")]

    public Image[] EntityImage;

    [Header("Text")]

    public Text Name;
    public Text Description;
    public Text UpdateLevel;

    [Header("Items")]

    public GUIList UpdateBonuses;
    public GUIList UpdatePrice;
    public Button UpdateButton;

    public GameObject DoneTick;

    /// <summary>
    /// Values worked out once from the job data. Level is the number of upgrades done plus one, so
    /// 0 upgrades shows "1". Description is set only at 0 upgrades and is null otherwise.
    /// </summary>
    private class CachedData
    {
        public ComponentJobQueueData Job;

        public string Name;
        public string Description;
        public Sprite Icon;
        public string Level;

        public List<Item> UpgradePrice;

        public CachedData(ComponentJobQueueData _job)
        {
            Job = _job;

            EntityData data = _job.Entity.EntityData;

            Icon = data.icon;
            Name = data.name.CapitalLocalize();

            int level = _job.Settings.GetUpgradesDone();

            Level = (level + 1).ToString();

            Description = level == 0 ? Language.Get("upgrade_none", Language.Get(data.Category.ToString())) : null;

            // A null price means no further upgrade, which OnShow shows as the done tick.
            UpgradePrice = Job.Settings.GetUpgradePrice();
        }

        public ComponentJobQueueSettings Settings
        {
            get
            {
                return Job.Settings;
            }
        }
    }

    /// <summary>
    /// Works for both kinds of Data, replacing the raw job data with the cached wrapper the first
    /// time.
    /// </summary>
    private CachedData ConvertData()
    {
        if (Data is CachedData)
        {
            return (CachedData)Data;
        }
        else
        {
            Data = new CachedData((ComponentJobQueueData)Data);

            return (CachedData)Data;
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        var data = ConvertData();

        // Update button
        UpdateButton.onClick.RemoveAllListeners();
        UpdateButton.onClick.AddListener(() =>
        {
            GUIManager.Instance.GetWindow<UIUpgradeInterface>().Open(data.Job.Entity, GUIManager.Instance.GetWindow<UIAcademyInterface>());
        });

        // Entity image
        for (int i = EntityImage.Length - 1; i >= 0; --i)
        {
            EntityImage[i].sprite = data.Icon;
        }

        // Texts
        Name.text = data.Name;
        UpdateLevel.text = data.Level;

        // Current state
        UpdateBonuses.Clear();

        // The index of each upgrade setting is its UpgradeType. Only types with a level above 0
        // are listed, and they show their current bonus rather than a preview.
        for (int i = 0; i < data.Settings.UpgradeSettings.Length; ++i)
        {
            var type = (ComponentJobQueue.UpgradeType)i;
            var level = data.Settings.GetUpgradeLevel(type);

            if (level > 0)
            {
                UpdateBonuses.GetItem<UIUpgradeInterfaceItem>().Init(data.Job, type, true);
            }
        }

        // Description
        Description.enabled = data.Description != null;

        if (Description.enabled)
        {
            Description.text = data.Description;
        }

        // Next state
        var updatePrice = data.UpgradePrice;
        var allowUpgrade = updatePrice != null;

        DoneTick.SetActive(!allowUpgrade);
        UpdateButton.gameObject.SetActive(allowUpgrade);

        if (allowUpgrade)
        {
            // Update price
            UpdatePrice.Clear();

            foreach (var price in updatePrice)
            {
                // A cost the player cannot pay is tinted with ItemPrefab.BadColor.
                var color = Player.Current.Items.CanRemoveItem(price) ? Color.white : ItemPrefab.BadColor;

                UpdatePrice.GetItem<ItemPrefab>().Init(Owner.GetIcon(price.Data), color, price.Count.ToString());
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();

        // Clears listeners so a hidden row cannot open the upgrade window for a building it no
        // longer shows.
        UpdateButton.onClick.RemoveAllListeners();
    }
}
