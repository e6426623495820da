// Stand-in for the Tapjoy SDK (TapjoyUnity): it never connects, so no event fires and no content is ready.
using System;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static event Action OnConnectSuccess, OnConnectFailure;
        public static event Action<string, int> OnGetCurrencyBalanceResponse, OnEarnedCurrency;
        public static event Action<string> OnGetCurrencyBalanceResponseFailure;

        public static bool IsConnected => false;
        public static void SetUserLevel(int level) { }
        public static void GetCurrencyBalance() { }
        public static void SpendCurrency(int amount) { }
    }

    public class TJPlacement
    {
        public static TJPlacement CreatePlacement(string placementName) { return new TJPlacement(); }
        public bool IsContentReady() { return false; }
        public void ShowContent() { }
        public void RequestContent() { }
    }
}
