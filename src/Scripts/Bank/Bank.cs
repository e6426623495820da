/*
 * Starts an in-app purchase for a bundle by its tag, and logs an error and stops when the bundle
 * is null.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using PathologicalGames;
using UnityEngine;


public class Bank : MonoBehaviour
{
    public static void Buy(VirtualGood bundle)
    {
        if (bundle == null)
        {
            Debug.LogError("Bundle do not exists");
            return;
        }

        IAPWrapper.Purchase(bundle.tag);
    }
}
