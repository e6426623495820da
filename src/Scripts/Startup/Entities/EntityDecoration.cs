/*
 * A decoration that reads its coin and goods bonuses from its filter values when initialised.
 */
using Mimenia.SDK.Entities;

public class EntityDecoration : EntityBase
{
	public float CoinBonus { get; private set; }
	public float GoodsBonus { get; private set; }

	protected override void Init()
	{
		base.Init();
		var values = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(EntityData);
		// The values are stored as whole percents in a short, so 15 becomes 0.15. A missing key
		// gives 0.
		CoinBonus = values.GetValue<short>("coins", 0) / 100f;
		GoodsBonus = values.GetValue<short>("goods", 0) / 100f;
	}

}
