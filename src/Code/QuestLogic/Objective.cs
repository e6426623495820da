/*
 * Serializable base for quest objectives; QuestLogic generates, saves and loads it through these
 * hooks.
 */
using System;

namespace Mimenia.SDK
{
	[Serializable]
	public class Objective
	{
		public virtual void OnGenerate()
		{
		}

		public virtual JsonObject Serialize()
		{
			return new JsonObject();
		}

		public virtual void Deserialize(JsonObject _data)
		{
		}
	}
}
