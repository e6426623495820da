/*
 * Tags passed with payments and item changes, such as RECIPE when an animal is fed. Names that
 * differ only by case, like QUEST, Quest and Quests, or Festival and FESTIVAL, are separate
 * values. No numbers are set, so inserting a member shifts every later value.
 */
namespace Mimenia.SDK.Plugins
{
    public enum StatisticTag
    {
        NONE,
        RECIPE, QUEST, Quest, Quests, QuestGive, QuestReward, REPAIR, SLOT, SLOTBUY,
        SPEEDUP, RECIPE_SPEEDUP, ENTITY_SPEEDUP, PORT_SPEEDUP, FestivalSpeedUp, COMPLETE, CompleteRequest,
        Production, ProductionSpeedUp, ProductionQueueSlotPurchase, BUY, BUY_ITEM_FROM_FESTIVAL, FRIEND_REWARD,
        DAILY_BONUS, Festival, FESTIVAL, FestivalSell, FestivalReward, STORAGE_SALE, CAT, BUILD, BUILD_XP,
        START_CONSTRUCT, DIRECT_FOLLOW, ReqHelpLetters, ADMIN, ROULETTE, DROP, TUTORIAL, MOB, LEVELUP,
        EarlyShipArrive, GUIGarbageUpInterface, GUIBank, GUISpeedUp, GUIDelivery, EntitySale, PURCHASE,
        VOTE_REQUEST, VOTE_FOLLOW, TOWN_NAMED, ADS, REFRESH, EXPEDITIONS, BuyingTrain, REQUEST, REWARD_FROM,
        Clicker, TAPJOY, Internal, PROMO, UNIT, SouthCountry, PostLetter, UPGRADE_BOAT, TOURIST_ZONE_QUEST
    }
}
