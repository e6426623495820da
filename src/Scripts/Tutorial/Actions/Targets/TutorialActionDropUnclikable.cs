/*
 * Removes entity targets whose map object data is missing or not clickable, then refreshes camera
 * restrictions and completes. The list is walked backwards, so removals don't shift indexes still
 * to be visited.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialActionDropUnclikable : TutorialAction
{
    public new const string Name = "Targets/DropUnclickable";

    protected override void Begin()
    {
        for (var i = Owner.Targets.Count - 1; i >= 0; i--)
        {
            var data = Owner.Targets[i].GetData<ComponentMapObjectData>();
            if (data == null || !data.IsClickable)
            {
                Owner.Targets.RemoveAt(i);
            }
        }
        GameCamera.UpdateRestrictions();
        Complete();
    }
}
