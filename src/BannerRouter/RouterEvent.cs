/*
 * Kinds of user trait BannerRouter stores a string value for.
 */
namespace Mimenia.SDK.BannerRouter
{
    public enum RouterEvent
    {
        GOT_LEVEL,
        SEX,
        BDATE
    }
}
