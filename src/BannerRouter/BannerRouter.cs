using System.Collections.Generic;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.BannerRouter
{
    // user traits for picking banners, and the time a banner was last due
    public static class BannerRouter
    {
        public static readonly Dictionary<RouterEvent, string> events = new Dictionary<RouterEvent, string>();
        public static long timerStart;

        public static void SetEvent(RouterEvent pEvent, string pValue)
        {
            events[pEvent] = pValue;
        }

        public static void ResetTimer()
        {
            timerStart = Clocks.time;
        }
    }
}
