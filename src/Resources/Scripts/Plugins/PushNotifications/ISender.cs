/*
 * Anything that can supply the push notification messages to be scheduled.
 */
namespace Mimenia.SDK.Plugins.PushNotifications
{
    public interface ISender
    {
        Message[] PushMessage();
    }
}
