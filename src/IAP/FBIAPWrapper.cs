using Facebook.Unity.Canvas;
using Facebook.Unity;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// Registers itself as the purchase handler in Start, not Awake.
    /// </summary>
    public class IAPFBWrapper : IAPWrapper
    {
        private void Start()
        {
            Instance = this;
        }
        public override void Buy(string pBundle)
        {
            FB.Canvas.PayWithProductId(pBundle, "purchaseiap", null, null, HandleResult);
        }
        /// <summary>
        /// On success, grants the product locally, then asks Facebook to consume the purchase token
        /// using the current user's access token.
        /// </summary>
        private void HandleResult(IResult result)
        {
            if (result == null)
            {
                Debug.Log("Null Response");
                return;
            }

            // There may be an Error value.  For successful purchases, this
            // will be null.
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogError("FB result : " + result.Error);
            }
            else
            {
                // There may be no purchaseToken in certain circumstances, for
                // example if the user selects the cancel button.
                string productID = result.ResultDictionary["product_id"].ToString();
                string token = result.ResultDictionary["purchase_token"].ToString();
                PlayerItems.purchase(productID);

                // The path looks like "/<token>/consume?access_token=<user token>".
                string consumePath = string.Format("/{0}/consume?access_token={1}", token, AccessToken.CurrentAccessToken.TokenString);

                FB.API(consumePath, HttpMethod.POST, null);
            }

        }
    }
}
