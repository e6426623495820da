/*
 * Base for windows: opening and closing toggle the GameObject's active state, with the inherited
 * GUIElement calls made before the change and after it.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

using Mimenia.SDK;
using Mimenia.SDK.Items;

/// <summary>
/// Базовый класс для всех окон
/// </summary>
public class ScreenBase : GUIElement<ScreenBase>
{
    /// <summary>
    /// Reflects activeSelf only, so an object activated by other means also counts as opened.
    /// </summary>
    public bool IsOpened {
        get {
            return gameObject.activeSelf;
        }
    }

    protected virtual void Awake()
    {
    }

    public virtual void Open()
    {
        AddOpened();
        gameObject.SetActive(true);
        CallOpened();
    }

    public virtual void Close()
    {
        AddClosed();
        gameObject.SetActive(false);
        CallClosed();
    }
}
