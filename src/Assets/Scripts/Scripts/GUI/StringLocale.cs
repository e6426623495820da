/*
 * Wraps a localization tag that resolves to text through Language.Get on every read. Implicit
 * conversions let strings and StringLocale values stand in for each other in code, and an
 * extension checks whether a tag is set.
 */
using UnityEngine;
using System;

public class LocaleTagAttribute : PropertyAttribute
{

}

[Serializable]
public class StringLocale
{
    [SerializeField]
    private string tag;

    public StringLocale(string _tag)
    {
        tag = _tag;
    }

    public string Tag
    {
        get
        {
            return tag;
        }
        set
        {
            tag = value;
        }
    }

    public string Text
    {
        get
        {
            return tag != null ? Language.Get(tag) : null;
        }
        // Assigning Text replaces the tag, not a resolved string, so the assigned value is later
        // looked up as a key.
        set
        {
            tag = value;
        }
    }

    public string GetText(params string[] _values)
    {
        return Language.Get(tag, _values);
    }

    /// <summary>
    /// A null StringLocale converts to a null string rather than throwing.
    /// </summary>
    public static implicit operator string(StringLocale _text)
    {
        return _text != null ? _text.Text : null;
    }

    public static implicit operator StringLocale(string _text)
    {
        return new StringLocale(_text);
    }
    public override string ToString()
    {
        return Text;
    }
}

public static class _StringLocale
{
    public static bool IsAssigned(this StringLocale _str)
    {
        // An empty tag counts as unassigned, even though Text would still pass it to Language.Get.
        return _str != null && !string.IsNullOrEmpty(_str.Tag);
    }
}
