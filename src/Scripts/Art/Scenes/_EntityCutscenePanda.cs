/*
 * Cutscene entity with a non-draggable, dynamic map object whose animator starts hungry and not
 * ready and switches to Sad1 when its view appears. Both select callbacks show floating text with
 * the minimum level of the building that owns its first shop pack. A second select also stops the
 * unit walking and fires Click unless the entity is idle. Its view comes from the prefab, with a
 * Unit component added if missing, and every state change stops walking.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System.Linq;
using UnityEngine;

public class _EntityCutscenePanda : EntityBase
{
    protected ComponentAnimatorData Anim;
    protected ComponentMapObjectData Map;
    protected Unit unit;
    private EntityData RequiredBuilding;

    protected override void Init()
    {
        Map = GetData<ComponentMapObjectData>();
        
        Map.IsDraggable = false;
        Map.IsDynamic = true;

        Anim = GetData<ComponentAnimatorData>();

        Anim.SetBool("IsHungry", true);
        Anim.SetBool("IsReady", false);

        Map.OnSelectFirst += (b) =>
        {
            SoaringText.instance.Init(RequiredBuilding.GetMinLevel(), 1.0f);
            return true;
        };

        Map.OnSelectSecond += (_b) =>
        {
            if (CurrentEntityState != EntityState.IDLE)
            {
                SoaringText.instance.Init(RequiredBuilding.GetMinLevel(), 1.0f);
                unit.StopWalking();
                Anim.SetTrigger("Click");
            }
        };

        RequiredBuilding = EntityData.shopPacks.First(null).Parent;
    }

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        var viewGo = Instantiate(_entity.prefab);

        unit = viewGo.GetComponent<Unit>();
        if (unit == null)
        {
            unit = viewGo.gameObject.AddComponent<Unit>();
        }
        unit.InitManual();
        return unit.gameObject;
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        Anim.SwitchToState("Sad1");
    }

    protected override EntityState OnStateChanged(EntityState _newState)
    {
        if (unit != null)
        {
            unit.StopWalking();
        }
        return _newState;
    }
}
