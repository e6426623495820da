/*
 * Upgrade window for one building: it shows the building's name, a description, its level, and one
 * entry for each upgrade type that has a setting. When opened with a parent window, it listens for
 * its own close. A short moment later it reopens that parent with the same entity, unless another
 * window is open or reopening is turned off. The two Open overloads only succeed for entities
 * whose job queue allows upgrades.
 */
using UnityEngine;
using UnityEngine.UI;

using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;


public class UIUpgradeInterface : WindowBase
{
    [Tooltip("Имя сущности")]
    public Text Name;

    [Tooltip("Описание улучшений")]
    public Text Description;

    [Tooltip("Текущий уровень улучшений")]
    public Text UpdateLevel;

    [Tooltip("Список имеющихся улучшений")]
    public GUIList UpdateList;

    private EntityBase targetEntity;
    private WindowBase targetWindow;

    /// <summary>
    /// The parent is recorded only when the window opens and a parent is given. Unsubscribing
    /// before subscribing keeps WindowClosed from being attached twice.
    /// </summary>
    public bool Open(EntityBase _entity, WindowBase _window)
    {
        if (Open(_entity))
        {
            if (_window != null)
            {
                targetWindow = _window;
                targetEntity = _entity;

                OnThisClosed -= WindowClosed;
                OnThisClosed += WindowClosed;
            }

            return true;
        }

        return false;
    }

    private void WindowClosed()
    {
        // Runs the check 0.05 seconds later rather than straight away.
        GUIManager.Instance.CallTimeout(WindowClosedCheck, 0.05f);
    }

    private void WindowClosedCheck()
    {
        // Returns while keeping the subscription, so a later close of this window tries again.
        if (GUIManager.Instance.AnyWindowsOpened(true, false))
        {
            return;
        }

        if (GUIManager.DisableReopenParentWindow)
        {
            OnThisClosed -= WindowClosed;
            return;
        }

        // Clears the references after use, so one parent is reopened only once.
        if (targetWindow != null)
        {
            targetWindow.Open(targetEntity);

            targetWindow = null;
            targetEntity = null;
        }

        OnThisClosed -= WindowClosed;
    }


    public override bool Open(EntityBase _entity)
    {
        var job = _entity != null ? _entity.GetData<ComponentJobQueueData>() : null;

        // The && order means base.Open is not called for entities without an upgradable job queue.
        if (job != null && job.Settings.AllowUpgrades && base.Open())
        {
            Init(job);

            return true;
        }

        return false;
    }

    public void Init(ComponentJobQueueData _data)
    {
        var ed = _data.Entity.EntityData;

        Name.text = ed.name.CapitalLocalize();

        var updatePrice = _data.Settings.GetUpgradePrice();

        // A null price means the building is at its last upgrade, so the "upgrade_max" text is
        // shown instead of "upgrade_desc".
        Description.text = Language.Get(updatePrice != null ? "upgrade_desc" : "upgrade_max", ed.Category.ToString().Localize());
        UpdateLevel.text = (_data.Settings.GetUpgradesDone() + 1).ToString();

        UpdateList.Clear();

        for (int i = 0; i < _data.Settings.UpgradeSettings.Length; ++i)
        {
            // The index is the UpgradeType, and types whose setting is exactly 0 get no entry.
            if (_data.Settings.UpgradeSettings[i] == 0f)
            {
                continue;
            }

            var type = (ComponentJobQueue.UpgradeType)i;

            var item = UpdateList.GetItem<UIUpgradeInterfaceItem>();

            item.Init(_data, type);
        }
    }

}
