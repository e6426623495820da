/*
 * Stores a city name chosen by the player and saved with the entity, falling back to a localized
 * default when none is set. Listeners are notified on each change and after loading.
 */
using System;
using Mimenia.SDK.Entities;

[EntityFriendKeepBehaviour]
public class EntityCityBillboard : EntityBase
{
    private string _cityName = string.Empty;
    
    public Action<string> OnNameChanged;

    public string CityName
    {
        get
        {
            return _cityName.Length > 0 ? _cityName : Language.Get("city_name");
        }
    }

    public bool IsDefaultName
    {
        get{ return _cityName.Length == 0;}
    }

    public void SetCityName(string name)
    {
        // Names made only of spaces are rejected; an accepted name is stored with its spaces.
        var tmpSt = name.Replace(" ", string.Empty);
        if(tmpSt.Length < 1)
            return;
        
        _cityName = name;
        OnNameChanged.Execute(_cityName);
    }

    public override JsonObject Serialize()
    {
        var dict = base.Serialize();
        dict["cityname"] = _cityName;
        return dict;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        _cityName = JSONHelper.Get(_data, "cityname", string.Empty);
        OnNameChanged.Execute(_cityName);
    }
}
