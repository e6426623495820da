/*
 * Defines four repair windows that share one flow. A static Show fetches the window of that type
 * from GUIManager. Set stores an upgrade callback and draws the required items through the
 * inherited SetItems, which also opens the window. Clicking OK runs the callback and then closes
 * the window. The classes differ only in the locale keys they return for the title and
 * description.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIRepairRailway : UINeedBuyItemWithPicture
{
    /// <summary>
    /// Replaced on every Set, so a callback from an earlier display never carries over to the next
    /// one.
    /// </summary>
    private Action _onUpgrade;

    public static void Show(IList<Item> items, Action onUpgrade, StatisticTag pTag, GameObject pObj)
    {
        // Show does not open the window directly; the inherited SetItems opens it when it is
        // closed.
        GUIManager.Instance.GetWindow<UIRepairRailway>().Set(items, onUpgrade, pTag, pObj);
    }

    private void Set(IList<Item> items, Action onUpgrade, StatisticTag pTag, GameObject pObj)
    {
        _onUpgrade = onUpgrade;

        // The callback is stored before drawing, so it is already in place by the time the window
        // opens.
        SetItems(items, pTag, pObj);
    }

    /// <summary>
    /// Bound to the OK button by UINeedItem.OnOpen. The callback runs before Close, so it runs
    /// while the window is still open.
    /// </summary>
    public override void OkButtonClick()
    {
        if (_onUpgrade != null) _onUpgrade();
        Close();
    }

    /// <summary>
    /// These keys are passed to Language.Get only where the base class's title and description code
    /// uses them.
    /// </summary>
    protected override string LocaleKeyDescription()
    {
        return "repair_train_text";
    }

    protected override string LocaleKeyTitle()
    {
        return "repair_train";
    }
}

/// <summary>
/// Follows the same flow as UIRepairRailway, with festival locale keys.
/// </summary>
public class UIRepairFestival : UINeedBuyItemWithPicture
{
    private Action _onUpgrade;

    public static void Show(IList<Item> items, Action onUpgrade, StatisticTag pTag, GameObject pObj)
    {
        GUIManager.Instance.GetWindow<UIRepairFestival>().Set(items, onUpgrade, pTag, pObj);
    }

    private void Set(IList<Item> items, Action onUpgrade, StatisticTag pTag, GameObject pObj)
    {
        _onUpgrade = onUpgrade;

        SetItems(items, pTag, pObj);
    }

    public override void OkButtonClick()
    {
        if (_onUpgrade != null) _onUpgrade();
        Close();
    }

    protected override string LocaleKeyDescription()
    {
        return "repair_festival_text";
    }

    protected override string LocaleKeyTitle()
    {
        return "repair_festival";
    }
}

/// <summary>
/// Follows the same flow as UIRepairRailway, with delivery locale keys.
/// </summary>
public class UIRepairDelivery : UINeedBuyItemWithPicture
{
    private Action _onUpgrade;

    public static void Show(IList<Item> items, Action onUpgrade, StatisticTag pTag, GameObject pObj)
    {
        GUIManager.Instance.GetWindow<UIRepairDelivery>().Set(items, onUpgrade, pTag, pObj);
    }

    private void Set(IList<Item> items, Action onUpgrade, StatisticTag pTag, GameObject pObj)
    {
        _onUpgrade = onUpgrade;

        SetItems(items, pTag, pObj);
    }

    public override void OkButtonClick()
    {
        if (_onUpgrade != null) _onUpgrade();
        Close();
    }

    protected override string LocaleKeyDescription()
    {
        return "repair_delivery_text";
    }

    protected override string LocaleKeyTitle()
    {
        return "repair_delivery";
    }
}

/// <summary>
/// Follows the same flow as UIRepairRailway, with ship locale keys.
/// </summary>
public class UIRepairShip : UINeedBuyItemWithPicture
{
    private Action _onUpgrade;

    public static void Show(IList<Item> items, Action onUpgrade, StatisticTag pTag, GameObject pObj)
    {
        GUIManager.Instance.GetWindow<UIRepairShip>().Set(items, onUpgrade, pTag, pObj);
    }

    private void Set(IList<Item> items, Action onUpgrade, StatisticTag pTag, GameObject pObj)
    {
        _onUpgrade = onUpgrade;

        SetItems(items, pTag, pObj);
    }

    public override void OkButtonClick()
    {
        if (_onUpgrade != null) _onUpgrade();
        Close();
    }

    protected override string LocaleKeyDescription()
    {
        return "repair_ship_text";
    }

    protected override string LocaleKeyTitle()
    {
        return "repair_ship";
    }
}
