/*
 * Keeps one dimming backdrop just under the topmost open window that wants it, and passes clicks
 * on it to MapClick as screen positions. Closing re-picks the last opened window without
 * HideDarkBack, and hides the backdrop when none is left.
 */
using System;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;

public class WindowBackground : MonoBehaviour, IPointerClickHandler
{
    public static WindowBackground Instance { get; private set; }

    public event Action<Vector2> MapClick;

    void Awake()
    {
        Instance = this;
    }

    public static void Show(bool _show, WindowBase _window)
    {
        if (Instance == null)
            return;
        if (!_show)
        {
            _window = WindowBase.Opened.FindLast(t => (t.Settings & WindowSettings.HideDarkBack) == 0);
            if (_window == null)
            {
                Instance.gameObject.SetActive(false);
                return;
            }
        }
        Instance.gameObject.SetActive(true);
        if (Instance.transform.parent == _window.transform.parent)
        {
            int index = _window.transform.GetSiblingIndex();
            // GetSiblingIndex counts the backdrop itself, so a window at 4 with the backdrop at 2
            // gives 3, leaving the backdrop directly beneath it.
            Instance.transform.SetSiblingIndex(Instance.transform.GetSiblingIndex() < index ? index - 1 : index);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (MapClick != null)
            MapClick(eventData.position);
    }
}
