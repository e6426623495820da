namespace Mimenia.SDK.IAP
{
    // the badge index in UIBank.badges
    public enum bankPromoIcons : byte
    {
        NONE,
        BEST,
        HIT,
        HOT,
        NEW
    }
}
