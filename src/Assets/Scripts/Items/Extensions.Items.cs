/*
 * Finds what on the current map yields a given item, and points the camera or the shop at it.
 * GetProducers searches up to six sources chosen by ProducerType flags: owned producer entities,
 * clicker groups, citizens whose quest rewards the item, trains and ports whose requests reward
 * it, and clicker spawn areas. Sources whose view object is null are skipped. GetProducerTypes
 * joins the database's producer list with dropper entities without duplicates. Show prefers the
 * nearest producer on the map and otherwise falls back to the shop page of the first producer
 * type.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

public static partial class Extensions
{
    /// <summary>
    /// Bit flags, so callers can combine sources; Everything sets all six.
    /// </summary>
    [Flags]
    public enum ProducerType
    {
        Entity = 1,
        Clicker = 2,
        NPC = 4,
        Railway = 8,
        Ship = 16,
        SpawnZone = 32,
        Everything = Entity | Clicker | NPC | Railway | Ship | SpawnZone
    }

    // something on the map that gives the item
    public class Producer
    {
        public GameObject Object;
        public ProducerType Type;
    }

    public static List<Producer> GetProducers(this Item _item, ProducerType _types = ProducerType.Everything)
    {
        // A null item gives an empty list, because the ItemData overload returns early.
        return GetProducers(_item != null ? _item.Data : null, _types);
    }

    public static List<Producer> GetProducers(this ItemData _item, ProducerType _types = ProducerType.Everything)
    {
        var _result = new List<Producer>();
        var _player = Player.Current;
        if (_item == null || _player == null)
            return _result;
        // Every owned entity of each producer type counts, except EntityBuilder instances.
        if ((_types & ProducerType.Entity) != 0)
            foreach (EntityData _type in GetProducerTypes(_item))
                foreach (EntityBase _entity in _player.Entities.GetEntities(_type.id))
                    if (!(_entity is EntityBuilder))
                        AddProducer(_result, _entity.ViewGameObject, ProducerType.Entity);
        if ((_types & ProducerType.Clicker) != 0 && ClickerManager.Instance != null)
            foreach (GameObject _object in ClickerManager.Instance.GetGroupEntities(_item))
                AddProducer(_result, _object, ProducerType.Clicker);
        if ((_types & ProducerType.NPC) != 0)
            foreach (EntityCitizen _citizen in _player.Entities.GetEntities<EntityCitizen>())
                if (_citizen.Quest != null && _citizen.Quest.rewards.Contains(_reward => _reward.itemID == _item.id))
                    AddProducer(_result, _citizen.ViewGameObject, ProducerType.NPC);
        if ((_types & ProducerType.Railway) != 0)
            foreach (EntityTrain _train in _player.Entities.GetEntities<EntityTrain>())
                if (Rewards(_train.Requests, _item))
                    AddProducer(_result, _train.ViewGameObject, ProducerType.Railway);
        if ((_types & ProducerType.Ship) != 0)
            foreach (EntityPort _port in _player.Entities.GetEntities<EntityPort>())
                if (Rewards(_port.Requests, _item))
                    AddProducer(_result, _port.ViewGameObject, ProducerType.Ship);
        if ((_types & ProducerType.SpawnZone) != 0 && ClickerManager.Instance != null)
            foreach (int _group in ClickerManager.Instance.GetProducer(_item.id))
                foreach (ClickerArea _area in ClickerManager.Instance.GetSpawner(_group) ?? new ClickerArea[0])
                    AddProducer(_result, _area.gameObject, ProducerType.SpawnZone);
        return _result;
    }

    private static void AddProducer(List<Producer> _list, GameObject _object, ProducerType _type)
    {
        if (_object != null)
            _list.Add(new Producer { Object = _object, Type = _type });
    }

    /// <summary>
    /// True when any non-null request has a non-null reward with the item's id. Null requests,
    /// reward arrays and rewards are skipped, but _requests itself must not be null.
    /// </summary>
    private static bool Rewards(EntityRailway.Request[] _requests, ItemData _item)
    {
        foreach (EntityRailway.Request _request in _requests)
            if (_request != null && _request.Rewards != null && Array.Exists(_request.Rewards, _reward => _reward != null && _reward.id == _item.id))
                return true;
        return false;
    }

    // the kinds of entity that give the item
    public static List<EntityData> GetProducerTypes(this Item _item)
    {
        return GetProducerTypes(_item != null ? _item.Data : null);
    }

    private static List<EntityData> GetProducerTypes(ItemData _item)
    {
        var _result = new List<EntityData>();
        if (_item == null)
            return _result;
        // Database producers come first and keep their order; droppers are appended only when not
        // already in the list.
        List<EntityData> _producers = EntityDatabase.instance.GetProducers(_item.id);
        if (_producers != null)
            _result.AddRange(_producers);
        foreach (EntityData _dropper in ToolsDropper.GetDroppers(_item))
            _result.AddOnce(_dropper);
        return _result;
    }

    // shows the nearest producer on the map, or else the building that makes it in the shop
    public static void Show(this Item _item)
    {
        // All source types are searched. When any object is found, the camera moves to the one
        // FindNearest picks and the shop is not opened.
        var _objects = _item.GetProducers().ConvertAll(_producer => _producer.Object);
        if (_objects.Count > 0)
        {
            GameCamera.instance.ShowObject(GameCamera.instance.FindNearest(_objects).transform);
            return;
        }
        List<EntityData> _types = _item.GetProducerTypes();
        // Only the first producer type is shown in the shop.
        if (_types.Count > 0)
            ShopWindow.Show(_types[0]);
    }

    public static string[] GetDropperKeys(this ItemData _item)
    {
        return ToolsDropper.GetDropperKeys(_item);
    }
}
