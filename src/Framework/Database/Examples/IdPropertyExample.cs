/*
 * Logs the name of the unit entry chosen by id at start.
 */
using UnityEngine;
using Mimenia.SDK.Items;

public class IdPropertyExample : MonoBehaviour
{
    [Id(typeof(UnitDatabase))]
    public int id = 0;

    void Start()
    {
        print(DataManager.units[id].name);
    }
}
