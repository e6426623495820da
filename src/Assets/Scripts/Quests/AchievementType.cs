/*
 * Achievement kinds, such as collecting, building or producing, grouped under quests.
 */
namespace Mimenia.SDK.Quests
{
    public enum AchievementType
    {
        Collect, Fulfill, Destroy, Population, Build, SpendOn, Spend, Produce, DayCount, Friend, StartJob, ExpandArea, HelpTrain, Casino, Road
    }
}
