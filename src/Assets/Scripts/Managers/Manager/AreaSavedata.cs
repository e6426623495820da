/*
 * Saves and restores zone progress under the "o" array of the player's data. The current player's
 * data is kept so OnActivated can apply it again.
 */
using Mimenia.SDK;

public class AreaSavedata : PlayerStored
{
    public const string NameShort = "zn";
    public const string NameFull = "Zones";

    JsonObject currentData;

    public override void Deserialize(JsonObject _data)
    {
        if (Player.Active.IsCurrent())
        {
            currentData = _data;
        }

        // Every zone is reset first, so zones missing from the save end up locked or
        // default-unlocked. Apply then refreshes clickability and unlocked lists once for all.
        foreach (var area in AreaManager.instance.Areas)
        {
            area.BeforeDeserialize();
        }

        JsonArray jsonAreas = _data.Get("o", (JsonArray)null);
        if (jsonAreas != null)
        {
            for (int i = jsonAreas.Count - 1; i >= 0; i--)
            {
                Area.Deserialize(jsonAreas[i]);
            }
        }

        AreaManager.instance.Apply();
    }

    public override JsonObject Serialize()
    {
        JsonObject data;
        JsonArray jsonAreas = new JsonArray();
        foreach (var area in AreaManager.instance.Areas)
        {
            data = area.Serialize();
            if (data != null)
            {
                jsonAreas.Add(data);
            }
        }
        // Gives null when no zone needs saving.
        if (jsonAreas.Count == 0)
        {
            return null;
        }
        data = new JsonObject { { "o", jsonAreas } };
        if (Player.Active.IsCurrent())
        {
            currentData = data;
        }
        return data;
    }

    public override void OnActivated()
    {
        Deserialize(currentData);
    }
}
