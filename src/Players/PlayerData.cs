/*
 * Keeps a per-player JSON object of custom keyed data as a stored player component, and lets other
 * code register serialize and deserialize callback pairs under keys. Static Get<T>, Set and
 * ClearData find the PlayerData on a given player, defaulting to Player.Current, and read or write
 * that object. On Serialize, each registered serializer's output replaces its key before the
 * object is returned. On Deserialize, the incoming object becomes the current data and each
 * registered deserializer receives its key's value. The registry is static, so subscriptions are
 * shared by every player.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using JetBrains.Annotations;
using UnityEngine;

public class PlayerData : PlayerStored {
    public const string NameShort = "cdt";
    public new const string NameFull = "Custom Data";

    /// <summary>
    /// Holds a callback pair typed as object, so that callbacks subscribed with different T can sit
    /// in one dictionary.
    /// </summary>
    private class Serializator {
        public SerializatorDelegate<object> Serialize;
        public DeserializatorDelegate<object> Deserialize;

        public Serializator(SerializatorDelegate<object> _serialize, DeserializatorDelegate<object> _deserialize) {
            Serialize = _serialize;
            Deserialize = _deserialize;
        }
    }

    public delegate void DeserializatorDelegate<in T>(Player _player, T _data);

    public delegate T SerializatorDelegate<out T>(Player _player);

    JsonObject currentData = new JsonObject();

    static readonly Dictionary<string, Serializator> CustomSerializers = new Dictionary<string, Serializator>();

    /// <summary>
    /// Returns false and keeps the existing pair when the key is already taken, so a second
    /// subscriber cannot override the first. Either callback may be null; a null one is stored as
    /// null and skipped later.
    /// </summary>
    public static bool SerializationSubscribe<T>(string _key, SerializatorDelegate<T> _onSerialize,
        DeserializatorDelegate<T> _onDeserialize) {
        if (CustomSerializers.ContainsKey(_key)) {
            return false;
        }

        var onSerialize = _onSerialize != null ? _player => _onSerialize(_player) : (SerializatorDelegate<object>)null;
        // The wrapper converts the raw stored value to T with Cast before calling the typed
        // callback.
        var onDeserialize = _onDeserialize != null ? (_player, _data) => _onDeserialize(_player, _data.Cast<T>()) : (DeserializatorDelegate<object>)null;
        CustomSerializers.Add(_key, new Serializator(onSerialize, onDeserialize));
        return true;
    }

    public static void SerializationUnsubscribe(string _key) {
        CustomSerializers.Remove(_key);
    }

    /// <summary>
    /// Falls back to Player.Current; the static helpers below do nothing when no PlayerData
    /// component is found.
    /// </summary>
    protected static PlayerData Get(Player _player = null) {
        if (_player == null) {
            _player = Player.Current;
        }

        return _player.GetComponent<PlayerData>();
    }

    /// <summary>
    /// A null key clears every entry for the player; otherwise only that key is removed.
    /// </summary>
    public static void ClearData(string _key = null, Player _player = null) {
        var playerData = Get(_player);
        if (playerData != null) {
            if (_key != null) {
                playerData.currentData.Remove(_key);
            } else {
                playerData.currentData.Clear();
            }
        }
    }

    [CanBeNull]
    public static T Get<T>(string _key, bool _refresh = false, Player _player = null) {
        if (_player == null) {
            _player = Player.Current;
        }

        var playerData = Get(_player);
        if (playerData != null) {
            // Without refresh, the cached value is read, with default(T) as the fallback when the
            // key is absent.
            if (!_refresh)
                return JSONHelper.Get(playerData.currentData, _key, default(T));
            var serializator = CustomSerializers.ContainsKey(_key) ? CustomSerializers[_key] : null;
            // With refresh, a registered serializer produces a live value that is not written back
            // into currentData; keys without a serializer fall back to the cached value.
            return serializator != null && serializator.Serialize != null ? serializator.Serialize(_player).Cast<T>() : JSONHelper.Get(playerData.currentData, _key, default(T));
        }
        return default(T);
    }

    public static void Set(string _key, object _object, Player _player = null) {
        var playerData = Get(_player);
        if (playerData == null) return;
        playerData.currentData[_key] = _object;
    }

    public override JsonObject Serialize() {
        // Live values overwrite their keys, while keys written only through Set stay in the
        // returned object.
        foreach (var customSerializer in CustomSerializers) {
            if (customSerializer.Value.Serialize != null) {
                currentData.Replace(customSerializer.Key, customSerializer.Value.Serialize(Player));
            }
        }

        return currentData;
    }

    public override void Deserialize(JsonObject _data) {
        var excMes = string.Empty;
        // The incoming object is taken whole, so keys without a deserializer survive until the
        // next Serialize.
        currentData = _data;
        foreach (var customSerializer in CustomSerializers) {
            try {
                if (customSerializer.Value.Deserialize != null) {
                    // A missing key or null data passes null to the callback.
                    customSerializer.Value.Deserialize(Player, _data != null && _data.ContainsKey(customSerializer.Key) ? _data[customSerializer.Key] : null);
                }
            }
            catch (Exception ex) {
                // Failures are collected rather than thrown at once, so every remaining
                // deserializer still runs; they are thrown together at the end.
                excMes += "Error deserializing " + customSerializer.Key + ": " + ex.Message + "\n" + ex.StackTrace + "\n";
            }
        }

        // Null input leaves an empty object for later Get and Set calls.
        if (currentData == null)
            currentData = new JsonObject();

        if (excMes != string.Empty) {
            throw new Exception(excMes);
        }
    }

    /// <summary>
    /// Replays the current data through the registered deserializers when the component is
    /// activated.
    /// </summary>
    public override void OnActivated() {
        Deserialize(currentData);
    }
}
