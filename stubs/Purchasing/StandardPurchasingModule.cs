// Stand-in for Unity IAP (UnityEngine.Purchasing): reports the store the build is set for (a setting); it sells nothing.
namespace UnityEngine.Purchasing
{
    public enum AppStore { NotSpecified, GooglePlay, AmazonAppStore, AppleAppStore, FacebookStore }

    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public AppStore appStore = AppStore.GooglePlay;
        public static StandardPurchasingModule Instance() { return instance; }
    }
}
