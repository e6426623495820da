/*
 * An immutable notification holding an id, a text key with format arguments and an absolute Unix
 * time. A time below half of the current clock counts as an offset, so 3600 becomes now + 3600.
 */
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Plugins.PushNotifications
{
    public class Message
    {
        public readonly string id;
        public readonly long time;
        public readonly string textKey;
        public readonly string[] args;

        // pTime: seconds from now, or a Unix time
        public Message(string pId, long pTime, string pTextKey, params string[] pArgs)
        {
            id = pId;
            time = pTime < Clocks.time / 2 ? Clocks.time + pTime : pTime;
            textKey = pTextKey;
            args = pArgs;
        }
    }
}
