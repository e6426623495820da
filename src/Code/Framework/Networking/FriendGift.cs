/*
 * Fills a friend-gift record from a JSON object. Update copies the entity id, sender and date,
 * maps the state code, then loads items from either an embedded array or a JSON-encoded string;
 * both paths end in LoadItems(JsonArray), which replaces Items.
 */
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Networking
{
    public class FriendGift
    {
        public RequestState State { get; set; }
        public string Id { get; set; }
        public string Sender { get; set; }
        public long Date { get; set; }
        public Item[] Items { get; set; } = null;

        public void Update(JsonObject snp)
        {
            // A null object leaves every property unchanged.
            if (snp == null) return;
            Id = JSONHelper.Get<string>(snp, "entity");
            Sender = JSONHelper.Get<string>(snp, "sender");
            Date = JSONHelper.Get<long>(snp, "date");

            var state = JSONHelper.Get<string>(snp, "state");
            // Only the strings "1" and "2" are recognised; any other value, including a missing
            // one, becomes None.
            switch (state)
            {
                case "1":
                    State = RequestState.Request;
                    break;
                case "2":
                    State = RequestState.Sent;
                    break;
                default:
                    State = RequestState.None;
                    break;
            }

            // When "items" is neither an array nor a non-empty string, Items keeps whatever it
            // held before this call.
            JsonArray itemsJArray = JSONHelper.Get<JsonArray>(snp, "items");
            if (itemsJArray != null)
            {
                LoadItems(itemsJArray);
            }
            else
            {
                string str = JSONHelper.Get<string>(snp, "items");
                if (!string.IsNullOrEmpty(str))
                    LoadItems(str);
            }
        }

        public void LoadItems(JsonArray pData)
        {
            if (pData == null)
                return;
            JsonArray source = pData;
            Items = new Item[source.Count];
            int index = 0;
            // Each element is cast to JsonObject, so a non-object entry throws
            // InvalidCastException; a missing "i" falls back to -1.
            foreach (JsonObject slot in source)
            {
                Items[index] = new Item(JSONHelper.Get<int>(slot, "i", -1), JSONHelper.Get<int>(slot, "c"));
                ++index;
            }
        }

        public void LoadItems(string pData)
        {
            JsonArray pData1 = JsonArray.FromJson(pData);
            LoadItems(pData1);
        }
    }
}
