/*
 * A serializable craft recipe: the produced item with its count, the component items, a time and a
 * level. ID and Count read and write straight through to Item, so Item must not be null. The
 * ItemData constructor sets the count to 1.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;

namespace Mimenia.SDK
{
    [Serializable]
    public class ItemCraftData
    {
        public Item Item = new Item();
        public List<Item> Components = new List<Item>();
        public int Time;
        public int Level;

        public ItemCraftData()
        {
        }

        public ItemCraftData(ItemData _item)
        {
            Item = new Item(_item, 1);
        }

        public int ID
        {
            get { return Item.id; }
            set { Item.id = value; }
        }

        public int Count
        {
            get { return Item.Count; }
            set { Item.Count = value; }
        }
    }
}
