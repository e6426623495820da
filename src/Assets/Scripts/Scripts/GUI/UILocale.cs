/*
 * Keeps a UI Text showing the localized text for a tag. It refreshes when enabled, when the
 * language changes, when LocaleTag is set, and when Localize or UpdateData replace the tag or
 * format arguments. The Text is found lazily on this object, or else taken as the first among its
 * children, and then cached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    public class UILocale : LanguageReciever
    {
        [SerializeField, LocaleTag]
        private string _tag;

        [SerializeField]
        private bool capital;

        [SerializeField]
        private object[] data;

        private Text _text;

        /// <summary>
        /// Setting the tag rewrites at once; an empty tag leaves the current text untouched.
        /// </summary>
        public string LocaleTag {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
                reWrite();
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
                _text = GetComponent<Text>();

            if (_text == null)
            {
                Text[] texts = GetComponentsInChildren<Text>();
                if (texts != null && texts.Length > 0)
                    _text = texts[0];
            }

            if (_text != null)
            {
                // With format arguments, Language.Get output is formatted and the capital flag is
                // ignored. Localize or UpdateData with no extra arguments store an empty array,
                // which also takes this branch.
                if (data != null)
                    _text.text = string.Format(Language.Get(_tag), data);
                else
                    _text.text = capital ? _tag.CapitalLocalize() : _tag.Localize();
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
}
