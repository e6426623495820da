using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Texts;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Keeps a static registry of enabled receivers so that one language change reaches all of them.
/// </summary>
public abstract class LanguageReciever : MonoBehaviour, __ILanguageReciever
{
    private static readonly List<LanguageReciever> Existing = new List<LanguageReciever>();

    protected virtual void OnEnable()
    {
        Existing.Add(this);
    }

    protected virtual void OnDisable()
    {
        Existing.Remove(this);
    }

    public abstract void ChangedLanguage(LanguageCode _code);

    public static void OnChangedLanguage(LanguageCode _code)
    {
        // Iterates over a copy, so a receiver may enable or disable receivers during its callback.
        foreach (var rec in Existing.ToArray())
        {
            rec.ChangedLanguage(_code);
        }
    }
}
