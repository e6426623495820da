/*
 * Holds a snapshot of device, timing and save state, plus a Stream string, and converts it to and
 * from a JsonObject with short keys. ReadSettings fills in the device fields, the current time,
 * the random seed, the bundle revision, the stored save data and the total play time.
 * SessionIndex, DayIndex and Stream are not touched by ReadSettings and are set elsewhere. Time is
 * stored through DateTime.ToBinary, so its DateTimeKind survives the round trip.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tools;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class Replay : ISerializable<JsonObject>
{
    public DateTime              Time;

    public string                DeviceModel;
    public int                   DeviceRAM;
    public int                   DeviceScreenWidth;
    public int                   DeviceScreenHeight;
    public float                 DeviceDPI;

    public long                  PlayTime;
    public int                   SessionIndex;
    public int                   DayIndex;
    public string                Savedata;

    public int                   RandomSeed;
    public int                   Revision;

    public string                Stream;

    public Replay()
    {
    }

    public void ReadSettings()
    {
        DeviceModel         = SystemInfo.deviceModel;
        DeviceRAM           = SystemInfo.systemMemorySize;
        DeviceScreenWidth   = Screen.width;
        DeviceScreenHeight  = Screen.height;
        DeviceDPI           = Screen.dpi;
        Time                = DateTime.Now;
        RandomSeed          = Random.seed;
        Revision            = Mimenia.SDK.Config.CurrentBundle.revision;
        // Copies the raw string stored under the "data_0" player preference; PlayerPrefs returns
        // an empty string when that key is absent.
        Savedata            = PlayerPrefs.GetString("data_0");
        PlayTime            = Clocks.totalTimeInGame;
    }

    public JsonObject Serialize()
    {
        JsonObject data = new JsonObject();

        data["m"]   = DeviceModel;
        data["r"]   = DeviceRAM;
        data["w"]   = DeviceScreenWidth;
        data["h"]   = DeviceScreenHeight;
        data["d"]   = DeviceDPI;
        data["p"]   = PlayTime;
        data["s"]   = SessionIndex;
        data["v"]   = Revision;
        data["sd"]  = RandomSeed;
        data["sv"]  = Savedata;
        data["st"]  = Stream;
        // ToBinary packs the ticks and kind into a long, which Deserialize reverses with
        // FromBinary.
        data["t"]   = Time.ToBinary();

        return data;
    }

    public void Deserialize(JsonObject _data)
    {
        _data.Get("m",  ref DeviceModel);
        _data.Get("r",  ref DeviceRAM);
        _data.Get("w",  ref DeviceScreenWidth);
        _data.Get("h",  ref DeviceScreenHeight);
        _data.Get("d",  ref DeviceDPI);
        _data.Get("p",  ref PlayTime);
        _data.Get("s",  ref SessionIndex);
        _data.Get("v",  ref Revision);
        _data.Get("sd", ref RandomSeed);
        _data.Get("sv", ref Savedata);
        _data.Get("st", ref Stream);
        // A missing "t" falls back to 0L, which DateTime.FromBinary decodes as tick 0, the minimum
        // DateTime.
        Time = DateTime.FromBinary(_data.Get("t", 0L));
    }
}
