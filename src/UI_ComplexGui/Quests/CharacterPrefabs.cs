/*
 * Keeps the last awakened instance as a global lookup and finds a prefab by name, using a sprite's
 * name or "Default", then falling back to the "Default" prefab.
 */
using System;
using UnityEngine;

public class CharacterPrefabs : MonoBehaviour
{
    public static CharacterPrefabs Instance { get; private set; }

    [SerializeField]
    private GameObject[] prefabs = new GameObject[0];

    void Awake()
    {
        Instance = this;
    }

    public GameObject GetPrefab(Sprite _giverImage)
    {
        return GetPrefab(_giverImage != null ? _giverImage.name : "Default");
    }

    public GameObject GetPrefab(string _name)
    {
        // Returns null when neither name matches.
        return Array.Find(prefabs, t => t.name == _name) ?? Array.Find(prefabs, t => t.name == "Default");
    }
}
