/*
 * Progress of a gift request; UsersMediator.ApplyGift sets Sent when answering.
 */
namespace Mimenia.SDK.Networking
{
    public enum RequestState
    {
        None,
        Request,
        Sent
    }
}
