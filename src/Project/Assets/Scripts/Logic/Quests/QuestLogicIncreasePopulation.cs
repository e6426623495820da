/*
 * Sets a population target for a quest objective as a share of the gap between the current
 * population and its limit, and stores the start and target in JSON because both are
 * non-serialized runtime fields.
 */
using System;
using Mimenia.SDK;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class QuestLogicIncreasePopulation_Objective : Objective
{
	[NonSerialized] public int StartPopulation;

	[Tooltip(
	 "Процент от текущего значения населения и его максимумом. 1.0 - значит довести население до текущего максимума")]
	[Range(0, 1)] public float Koef = 0.2f;

	[NonSerialized] public int TargetPopulation = 50;

	public override void OnGenerate()
	{
		StartPopulation = Player.Current.Population.Value;
		// E.g. population 100, limit 200 and Koef 0.2 give 100 + ceil(20) = 120; at the limit, the
		// target equals the start.
		TargetPopulation = StartPopulation + Mathf.CeilToInt((Player.Current.Population.Limit - StartPopulation) * Koef);
	}

	public override JsonObject Serialize()
	{
		JsonObject obj = base.Serialize();
		obj["t"] = TargetPopulation;
		obj["s"] = StartPopulation;
		return obj;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);

		// Missing keys keep the values the fields already hold, e.g. the initial 50 for
		// TargetPopulation if OnGenerate has not run.
		StartPopulation = _data.Get("s", StartPopulation);
		TargetPopulation = _data.Get("t", TargetPopulation);
	}
}
