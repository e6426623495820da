/*
 * Adds each producer of the given item, filtered by Types, to the tutorial's targets. Objects
 * carrying an EntityView join the entity targets as their entity. Others join the UI targets as
 * plain objects. Camera restrictions are refreshed before completing.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionFindTargets : TutorialAction
{
    public new const string Name = "Targets/FindForItem";

    public ItemData Item;
    public Extensions.ProducerType Types = Extensions.ProducerType.Everything;

    protected override void Begin()
    {
        var producers = Item.GetProducers(Types);
        foreach (var producer in producers)
        {
            var entity = producer.Object.GetComponent<EntityView>();
            if (entity == null)
                Owner.UITargets.Add(producer.Object);
            else
                Owner.Targets.Add(entity.Entity);
        }
        GameCamera.UpdateRestrictions();
        Complete();
    }
}
