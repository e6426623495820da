/*
 * Declares ChangedLanguage, which takes a LanguageCode, for implementers.
 */
namespace Mimenia.SDK.Texts
{
    public interface __ILanguageReciever
    {
        void ChangedLanguage(LanguageCode _code);
    }
}
