/*
 * Names a kind of change: none, add, change, remove, new gift.
 */
namespace Mimenia.SDK.Networking
{
    public enum ChangeState
    {
        None,
        Add,
        Change,
        Remove,
        NewGift
    }
}
