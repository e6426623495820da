/*
 * Shows the price window for unlocking an area and charges for it. Init opens the window only when
 * the player has reached the area's level; otherwise it shows a floating level message and removes
 * the area highlight when that message hides. On confirm, Payment.Pay charges the area's Price,
 * and on success ExtendStorage sets the area, removes the highlight and closes the window.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System.Collections.Generic;
using UnityEngine;

public class UIExtendAreaInterface : UINeedBuyItemWithPicture {

    public static void Show(Area area) {
        GUIManager.Instance.GetWindow<UIExtendAreaInterface>().Init(area);
    }

    Area _myArea;
    int _minLevel;

    protected void ExtendStorage() {
        _myArea.Set(true, true);
        _myArea.ToggleHighlight(false);
        Close();
    }

    public override void OkButtonClick() {
        Payment.Pay(needs, StatisticTag.BUY, ExtendStorage, null, AreaManager.instance.gameObject);
    }

    IList<Item> needs;

    void Init(Area area) {
        _myArea = area;
        _minLevel = _myArea.Level;
        if (Mimenia.SDK.Player.Current.level >= _minLevel) {
            if (!IsOpened) {
                Open();
            }
            needs = _myArea.Price;
            SetItems(needs, StatisticTag.BUY, AreaManager.instance.gameObject);
        } else {
            SoaringText.instance.Init(_minLevel);
            SoaringText.instance.hideMessage += instance_hideMessage;
        }
    }

    protected void instance_hideMessage() {
        _myArea.ToggleHighlight(false);
    }

    public override void OnClose() {
        _myArea.ToggleHighlight(false);
        base.OnClose();
    }

    /// <summary>
    /// Locale keys that supply the description and title text shown by the base window.
    /// </summary>
    protected override string LocaleKeyDescription() {
        return "get_area_text";
    }

    protected override string LocaleKeyTitle() {
        return "learn_area";
    }
}
