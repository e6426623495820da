/*
 * Map entity that stays clickable inside an area. If selected while the player is below a
 * still-locked area's level, or on deselection, it shows that level as soaring text and returns
 * true. Without a map or area it adds no handler.
 */
using Mimenia.SDK;

public class EntityStaticUnblocked : EntityStatic
{
    protected override void Init()
    {
        base.Init();
        
        if (Map != null)
        {
            var area = AreaManager.FindArea(ViewObjectPosition);
            if (area == null) return;
            
            Map.IsClickableSet(this, true, 2);
            Map.OnSelectFirst += delegate(bool _b)
            {
                if ((Player.level < area.Level && !area.Unlocked || !_b))
                {
                    SoaringText.instance.Init((int) area.Level, 1);
                    return true;
                }
                return false;
            };
        }
    }
}
