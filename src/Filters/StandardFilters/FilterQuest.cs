/*
 * Serialized-field filter targeting TaskData; it reads TaskDatabase.instance to list every task,
 * both as TaskData objects and as GUI labels.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

public class FilterQuestLocalData : FilterSerializedLocalData<TaskData>
{
}

public class FilterQuest : FilterSerialized<TaskData, FilterQuestLocalData>
{
    public override string GetFilterName()
    {
        return "By MainGenerator Field";        
    }
    public override string GetFilterDescription()
    {
        return "Allows to filter by any field of MainGenerator database entry";
    }

    protected TaskData[] GetInstances()
    {
        TaskData[] taskData = new TaskData[TaskDatabase.instance.entries.Count];
        // Fills from the end but keeps database order, since each entry goes to its own index; an
        // empty database gives an empty array.
        for (int i = TaskDatabase.instance.entries.Count - 1; i >= 0; i--)
        {
            taskData[i] = (TaskData)TaskDatabase.instance.entries[i];
        }

        return taskData;
    }
    protected GUIContent[] GetContent()
    {
        GUIContent[] taskData = new GUIContent[TaskDatabase.instance.entries.Count];
        for (int i = TaskDatabase.instance.entries.Count - 1; i >= 0; i--)
        {
            var entry = TaskDatabase.instance.entries[i];
            // Each label uses the entry's name and its icon's texture.
            taskData[i] = new GUIContent(entry.name, entry.icon.texture);
        }

        return taskData;
    }

}
