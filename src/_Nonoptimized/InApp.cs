using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Tools;
#if UNITY_WINRT
using UnityEngine.Store;
#else
using UnityEngine.Purchasing;
#endif
#if UNITY_STORE
#else
using System;
#endif

namespace Mimenia.SDK.IAP
{
    public class BankBundles : MonoBehaviour
    {
        static BankBundles instance;
        public List<VirtualGood> savedList = new List<VirtualGood>();
        public static List<VirtualGood> list
        {
            get { return instance == null ? null : instance.savedList; }
        }

        void Awake()
        {
            instance = this;
        }

        public static VirtualGood getBySKU(string pSKU)
        {
            return list.Find(delegate(VirtualGood obj)
            {
                return obj.tag.Equals(pSKU);
            });
        }

        public static VirtualGood getByTag(string pTag)
        {
            return list.Find(delegate(VirtualGood obj)
            {
                return obj._tag.Equals(pTag);
            });
        }

        public static string[] assets()
        {
            return AssetsList().ToArray();
        }


        public static List<string> AssetsList()
        {
            List<string> assets = new List<string>();
            foreach (VirtualGood obj in list)
            {
                assets.Add(obj.tag);
            }

            return assets;
        }

        public static int BuyCount
        {
            get
            {

                string str = Buyed();
                if (string.IsNullOrEmpty(str)) return 0;
                str = str.Trim().Replace(" ", ",");

                return str.Split(',').Length;

            }
        }
        public static string Buyed()
        {
            return PlayerPrefs.HasKey("byed") ?
                PlayerPrefs.GetString("byed") : string.Empty;
        }
        public static void AddBuy(string sku)
        {
            _buysum = -1;

            string str;
            if (PlayerPrefs.HasKey("byed"))
                str = PlayerPrefs.GetString("byed") + " " + sku;
            else
                str = sku;

            PlayerPrefs.SetString("byed", str);
        }

        static int _buysum = -1;
        public static int BuySum
        {
            get
            {
                if (_buysum < 0)
                {
                    _buysum = 0;
                    string str = Buyed();
                    if (!string.IsNullOrEmpty(str))
                    {
                        var buyedarr = str.Trim().Split(' ');
                        foreach (string buyed in buyedarr)
                        {
                            VirtualGood vg = getBySKU(buyed);
                            if (vg != null)
                                _buysum += Mathf.RoundToInt(vg._price);
                        }
                    }
                }
                return _buysum;
            }
        }
    }
}
