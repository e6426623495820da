/*
 * Exposes the build's identity (version, bundle id, product name, store platform). Also assembles
 * a multi-line diagnostic report that combines device hardware, languages, install source,
 * identifiers and in-app purchase totals.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.Purchasing;
using Mimenia.SDK.Tools;
using Mimenia.SDK.IAP;
using Mimenia.SDK.SocialPlatforms;

namespace Mimenia.SDK.Config
{
    public static class CurrentBundle
    {
        /// <summary>
        /// Build revision shown in the report's bundle line. It stays 0 until something assigns it.
        /// </summary>
        public static int revision = 0;

        public static string version { get { return Application.version; } }
        public static string identifier { get { return Application.identifier; } }
        public static string name { get { return Application.productName; } }
        public static string fullInfo
        {
            get
            {
                string str = string.Empty;
                foreach (string tag in Application.GetBuildTags())
                {
                    str += tag + ";";
                }

                // Placeholders are numbered by argument position, not by their order in the text,
                // so a new argument needs its own matching index. The social id prints as "n/c"
                // when it is empty.
                return string.Format(
                    "device: {0} {1} {2} proc: {11} \r\n" +
                    "lang: device:{12} game:{18}\r\n" +
                    "memory: base {3} video {4} \r\n" +
                    "proc: {6} MHz os: {5}\r\n" +
                    "bundle: {8} v.{14}({22}) for {21} u{13}\r\n" +
                    "inst: {9} - {10}\r\n" +
                    "UDID: {23} \r\n" +
                    "IMEI: {16}  \r\n" +
                    "FBID: {17} IAP: amo: {19} pcs:{20}\r\n",
                    SystemInfo.deviceModel,
                    SystemInfo.deviceName,
                    SystemInfo.deviceType,
                    SystemInfo.systemMemorySize,
                    SystemInfo.graphicsMemorySize,
                    SystemInfo.operatingSystem,
                    SystemInfo.processorFrequency,
                    Application.buildGUID,
                    identifier,
                    Application.installerName,
                    Application.installMode,
                    SystemInfo.processorType,
                    Application.systemLanguage,
                    Application.unityVersion,
                    Application.version,
                    str,
                    NativeTools.IMEI,
                    string.IsNullOrEmpty(SocialManager.id) ? "n/c" : SocialManager.id,
                    Language.CurrentLanguage,
                    BankBundles.BuySum,
                    BankBundles.BuyCount,
                    platform,
                    revision,
                    SystemInfo.deviceUniqueIdentifier);
            }
        }

        private static PlatformType _platform;
        public static PlatformType platform
        {
            get
            {
                // Undefined counts as not yet resolved. On first read the store comes from the
                // Unity purchasing module, whose appStore enum is cast to PlatformType by numeric
                // value, and the result is cached. Setting a value other than Undefined overrides
                // this lookup.
                if (_platform == PlatformType.Undefined)
                {
                    var module = StandardPurchasingModule.Instance();
                    _platform = (PlatformType)module.appStore;
                }
                return _platform;
            }
            set
            {
                _platform = value;
            }
        }
    }
}
