/*
 * Keeps a TextMesh showing the localized text for a tag. It refreshes when enabled, when the
 * language changes, and when the tag or format arguments are replaced. The target TextMesh is
 * looked up lazily on this object or, failing that, taken as the first one among its children,
 * then cached.
 */
using UnityEngine;

public class TextMeshLocale : LanguageReciever
{
    [SerializeField]
    private string _tag;

    [SerializeField]
    private object[] data;

    private TextMesh _text;

    public string LocaleTag
    {
        get
        {
            return _tag;
        }
    }

    public override void ChangedLanguage(LanguageCode language)
    {
        reWrite();
    }

    void reWrite()
    {
        if (string.IsNullOrEmpty(_tag))
            return;

        if (_text == null)
            _text = GetComponent<TextMesh>();

        if (_text == null)
        {
            TextMesh[] texts = GetComponentsInChildren<TextMesh>();
            if (texts != null && texts.Length > 0)
                _text = texts[0];
        }   

        if (_text != null)
        {
            // Localize or UpdateData called with no extra arguments still stores an empty array,
            // not null, so this formatting branch runs; the localized string must then hold no
            // placeholders, or string.Format throws.
            if (data != null)
                _text.text = string.Format(Language.Get(_tag), data);
            else
                _text.text = Language.Get(_tag);
        }
    }

    public void Localize(string pTag, params object[] data)
    {
        _tag = pTag;
        this.data = data;
        reWrite();
    }

    public void UpdateData(params object[] data)
    {
        this.data = data;
        reWrite();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        reWrite();
    }
}
