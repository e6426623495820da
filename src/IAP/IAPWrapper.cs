/*
 * The static Instance must hold a concrete subclass before Purchase is called, because Purchase
 * forwards the tag to Instance.Buy.
 */
using UnityEngine;

namespace Mimenia.SDK.IAP
{
    public abstract class IAPWrapper : MonoBehaviour
    {
        public static IAPWrapper Instance { get; set; }

        public static void Purchase(string pTag)
        {
            Instance.Buy(pTag);
        }

        public abstract void Buy(string pBundle);
    }
}
