/*
 * Describes one store offer: price text, item id, level-based amount, bundle-specific tag and
 * promo sticker name.
 */
using System;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.IAP
{
    [Serializable]
    public class VirtualGood
    {
        public float _price;
        public string _tag;
        public string page;

        public bankPromoIcons showBanner;
        [Id(typeof(ItemDatabase))]
        public int id;
        public Expression amountExpression = new Expression("1");

        /// <summary>
        /// Prefers a loaded price string; otherwise it formats the base price and currency, so 4.99
        /// with no currency gives "4.99 $".
        /// </summary>
        public string price { get { return string.IsNullOrEmpty(loadedPrice) ? string.Format("{0} {1}", _price, currency) : loadedPrice; } set { loadedPrice = value; } }
        public string currency { get { return string.IsNullOrEmpty(_currency) ? "$" : _currency; } set { _currency = value; } }
        /// <summary>
        /// Evaluates the formula with L set to the current player's level and truncates the result
        /// to int.
        /// </summary>
        public int amount { get { return (int)amountExpression.Evaluate(new Expression.Arg("L", (float)Player.Current.level)); } }
        /// <summary>
        /// Appends the current bundle identifier after a dot.
        /// </summary>
        public string tag { get { return _tag + "." + Config.CurrentBundle.identifier; } }
        public string icon
        {
            get
            {
                switch (showBanner)
                {
                    case bankPromoIcons.BEST: return "stiker_best";
                    case bankPromoIcons.HIT: return "stiker_hit";
                    case bankPromoIcons.HOT: return "stiker_hot";
                    case bankPromoIcons.NEW: return "stiker_new";
                    // Banners without a sticker give an empty name.
                    default: return string.Empty;
                }
            }
        }
        private string loadedPrice = string.Empty;
        private string _currency = string.Empty;
        /// <summary>
        /// Not saved with the data; its initializer sets it to true.
        /// </summary>
        [NonSerialized]
        public bool canPurchase = true;

    }
}
