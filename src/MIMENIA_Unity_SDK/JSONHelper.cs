/*
 * A small JSON reader and writer built on JsonObject, a string-keyed dictionary, and JsonArray, a
 * list. Parse walks the text recursively with one shared index and yields JsonObject, JsonArray,
 * string, bool, null, long or double; any malformed input yields null instead of an exception.
 * Write emits the same shapes from dictionaries, enumerables and primitives. The Get extensions
 * read a key from a parsed object, falling back to a default and converting the stored value
 * through Cast.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

public static class JSONHelper {
    /// <summary>
    /// Returns _default when the object or key is null or the key is absent; otherwise the stored
    /// value goes through Cast with the default.
    /// </summary>
    public static T Get<T>(this JsonObject _object, string _key, T _default) {
        object _value;
        return _object != null && _key != null && _object.TryGetValue(_key, out _value) ? _value.Cast(_default) : _default;
    }

    public static T Get<T>(this JsonObject _object, string _key) {
        return Get(_object, _key, default(T));
    }

    /// <summary>
    /// The variable's current value serves as the default, so a missing key leaves it unchanged.
    /// </summary>
    public static void Get<T>(this JsonObject _object, string _key, ref T _value) {
        _value = Get(_object, _key, _value);
    }

    /// <summary>
    /// A missing key or a null value gives new T() instead; for value types default(T) is never
    /// null, so this behaves like Get.
    /// </summary>
    public static T GetForced<T>(this JsonObject _object, string _key) where T : new() {
        T _value = Get(_object, _key, default(T));
        return _value != null ? _value : new T();
    }

    public static object Parse(string _json) {
        if (string.IsNullOrEmpty(_json)) return null;
        try {
            int _index = 0;
            object _result = ParseValue(_json, ref _index);
            // Only whitespace may follow the value: for "1 2" ParseValue reads 1, Next then finds
            // '2', and the result is null.
            return Next(_json, ref _index, false) == '\0' ? _result : null;
        } catch (Exception) {
            return null;
        }
    }

    public static void Write(StringBuilder _out, object _value) {
        if (_value == null) {
            _out.Append("null");
        } else if (_value is string || _value is char) {
            WriteString(_out, _value.ToString());
        } else if (_value is bool) {
            _out.Append((bool)_value ? "true" : "false");
        } else if (_value is Enum) {
            _out.Append(Convert.ToString(Convert.ChangeType(_value, Enum.GetUnderlyingType(_value.GetType())), CultureInfo.InvariantCulture));
        } else if (_value is DateTime) {
            WriteString(_out, ((DateTime)_value).ToString("o", CultureInfo.InvariantCulture));
        } else if (_value is IDictionary) {
            _out.Append('{');
            bool _first = true;
            foreach (DictionaryEntry _entry in (IDictionary)_value) {
                if (!_first) _out.Append(',');
                _first = false;
                WriteString(_out, _entry.Key.ToString());
                _out.Append(':');
                Write(_out, _entry.Value);
            }
            _out.Append('}');
        } else if (_value is IEnumerable) {
            _out.Append('[');
            bool _first = true;
            foreach (object _element in (IEnumerable)_value) {
                if (!_first) _out.Append(',');
                _first = false;
                Write(_out, _element);
            }
            _out.Append(']');
        } else if (_value is IConvertible) {
            _out.Append(Convert.ToString(_value, CultureInfo.InvariantCulture));
        } else {
            WriteString(_out, _value.ToString());
        }
    }

    private static void WriteString(StringBuilder _out, string _text) {
        _out.Append('"');
        foreach (char _c in _text) {
            switch (_c) {
                case '"': _out.Append("\\\""); break;
                case '\\': _out.Append("\\\\"); break;
                case '\n': _out.Append("\\n"); break;
                case '\r': _out.Append("\\r"); break;
                case '\t': _out.Append("\\t"); break;
                case '\b': _out.Append("\\b"); break;
                case '\f': _out.Append("\\f"); break;
                default:
                    if (_c < ' ') _out.Append("\\u").Append(((int)_c).ToString("x4"));
                    else _out.Append(_c);
                    break;
            }
        }
        _out.Append('"');
    }

    /// <summary>
    /// Skips whitespace and returns '\0' at the end of the text; with _take false it only peeks and
    /// does not advance.
    /// </summary>
    private static char Next(string _s, ref int _i, bool _take = true) {
        while (_i < _s.Length && char.IsWhiteSpace(_s[_i])) _i++;
        if (_i >= _s.Length) return '\0';
        return _take ? _s[_i++] : _s[_i];
    }

    private static object ParseValue(string _s, ref int _i) {
        char _c = Next(_s, ref _i, false);
        if (_c == '{') {
            JsonObject _object = new JsonObject();
            _i++;
            // An empty object returns at once; otherwise each round needs a quoted key, a colon
            // and a value, then ',' to continue or '}' to finish.
            if (Next(_s, ref _i, false) == '}') { _i++; return _object; }
            do {
                // Next consumes the opening quote, so ParseString starts on the first character of
                // the key.
                if (Next(_s, ref _i) != '"') throw new FormatException();
                string _key = ParseString(_s, ref _i);
                if (Next(_s, ref _i) != ':') throw new FormatException();
                _object[_key] = ParseValue(_s, ref _i);
                _c = Next(_s, ref _i);
            } while (_c == ',');
            if (_c != '}') throw new FormatException();
            return _object;
        }
        if (_c == '[') {
            JsonArray _array = new JsonArray();
            _i++;
            if (Next(_s, ref _i, false) == ']') { _i++; return _array; }
            do {
                _array.Add(ParseValue(_s, ref _i));
                _c = Next(_s, ref _i);
            } while (_c == ',');
            if (_c != ']') throw new FormatException();
            return _array;
        }
        if (_c == '"') {
            // Skips the opening quote, matching the object-key path.
            _i++;
            return ParseString(_s, ref _i);
        }
        foreach (string _word in new[] { "true", "false", "null" }) {
            if (string.CompareOrdinal(_s, _i, _word, 0, _word.Length) == 0) {
                _i += _word.Length;
                return _word == "null" ? null : (object)(_word == "true");
            }
        }
        // A number is the run of sign, digit, dot and exponent characters; an unknown token such
        // as abc gives an empty run, double.Parse throws, and Parse returns null.
        int _start = _i;
        while (_i < _s.Length && "+-.eE0123456789".IndexOf(_s[_i]) >= 0) _i++;
        string _number = _s.Substring(_start, _i - _start);
        long _long;
        // "12" becomes long 12, while "1.5" and "1e3" become doubles 1.5 and 1000; an integer too
        // large for long also falls through to double.
        if (_number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(_number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _long))
            return _long;
        return double.Parse(_number, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    private static string ParseString(string _s, ref int _i) {
        StringBuilder _out = new StringBuilder();
        while (true) {
            // Reads up to the first unescaped quote and leaves the index just past it.
            char _c = _s[_i++];
            if (_c == '"') return _out.ToString();
            if (_c != '\\') {
                _out.Append(_c);
                continue;
            }
            _c = _s[_i++];
            switch (_c) {
                case 'n': _out.Append('\n'); break;
                case 'r': _out.Append('\r'); break;
                case 't': _out.Append('\t'); break;
                case 'b': _out.Append('\b'); break;
                case 'f': _out.Append('\f'); break;
                case 'u':
                    // Takes exactly four hex digits as one UTF-16 unit.
                    _out.Append((char)int.Parse(_s.Substring(_i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    _i += 4;
                    break;
                // Other escapes such as \" \\ and \/ yield the escaped character itself.
                default: _out.Append(_c); break;
            }
        }
    }
}
