namespace Mimenia.SDK.Networking
{
    // 2 (profile URI) and 3 (drop the account) are sent by number
    public enum ServerModeName
    {
        SAVE = 0,
        LOAD = 1,
        GetInfo = 4,
        UserCreate,
        UserInfo,
        UserGift,
        UserLike
    }
}
