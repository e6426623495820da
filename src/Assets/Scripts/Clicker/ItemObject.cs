/*
 * Places a dropped Item in the world as a billboard sprite of its icon. A tap adds the item to the
 * current player's inventory and plays the base collect effect. Objects come from the "ItemObject"
 * prefab in the "clickers" pool when it exists, otherwise from a new GameObject. Every live object
 * is listed in Items, which is saved under "iobj" with positions and rebuilt on load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

[RequireComponent(typeof(Billboard))]
public class ItemObject : ClickerObjectBase, IEventSystemHandler, IClickable
{
    private Item _item;
    public Item Item
    {
        get { return _item; }
        set
        {
            _item = value;
            ApplyItem();
        }
    }
    public SpriteRenderer Sprite;
    /// <summary>
    /// The prefab lookup runs once. CheckedPrefab stops later Create calls from repeating it, even
    /// when no prefab was found.
    /// </summary>
    private static bool CheckedPrefab = false;
    private static ItemObject ClickerPrefab = null;
    private static SpawnPool Pool;
    public static readonly List<ItemObject> Items = new List<ItemObject>();
    public bool IsSaved = true;
    private void ApplyItem()
    {
        if (Sprite == null)
        {
            return;
        }

        Sprite.sprite = _item != null ? _item.Data.icon : null;
    }
    public void OnTap()
    {
        // If AddItem returns false, the object stays in the world and stays clickable.
        if (_item == null || !Player.Current.Items.AddItem(Item, gameObject, StatisticTag.Clicker, ProcessMethod.Gain, DisplayType.Normal))
        {
            return;
        }

        Items.Remove(this);
        // Cleared before OnCollected so a second tap returns early instead of adding the same item
        // again.
        _item = null;
        OnCollected();
    }
    protected override void Reset()
    {
        base.Reset();
        cldr.size = new Vector3(1.0f, 1.0f, 0.0f);
        Sprite = GetComponentInChildren<SpriteRenderer>();
        if (Sprite == null)
        {
            Sprite = gameObject.AddComponent<SpriteRenderer>();
            Sprite.material = Materials.Get(MaterialType.Sprite);
        }
    }
    public static ItemObject Create(Item _item, Vector3 _position)
    {
        if (!CheckedPrefab)
        {
            CheckedPrefab = true;
            if (PoolManager.Pools.ContainsKey("clickers"))
            {
                Pool = PoolManager.Pools["clickers"];
                if (Pool.prefabs.ContainsKey("ItemObject"))
                {
                    ClickerPrefab = Pool.prefabs["ItemObject"].GetComponent<ItemObject>();
                }
            }
        }

        ItemObject clicker;
        if (ClickerPrefab == null)
        {
            clicker = new GameObject(_item.Name).AddComponent<ItemObject>();
            // Reset gives the new object the collider and sprite renderer that the prefab would
            // otherwise supply.
            clicker.Reset();
        }
        else
        {
            clicker = Pool.Spawn(ClickerPrefab.transform).GetComponent<ItemObject>();
        }

        Items.Add(clicker);
        clicker.Item = _item;
        clicker.transform.position = _position;
        return clicker;
    }
    public static void Destroy(ItemObject _object)
    {
        if (ClickerPrefab == null)
        {
            Destroy(_object.gameObject);
        }
        else
        {
            Pool.Despawn(_object.transform);
        }

        // Removing an object that is already gone from Items does nothing.
        Items.Remove(_object);
    }
    private void OnEnable()
    {
        // A pooled spawn re-enables the object, so each reuse replays the base spawn tween.
        OnInit();
    }
    #region Save/Load
    [RuntimeInitializeOnLoadMethod]
    private static void InitSave()
    {
        PlayerData.SerializationSubscribe<JsonArray>("iobj", OnSerialize, OnDeserialize);
    }
    private static JsonArray OnSerialize(Player _player)
    {
        if (Items.Count == 0)
        {
            return null;
        }

        JsonArray data = new JsonArray(Items.Count);
        foreach (ItemObject io in Items)
        {
            if (io.Item == null || !io.IsSaved)
            {
                continue;
            }

            data.Add(new JsonObject
            {
                {"i", io.Item.Serialize()},
                {"p", io.transform.position.SerializeXZ()}
            });
        }

        return data;
    }
    private static void OnDeserialize(Player _player, JsonArray _data)
    {
        // Runs backwards because Destroy also removes the entry from Items.
        for (int i = Items.Count - 1; i >= 0; i--)
        {
            Destroy(Items[i]);
        }

        // Existing objects are cleared even when the data is null or belongs to a player who is
        // not current.
        if (_data == null || !_player.IsCurrent())
        {
            return;
        }

        foreach (JsonObject io in _data)
        {
            Create(new Item(io.Get<JsonObject>("i")), io.Get<JsonObject>("p").DeserializeAsVector3());
        }
    }
    #endregion
}
