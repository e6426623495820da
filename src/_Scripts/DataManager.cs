/*
 * Copies the database assets assigned in the inspector into static properties on Awake, so other
 * code can reach them without a scene reference. ExecuteInEditMode makes this copy happen in the
 * editor too.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

[ExecuteInEditMode]
public class DataManager : MonoBehaviour
{
    [SerializeField]
    private UnitDatabase _units;
    public static UnitDatabase units { get; private set; }

    [SerializeField]
    private ItemDatabase _items;
    public static ItemDatabase items { get; private set; }

    [SerializeField]
    private EntityDatabase _entities;
    public static EntityDatabase entities { get; private set; }

    [SerializeField]
    private TaskDatabase _tasks;
    public static TaskDatabase tasks { get; private set; }

    [SerializeField]
    private QuestDatabase _quests;
    public static QuestDatabase quests { get; private set; }

    [SerializeField]
    private PlayerExperience _levelData;
    public static PlayerExperience levelData { get; private set; }

    private void Awake()
    {
        // These stay null until a DataManager has awoken. A second instance overwrites them with
        // its own assets.
        units = _units;
        items = _items;
        entities = _entities;
        quests = _quests;
        levelData = _levelData;
        tasks = _tasks;
    }
}
