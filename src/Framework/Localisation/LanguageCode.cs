/// <summary>
/// Each name is also the asset name that Table loads and the value SwitchLanguage stores.
/// </summary>
public enum LanguageCode
{
    RU, EN, DE, FR, ES, IT, PT, JA, KO, ZH, TW
}
