/*
 * Keeps a static list of open elements and static open and close events for each derived type T.
 * Subclasses update the list with AddOpened and AddClosed and raise the events with CallOpened and
 * CallClosed.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine;

public class GUIElement<T> : MonoBehaviour where T : GUIElement<T>
{
    public static List<T> Opened = new List<T>();

    public static event Action<T> OnOpened;
    public static event Action<T> OnClosed;

    public static TElement GetElement<TElement>() where TElement : T
    {
        foreach (T element in Opened)
        {
            if (element is TElement)
                return (TElement)element;
        }
        // Falls back to searching the GUI manager's children, inactive ones included, or the whole
        // scene when there is no manager.
        return GUIManager.Instance != null ? GUIManager.Instance.GetComponentInChildren<TElement>(true) : FindObjectOfType<TElement>();
    }

    protected void AddOpened()
    {
        if (!Opened.Contains((T)this))
            Opened.Add((T)this);
    }

    protected void CallOpened()
    {
        if (OnOpened != null)
            OnOpened((T)this);
    }

    protected void AddClosed()
    {
        Opened.Remove((T)this);
    }

    protected void CallClosed()
    {
        if (OnClosed != null)
            OnClosed((T)this);
    }
}
