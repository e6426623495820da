namespace Mimenia.SDK.Networking
{
    // the declaration order is the order of the values in the request code
    public enum StoreParamName
    {
        USER,
        LVL,
        playerID,
        KEY,
        DATA
    }
}
