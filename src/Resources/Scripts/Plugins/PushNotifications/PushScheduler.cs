using Mimenia.SDK.Tools;
using NativePlugin;
using UnityEngine;

namespace Mimenia.SDK.Plugins.PushNotifications
{
    // a service object of the scene: on pause, schedules the local notifications of every entity that sends them; on resume, clears them
    public class PushScheduler : MonoBehaviour
    {
        void OnApplicationPause(bool _paused)
        {
            LocalNotifications.CancelAll();
            if (!_paused || Player.Current == null) return;

            foreach (var entity in Player.Current.Entities.GetEntities())
            {
                var sender = entity as ISender;
                var messages = sender == null ? null : sender.PushMessage();
                if (messages == null) continue;
                foreach (var message in messages)
                {
                    if (message.time > Clocks.time)
                        LocalNotifications.Schedule(message.id, message.time, Language.Get(message.textKey, message.args));
                }
            }
        }
    }
}
