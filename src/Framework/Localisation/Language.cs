/*
 * Loads per-language key/value tables from Resources on first use, caches them in a static
 * dictionary and looks texts up by key. Get tries the current language, then English, then returns
 * the key itself. The current language is read from PlayerPrefs on every access and falls back to
 * EN when it is unset or unparsable. SwitchLanguage stores the new code and then notifies
 * LanguageReciever.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// texts per language: Resources/Languages/<code>.txt, one "key=value" a line, "\n" for a line break
public static class Language
{
    private const string PrefsKey = "language";
    private static readonly Dictionary<LanguageCode, Dictionary<string, string>> tables = new Dictionary<LanguageCode, Dictionary<string, string>>();

    public static LanguageCode CurrentLanguage
    {
        get
        {
            LanguageCode _saved;
            return Enum.TryParse(PlayerPrefs.GetString(PrefsKey, string.Empty), out _saved) ? _saved : LanguageCode.EN;
        }
    }

    public static void SwitchLanguage(LanguageCode _code)
    {
        PlayerPrefs.SetString(PrefsKey, _code.ToString());
        LanguageReciever.OnChangedLanguage(_code);
    }

    public static string Get(string _key)
    {
        string _text;
        if (string.IsNullOrEmpty(_key))
            return _key;
        if (Table(CurrentLanguage).TryGetValue(_key, out _text) || Table(LanguageCode.EN).TryGetValue(_key, out _text))
            return _text;
        return _key;
    }

    public static string Get(string _key, params object[] _args)
    {
        string _text = Get(_key);
        // Formats only when arguments are given, so a text holding braces but used without
        // arguments is returned as is.
        return _args != null && _args.Length > 0 ? string.Format(_text, _args) : _text;
    }

    private static Dictionary<string, string> Table(LanguageCode _code)
    {
        Dictionary<string, string> _table;
        if (tables.TryGetValue(_code, out _table))
            return _table;
        _table = new Dictionary<string, string>();
        TextAsset _asset = Resources.Load<TextAsset>("Languages/" + _code);
        // A missing asset gives an empty table that is not cached, so Resources.Load is tried
        // again on the next lookup.
        if (_asset == null)
            return _table;
        tables[_code] = _table;
        foreach (string _line in _asset.text.Split('\n'))
        {
            int _split = _line.IndexOf('=');
            // Lines with no '=' or an empty key are skipped; a repeated key keeps its last value.
            if (_split > 0)
                _table[_line.Substring(0, _split).Trim()] = _line.Substring(_split + 1).Trim().Replace("\\n", "\n");
        }
        return _table;
    }
}
