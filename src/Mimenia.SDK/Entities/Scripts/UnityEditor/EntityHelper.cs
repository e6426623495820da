/*
 * Extension shortcuts that evaluate EntityData queries for the current player, by passing
 * Player.Current to the data's own methods or by counting that player's entities.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;

internal static class EntityHelper
{
	public static int BuildTime(this EntityData _data)
	{
		return _data.GetBuildTime(Player.Current);
	}
	public static int BuildReward(this EntityData _data)
	{
		return _data.GetBuildReward(Player.Current);
	}

	public static Item Price(this EntityData _data)
	{
	    // Null data yields a zero amount of the basic currency instead of a price lookup.
	    if (_data == null)
	    {
	        return new Item(ItemDatabase.instance.basicCurrency, 0);
	    }
		return _data.GetPrice(Player.Current);
	}
	public static Item SellPrice(this EntityData _data)
	{
		return _data.SellPrice(Player.Current);
	}
	
	public static int Count(this EntityData _data)
	{
		// Counts the entities made from this data in the current player's controller.
		return Player.Current.Entities.GetEntities(_data).Count;
	}

	public static EntityData.CanBuyInfo Buyable(this EntityData _data)
	{
		return _data.CanBuy(Player.Current);
	}

	public static int MaxCount(this EntityData _data)
	{
		return _data.GetMaximum(Player.Current);
	}
	
	public static int MinLevel(this EntityData _data)
	{
		return _data.GetMinLevel();
	}
}
