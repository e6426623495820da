/*
 * Generic modal dialog with a title, text, an optional item list and a row of configurable
 * buttons. Static Show opens the window and fills it at once; ShowQueued defers the same call
 * through the GUI queue. Actions flagged CallOnClose run only when the window closes by a path
 * other than its buttons, because every button clears that close action before running its own
 * handler.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class UIDialog : WindowBase
{
    public Text TitleText;
    public Text DialogText;
    public GroupLayoutPool Buttons;
    public GUIList ItemList;

    /// <summary>
    /// Indexed by (int)ButtonType, so it needs an entry for Default (0), Blue (1) and Red (2).
    /// </summary>
    [HideInInspector]
    public Sprite[] ButtonSprites;

    /// <summary>
    /// Collects the callbacks of buttons flagged CallOnClose; OnClose runs it and then clears it.
    /// </summary>
    private System.Action onClose;
    public enum ButtonType
    {
        Default,
        Blue,
        Red
    }

    public struct ButtonInfo
    {
        public string Text;
        public UnityEngine.Events.UnityAction OnPressed;
        public ButtonType Type;
        public bool CallOnClose;

        public ButtonInfo(string _text, UnityEngine.Events.UnityAction _onPressed = null, ButtonType _type = ButtonType.Default, bool _callOnClose = false)
        {
            Text = _text;
            OnPressed = _onPressed;
            Type = _type;
            CallOnClose = _callOnClose;
        }
    }

    private void Init(string _title, string _dialog, IList<Item> _items, params ButtonInfo[] _buttons)
    {
        TitleText.text = _title;
        DialogText.text = _dialog;

        ItemList.Clear();

        // Null items leave the list empty. Each element is assumed to be a ClickableItemPrefab
        // showing the item id and count.
        if (_items != null)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                ClickableItemPrefab item = (ClickableItemPrefab)ItemList.getElement(i);
                item.Init(_items[i].id, _items[i].Count.ToString());
            }
        }

        Buttons.Clear();
        for (int i = 0; i < _buttons.Length; i++)
        {
            Transform element = Buttons.getElement(i);
            UIDialogButton dialogButton = element.GetComponent<UIDialogButton>();
            // Declared inside the loop, so each listener closure captures its own button's info.
            ButtonInfo info = _buttons[i];
            if (info.CallOnClose && info.OnPressed != null)
            {
                onClose += () => info.OnPressed();
            }
            // Listener order matters: clearing onClose first stops the CallOnClose actions from
            // also firing when this button closes the window. Then the button's own action runs,
            // then the window closes.
            dialogButton.Button.onClick.RemoveAllListeners();
            dialogButton.Button.onClick.AddListener(() => onClose = null);
            if (info.OnPressed != null)
            {
                dialogButton.Button.onClick.AddListener(info.OnPressed);
            }
            dialogButton.Button.onClick.AddListener(() => Close(false));
            dialogButton.Image.sprite = ButtonSprites[(int)info.Type];
            dialogButton.Text.text = info.Text;
        }
    }

    public override void OnClose()
    {
        onClose.Execute();
        onClose = null;
    }

    public static void Show(string _title, string _dialog, params ButtonInfo[] _buttons)
    {
        UIDialog inst = GUIManager.Instance.OpenWindow<UIDialog>();
        inst.Init(_title, _dialog, null, _buttons);
    }

    public static void Show(string _title, string _dialog, IList<Item> _items, params ButtonInfo[] _buttons)
    {
        UIDialog inst = GUIManager.Instance.OpenWindow<UIDialog>();
        inst.Init(_title, _dialog, _items, _buttons);
    }

    public static void ShowQueued(string _title, string _dialog, params ButtonInfo[] _buttons)
    {
        GUIManager.Instance.CallInQueue(() =>
        {
            Show(_title, _dialog, _buttons);
        });
    }

    public static void ShowQueued(string _title, string _dialog, IList<Item> _items, params ButtonInfo[] _buttons)
    {
        GUIManager.Instance.CallInQueue(() =>
        {
            Show(_title, _dialog, _items, _buttons);
        });
    }
}
