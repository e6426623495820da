/*
 * Holds per-store app settings entered in the inspector and exposes the one matching the running
 * app through static accessors. The match compares each entry's bundle and platform with
 * CurrentBundle. It is cached in a static field once found, and the field accessors return an
 * empty string, or null for the keywords, while nothing matches. The singleton is set by whichever
 * of deserialization or Awake runs first, with a scene search as a fallback on first access.
 * AppLink turns the current platform into a store link for the app.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Config
{
    public class BundleManager : MonoBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>
        /// One entry per bundle identifier and platform pair; with duplicates, List.Find returns
        /// the first.
        /// </summary>
        public List<BundleDataSpecs> bundleList = new List<BundleDataSpecs>();

        [Serializable]
        public class BundleDataSpecs
        {
            [Header("Store")]
            public string bundle;
            public PlatformType platform;
            public string publicMarketKey;
            public string MarketAppID;
            [Header("GoogleADS")]
            public string GoogleAdsID;
            public string GoogleAdUnitId;
            [Tooltip("Ключевые слова через пробел")]
            public string AdsKeywords;
            [Tooltip("Ссылка на группу в FB")][Header("FaceBook")]
            public string ForumLink;
            public string Email;
            public string PostImage;
        }

        //Singleton instance that will be accessed for the game.
        private static BundleManager _instance = null;

        /// <summary>
        /// Cached match for the running app; it stays null after a failed lookup, so the search and
        /// its error log repeat on the next access.
        /// </summary>
        private static BundleDataSpecs _currentBundle;

        public static BundleManager instance
        {
            // Returns null if no BundleManager exists in the scene, which makes currentBundle
            // throw when it dereferences instance.
            get
            {
                //Find by type, because all scripts are on the same gameObject
                if (_instance == null)
                    _instance = FindObjectOfType(typeof(BundleManager)) as BundleManager;
                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        public void OnAfterDeserialize()
        {
            // Lets the singleton be set as soon as the object loads, before Awake; an existing
            // instance is not replaced.
            if (_instance == null)
            {
                _instance = this;
            }
        }

        public void OnBeforeSerialize()
        {
            
        }

        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        void Start()
        {
            // Logs the bundle details only when NativeTools.isLegal is false.
            if (!NativeTools.isLegal)
            {
                Debug.Log(CurrentBundle.fullInfo);
            }
        }
        /// <summary>
        /// Данные о приложении, которое запущено
        /// </summary>
        public static BundleDataSpecs currentBundle
        {
            get
            {
                if (_currentBundle == null)
                {
                    // Both the identifier and the platform must be equal; an entry whose bundle
                    // field is null throws on Equals.
                    _currentBundle =
                        instance.bundleList.Find(
                            b =>
                            b.bundle.Equals(CurrentBundle.identifier) && b.platform.Equals(CurrentBundle.platform));
                    if (_currentBundle == null)
                        Debug.LogError("Bundle setup error!");
                }
                return _currentBundle;
            }
        }

        /// <summary>
        /// Market public key
        /// </summary>
        public static string publicMarketKey
        {
            get
            {
                // Empty string instead of null when no entry matches, so callers can concatenate
                // or display it directly.
                return currentBundle == null ? string.Empty : currentBundle.publicMarketKey;
            }
        }

        /// <summary>
        /// Assigned forum link for access
        /// </summary>
        public static string forumLink
        {
            get
            {
                return currentBundle == null ? string.Empty : currentBundle.ForumLink;
            }
        }

        /// <summary>
        /// Developer email
        /// </summary>
        public static string eMail
        {
            get
            {
                return currentBundle == null ? string.Empty : currentBundle.Email;
            }
        }

        public static string PostImage
        {
            get
            {
                return currentBundle == null ? string.Empty : currentBundle.PostImage;
            }
        }

        /// <summary>
        /// Идентификатор, назначаемый магазином, для просмотра страницы
        /// </summary>
        public static string MarketAppID
        {
            get
            {
                return currentBundle == null ? string.Empty : currentBundle.MarketAppID;
            }
        }

        public static bool isValidID(string bundleID)
        {
            // True when a manager exists and an entry for the running app resolves.
            return instance != null && currentBundle != null;
        }

        public static string GoogleAdsID
        {
            get
            {
                return currentBundle == null ? string.Empty : currentBundle.GoogleAdsID;
            }
        }

        public static string GoogleAdUnitId
        {
            get
            {
                return currentBundle == null ? string.Empty : currentBundle.GoogleAdUnitId;
            }
        }

        /// <summary>
        /// рекламные ключевые слова
        /// </summary>
        public static string[] AdsKeywords
        {
            get
            {
                // Splits on single spaces, so "a b" gives two keywords, while two spaces in a row
                // produce an empty entry.
                return currentBundle == null ? null : currentBundle.AdsKeywords.Split(' ');
            }
        }

        public static string AppLink()
        {
            // Chooses the link scheme for the running platform; WEB returns the configured forum
            // link, IOS uses the configured MarketAppID, and any other platform falls back to the
            // default market scheme with the identifier.
            switch (CurrentBundle.platform)
            {
                case PlatformType.BAZAAR:
                    return "bazaar://details?id=" + CurrentBundle.identifier;
                case PlatformType.AMAZON:
                    return "amzn://apps/android?p=" + CurrentBundle.identifier;
                case PlatformType.WEB:
                    return forumLink;
                case PlatformType.IOS:
                    return "itms-apps://itunes.apple.com/app/id" + MarketAppID;
                default:
                    return "market://details?id=" + CurrentBundle.identifier;
            }
        }
    }
}
