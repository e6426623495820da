namespace Mimenia.SDK.Config
{
    // the first five follow UnityEngine.Purchasing.AppStore, so a store casts to its platform
    public enum PlatformType
    {
        Undefined,
        GOOGLE,
        AMAZON,
        IOS,
        WEB,
        BAZAAR
    }
}
