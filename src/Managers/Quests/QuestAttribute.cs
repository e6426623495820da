/*
 * Property attribute that tags a serialized field with a quest type.
 */
using UnityEngine;
using Mimenia.SDK.Quests;

public class QuestGiverAttribute : PropertyAttribute
{
	public QuestType type;

	public QuestGiverAttribute(QuestType type)
	{
		this.type = type;
	}

}
