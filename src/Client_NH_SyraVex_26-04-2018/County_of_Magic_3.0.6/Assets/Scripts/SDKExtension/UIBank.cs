/*
 * Serializable inspector settings for one bank page: its name, title key, the item it sells (an id
 * from ItemDatabase), its tab button, its icon, and the prefabs linked to bundle tags. GetPrefab
 * picks a prefab by tag.
 */
using UnityEngine;
using System;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using UnityEngine.Purchasing;
using UnityEngine.Events;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

[Serializable]
class BankPage
{
    public string pageName;
    public string titleLocaleKey;
    [Id(typeof(ItemDatabase))]
    public int itemId;
    public TabItem button;

    public Sprite icon;
    public UIBank.Link[] prefabs;


    public BankPage()
    { }

    public BankPage(string _name, string _key, int _itemId, TabItem _button, Sprite _icon, UIBank.Link[] _prefabs)
    {
        pageName = _name;
        titleLocaleKey = _key;
        itemId = _itemId;
        button = _button;
        icon = _icon;
        prefabs = _prefabs;
    }


    /// <summary>
    /// Searches from the last link to the first, so the last link with a matching tag wins. Returns
    /// null when no tag matches.
    /// </summary>
    public GameObject GetPrefab(string _bundleTag)
    {
        for (int i = prefabs.Length - 1; i >= 0; --i)
        {
            if (prefabs[i].Tag == _bundleTag)
            {
                return prefabs[i].Prefab;
            }
        }

        return null;
    }
}
