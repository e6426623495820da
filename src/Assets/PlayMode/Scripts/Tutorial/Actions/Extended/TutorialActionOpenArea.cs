/*
 * Finds the first area whose Index equals areaIndex and calls Set(true, true) on it; if no area
 * matches, nothing changes, and the action completes either way.
 */
using UnityEngine;

public class TutorialActionOpenArea : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Misc/OpenArea";

    [Tooltip("территория, которую нужно открыть")]
    public int areaIndex = 0;
    
	protected override void Begin()
    {
        foreach(Area area in AreaManager.instance.Areas)
        {
            if (area.Index == areaIndex)
            {
                area.Set(true, true);
                break;
            }
        }

        Complete();
    }
}
