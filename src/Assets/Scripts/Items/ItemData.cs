/*
 * Describes one item entry: its category, descriptions, tag bits, level and quest gates, and a
 * craft recipe. It also holds price and experience values that are scaled at run time without
 * touching the stored base values. Price and experience getters multiply the serialized base by a
 * coefficient, and the setters and Multiply methods overwrite that coefficient. Category settings,
 * tags, producers and the currency rate are read through the ItemDatabase and EntityDatabase
 * singletons, so those must be loaded before these members are used.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine.Serialization;

[Serializable]
public class ItemData : DatabaseEntry
{
    public ItemCategory Category;

    /// <summary>
    /// Not serialized, so it is empty after load until something assigns it; GetDescriptionTag
    /// reads its DefaultDescriptions and needs it set.
    /// </summary>
    [NonSerialized]
    public ItemDatabase.CategorySettings Settings;
    
    /// <summary>
    /// Stored base price. The public BasicPrice setters never change it; they only change
    /// priceKoef.
    /// </summary>
    [UnityEngine.SerializeField, FormerlySerializedAs("BasicPrice")] private int basicPrice;
    [UnityEngine.SerializeField,FormerlySerializedAs("ExpOnUse")] private float expOnUse;

    public ItemDescription[] ItemDescriptions;

    public int TagMask;
    public QuestData QuestRequired;
    public bool Weightless;
    public int Level;
    [UnityEngine.SerializeField] private ItemCraftData recipe;

    /// <summary>
    /// Creates one empty description per default slot, with slot i typed as ItemDescription.Type i,
    /// so ItemDescriptions can be indexed by a type cast to byte.
    /// </summary>
    public ItemData()
    {
        ItemDescriptions = new ItemDescription[ItemDescription.Defaults.Length];
        for (int i = ItemDescriptions.Length-1; i >= 0; i--)
        {
            ItemDescriptions[i] = new ItemDescription((ItemDescription.Type)(byte)i, String.Empty  );
        }
    }
    
    public int SourceBasicPrice
    {
        get { return basicPrice; }
        set { basicPrice = value; }
    }

    public float SourceExpOnUse
    {
        get { return expOnUse; }
        set { expOnUse = value; }
    }

    /// <summary>
    /// Run-time multipliers. They start at 1, so scaled values equal the stored ones until a setter
    /// or Multiply call changes them.
    /// </summary>
    private float priceKoef = 1;
    private float expKoef = 1;

    public float BasicPriceFloat
    {
        get { return basicPrice*priceKoef; }
        // Stores the ratio to the base instead of the value: with basicPrice 40, setting 50 gives
        // priceKoef 1.25, and the getter returns 40 * 1.25 = 50.
        set { priceKoef = value/basicPrice; }
    }

    public int BasicPrice
    {
        get
        {
            // Rounds to nearest: base 10 with koef 1.25 gives 12.5, which Mathf.RoundToInt makes
            // 12 because Unity rounds halves to even.
            return UnityEngine.Mathf.RoundToInt(BasicPriceFloat);
        }
        set { priceKoef = (float)value/basicPrice; }
    }

    public float ExpOnUse
    {
        get
        {
            return expOnUse*expKoef;
        }
        // Like the price, this keeps expOnUse and stores only the ratio, so ExpOnUse reads back
        // the value that was set.
        set { expKoef = value/expOnUse; }
    }

    public int hardPrice
    {
        get
        {
            // Converts to hard currency using the bank currency rate, rounded up: bank BasicPrice
            // 100 and item BasicPrice 250 give 2.5, so 3.
            return UnityEngine.Mathf.CeilToInt(ItemDatabase.instance.SoftToHard*BasicPrice);
        }
    }

    /// <summary>
    /// Replaces the coefficient rather than compounding it: calling MultiplyPrice(2) twice leaves
    /// priceKoef at 2. It also discards any ratio set through the BasicPrice setters.
    /// </summary>
    public void MultiplyPrice(float _koef)
    {
        priceKoef = _koef;
    }

    public void MultiplyExperience(float _koef)
    {
        expKoef = _koef;
    }

    public bool craftable
    {
        // Searches the database's category settings on every read; a category with no settings
        // entry counts as not craftable.
        get
        {
            ItemDatabase.CategorySettings settings = ItemDatabase.instance.categorySettings.Find(e => e.category == Category);
            return settings != null && settings.craftProduct;
        }
    }

    public bool craftUsable
    {
        get
        {
            ItemDatabase.CategorySettings settings = ItemDatabase.instance.categorySettings.Find(e => e.category == Category);
            return settings != null && settings.craftComponent;
        }
    }

    public override System.Collections.Generic.List<UnityEngine.ScriptableObject> ComponentList()
    {
        return null;
    }

    /// <summary>
    /// Builds localized text from the description's cached tag, with the item name as the first
    /// argument. When the entity database lists a producer for this item id, the producer name is
    /// passed as the second argument. The sprite prefers the description's own icon, then the
    /// producer icon, then the item icon.
    /// </summary>
    public static void GetDecription(ItemData _item, ItemDescription _description, out string _text, out UnityEngine.Sprite _sprite)
    {
        string tag = _description.CacheTag(_item);
        var producer = EntityDatabase.instance.GetProducer(_item.id);
        if (producer == null)
        {
            _text = Language.Get(tag, Language.Get(_item.name));
        }
        else
        {
            _text = Language.Get(tag, Language.Get(_item.name), Language.Get(producer.name));
        }
        _sprite = _description.Icon != null ? _description.Icon : producer != null ? producer.icon : _item.icon;
    }

    public static string GetDecription(ItemData _item, ItemDescription _description)
    {
        string text;
        UnityEngine.Sprite sprite;
        ItemData.GetDecription(_item, _description, out text, out sprite);
        return text;
    }

    public void GetDecription(ItemDescription.Type _type, out string _text, out UnityEngine.Sprite _sprite)
    {
        GetDecription(this, ItemDescriptions[(byte)_type], out _text, out _sprite);
    }

    public string GetDecription(ItemDescription.Type _type)
    {
        string text;
        UnityEngine.Sprite sprite;
        ItemData.GetDecription(this, ItemDescriptions[(byte)_type], out text, out sprite);
        return text;
    }

    /// <summary>
    /// Falls back to the category's default text for this slot when the item has no tag of its own,
    /// then puts the item name in place of {0}.
    /// </summary>
    public string GetDescriptionTag(ItemDescription.Type _type)
    {
        byte id = (byte) _type;
        var description = ItemDescriptions[id];
        return (String.IsNullOrEmpty(description.Tag) ? Settings.DefaultDescriptions[id] : description.Tag)
            .Replace("{0}", base.name);
    }

    /// <summary>
    /// Tag positions in ItemDatabase.Tags map to bits of TagMask: a tag at index 3 is tested with 1
    /// &lt;&lt; 3 = 8. A tag not in the list gives false.
    /// </summary>
    public bool GotTag(string _tag)
    {
        int tagIndex = ItemDatabase.instance.Tags.IndexOf(_tag);
        if (tagIndex < 0)
        {
            return false;
        }

        return (TagMask & (1 << tagIndex)) > 0;
    }

    public ItemCraftData Recipe
    {
        // Creates a recipe with Count 1 on first read and always stamps it with this item's id, so
        // the returned recipe's ID matches the item.
        get
        {
            if (recipe == null)
            {
                recipe = new ItemCraftData() {Count = 1};
            }
            recipe.ID = id;
            return recipe;
        }
        set
        {
            recipe = value;
        }
    }

    public ItemCraftData GetRecipe()
    {
        return Recipe;
    }

    /// <summary>
    /// Prefers a recipe for this item from the entity's job queue settings. Otherwise it returns
    /// the raw field, which, unlike Recipe, is not created lazily and can be null.
    /// </summary>
    public ItemCraftData GetRecipe(EntityData _entity)
    {
        Mimenia.SDK.Entities.ComponentJobQueueSettings
            settings = _entity.GetSettings<Mimenia.SDK.Entities.ComponentJobQueueSettings>();
        if (settings == null)
        {
            return recipe;
        }

        ItemCraftData result = settings.RecipeList.Find(t => t.Item.Data == this);
        return result ?? recipe;
    }

    public ItemCraftData GetRecipe(EntityBase _data)
    {
        return GetRecipe(_data.EntityData);
    }

    public ItemCraftData GetRecipe(iComponentData _data)
    {
        return GetRecipe(_data.Entity.EntityData);
    }

    /// <summary>
    /// Checks gates in order. First, the required quest must be complete or active in one of the
    /// player's quest lists. Then the player level must reach Level. Only when checkProducer is set
    /// must a producer or dropper also exist among the entities.
    /// </summary>
    public bool CanBeProduced(global::Mimenia.SDK.Player pPlayer, bool checkProducer = false)
    {
        if (QuestRequired != null)
        {
            bool contain = false;
            foreach (var questlist in pPlayer.Quests.AllQuests)
            {
                if (questlist.IsComplete(QuestRequired) || questlist.GetActive(QuestRequired) != null)
                {
                    contain = true;
                    break;
                }
            }

            if (!contain)
            {
                return false;
            }
        }
        if (Level > pPlayer.level)
        {
            return false;
        }

        if (checkProducer)
        {
            bool completed = false;

            List<EntityData> list = new List<EntityData>();

            if (EntityDatabase.instance.GetProducers(id) != null)
            {
                list.AddRange(EntityDatabase.instance.GetProducers(id));
            }
            list.AddRange(ToolsDropper.GetDroppers(this));
            foreach (EntityData entityData in list)
            {
                // Looks the entity up on Player.Current rather than pPlayer; entities that are
                // still EntityBuilder do not count as producers.
                var entity = global::Mimenia.SDK.Player.Current.Entities.GetEntity(entityData);
                if (entity != null && !(entity is EntityBuilder))
                    completed = true;
            }

            return completed;
        }

        return true;
    }

    /// <summary>
    /// Category is a byte-sized enum, so these convert between the enum, its name and its byte id.
    /// </summary>
    public override string GetCategoryKey() { return Category.ToString(); }
    public override byte GetCategoryID() { return (byte)Category; }
    public override void SetCategory(byte _categoryID) { Category = (ItemCategory)_categoryID; }
}
