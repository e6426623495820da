// Stand-in for the device's local-notification service: records what is scheduled (id, fire time, text); nothing is shown.
using System.Collections.Generic;

namespace NativePlugin
{
    public static class LocalNotifications
    {
        public struct Notification
        {
            public string Id;
            public long FireTime;
            public string Text;
        }

        public static readonly List<Notification> Scheduled = new List<Notification>();

        public static void Schedule(string id, long fireTime, string text)
        {
            Scheduled.RemoveAll(n => n.Id == id);
            Scheduled.Add(new Notification { Id = id, FireTime = fireTime, Text = text });
        }

        public static void CancelAll() { Scheduled.Clear(); }
    }
}
