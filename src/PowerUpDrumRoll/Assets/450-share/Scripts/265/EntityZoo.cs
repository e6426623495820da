/*
 * Zoo placeholder tied to player level 8. Below that level it cannot be dragged, and a positive
 * first selection shows the level-8 requirement as soaring text while returning false. At level 8
 * or above it creates no view object and destroys itself in Start.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class EntityZoo : EntityBase
{
    private const int zooLevel = 8;
    
    protected override void Init()
    {
        base.Init();

        var mapp = GetData<ComponentMapObjectData>();
        if (mapp != null)
        {
            mapp.IsClickableSet(this, false, 100);
            mapp.IsDraggable = false;
            mapp.OnSelectFirst += delegate(bool b)
            {
                if (b)
                {
                    SoaringText.instance.Init(zooLevel);
                }
                return false;
            };
        }
    }

    private static System.Func<bool, bool> ada;
    
    public override void Start()
    {
        base.Start();

        if (Player.level >= zooLevel)
            Destroy(false, true);
    }
    
    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        if (Player.level >= zooLevel)
            return null;

        return base.ViewObjectInstantiate(_entity);
    }
}
