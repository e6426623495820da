/*
 * Entry point for unlocking a large area. Show hands an area whose unlock is already under way to
 * a progress window, unless DoUnlock finishes it at once. Any other area goes to Init, which opens
 * this confirmation window only when the player's level, the area's EnabledForOpen flag and
 * CheckUnlockable all allow it. Confirming calls DoUnlock on the area, clears its highlight and
 * closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

public class UIExtendBigAreaInterface : UINeedBuyItem {
    
    string tittleTag = "extend_farm";
    string questionTag = "buy_area_question";

    [SerializeField]
    Text title;
    [SerializeField]
    Text question;

    Area _myArea;
    int _minLevel;

    public static void Show(Area area) {
        if (area.UnlockFinishTime > 0) {
            if (area.DoUnlock()) {
                return;
            }

            GUIManager.Instance.GetWindow<UIProgressInterface>().Open(area.UnlockFinishTime, area.UnlockTime, Language.Get("area"), 
                () => {
                    area.SpeedUp();
                    WindowBase.Close<UIProgressInterface>();
                }, 
                () => {
                    // The speed-up is charged only when some non-default area is already unlocked
                    // or some area's unlock time has passed; otherwise it costs 0.
                    return AreaManager.instance.Areas.Contains(x=>x.Unlocked && !x.UnlockedByDefault) || 
                           AreaManager.instance.Areas.Contains(x=>x.UnlockFinishTime > 0 && x.UnlockFinishTime < Mimenia.SDK.Tools.Clocks.time) 
                        ? GamePricing.SpeedUpPrice(area.UnlockFinishTime) : 0;
                });
        } else {
            GUIManager.Instance.GetWindow<UIExtendBigAreaInterface>().Init(area);
        }
    }

    public override void OkButtonClick() {
        _myArea.DoUnlock();
        _myArea.ToggleHighlight(false);
        Close();
    }

    IList<Item> needs;
    
    void Init(Area area) {
        _myArea = area;
        _minLevel = _myArea.Level;
        if (Mimenia.SDK.Player.Current.level >= _minLevel) {
            // For an area that is not enabled for opening, the player is sent to a neighbour that
            // is: a message shows, that area is activated and the camera moves to it, while this
            // window stays closed. If no neighbour qualifies, nothing happens.
            if(!area.EnabledForOpen) {
                var prevArea = area.Neighbours.Find(x=>x.EnabledForOpen);
                if (prevArea != null) {
                    SoaringText.instance.Init(Language.Get("buy_prev_area"));
                    AreaManager.instance.Activate(prevArea.Index);
                    GameCamera.instance.Show(prevArea.transform.position);
                }
                return;
            } else if(!area.CheckUnlockable()) {
                return;
            }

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

    public override void OnOpen() {
        base.OnOpen();
        title.text = tittleTag.Localize();
        question.text = questionTag.Localize();
    }

    public override void OnClose() {
        _myArea.ToggleHighlight(false);
        base.OnClose();
    }
}
