/*
 * A citizen whose main quest generator depends on whether the special quest tagged "Granny" is
 * currently playing.
 */
using UnityEngine;
using System.Linq;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK;

public class EntityGranny : EntityCitizen
{
	public override TaskData MainGenerator
	{
		// Uses generator 0 during that quest and generator 1 otherwise.
		get { return Generators[IsTutorial() ? 0 : 1]; }
	}

	private QuestData grannyQuest;
	protected override void Init()
	{
		// Looked up before base.Init so it is already set if base initialisation checks
		// IsTutorial.
		grannyQuest = Player.Current.Quests.QuestsSpecial.Quests.ToList().Find(x=>x.Title.Tag == "Granny");
		base.Init();
	}

	protected override bool CanTakeQuest()
	{
		// During the tutorial she offers a quest whenever she holds none.
		if(IsTutorial() && Quest == null) return true;
		return base.CanTakeQuest();
	}

	public bool IsTutorial()
	{
		return Player.Current.Quests.IsPlaying(grannyQuest);
	}
}
