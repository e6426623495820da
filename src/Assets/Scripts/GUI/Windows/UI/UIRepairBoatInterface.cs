/*
 * A confirm window that lists the items a boat repair needs, or another upgrade shown with custom
 * title and question keys, and runs a caller's callback on confirm. Show opens the window, stores
 * the items and callback, fills needsPrefab and sets the texts. The upgrade button invokes the
 * callback and then the virtual Upgrade, which by default closes the window. Closing removes the
 * listeners and clears the list.
 */
using Mimenia.SDK.Plugins;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIRepairBoatInterface : WindowBase {
    [SerializeField]
    protected Button closeButton;
    [SerializeField]
    protected Button upgradeButton;
    [SerializeField]
    protected GUIList needsPrefab;
    [SerializeField]
    protected Text questionText;
    [SerializeField]
    protected Text titleText;
    protected IList<Item> needs;
    private Action onUpgrade;

    public virtual void Upgrade() {
        Close();
    }

    protected void Init() {
        int index = 0;
        foreach (var need in needs) {
            (needsPrefab.getElement(index, true) as ItemPrefab).Init(need);
            index++;
        }
    }

    public void Set(IList<Item> needs, Action onUpgrade,int currentLevelBoat = -1) {
        // Open runs before onUpgrade is stored, but the button lambda reads the field at click
        // time, so it still sees the callback set here.
        Open();

        this.needs = needs; this.onUpgrade = onUpgrade;
        Init();

        questionText.text = Language.Get("repair_boat_question");
        titleText.text = Language.Get("repair_boat_title");
    }

    void Set(IList<Item> needs, Action onUpgrade, string title, string question) {
        Open();

        this.needs = needs; this.onUpgrade = onUpgrade;
        Init();

        questionText.text = Language.Get(question);
        titleText.text = Language.Get(title);
    }

    public override void OnOpen() {
        closeButton.onClick.AddListener(() => Close());
        upgradeButton.onClick.AddListener(() =>
        {
            onUpgrade?.Invoke();
            Upgrade();
        });
    }

    public override void OnClose() {
        closeButton.onClick.RemoveAllListeners();
        upgradeButton.onClick.RemoveAllListeners();
        needsPrefab.Clear();
    }

    public static void Show(IList<Item> items, Action onUpgrade) {
        GUIManager.Instance.GetWindow<UIRepairBoatInterface>().Set(items, onUpgrade);
    }

    public static void Show(IList<Item> items, Action onUpgrade, string title, string question) {
        GUIManager.Instance.GetWindow<UIRepairBoatInterface>().Set(items, onUpgrade, title, question);
    }
}
