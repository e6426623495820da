/*
 * Drives the sow/harvest drag panel. Dropping a recipe item on an entity of the target's category
 * can queue a crafting job on that entity after paying the recipe's components. Dropping the
 * basket (a negative id) collects the entity's drops. The static OnDrag and OnDragEnd events let
 * other code react to each hovered entity and to the end of the drag, which also closes the panel.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using System;
using UnityEngine;


public class SowOrHarwestInterface : UIFeedBase
{

    public static event Action<EntityView> OnDrag;
    public static event Action OnDragEnd;

    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        _info.HarvestSprite = targetJob.Settings.CollectorImage;
    }

    protected override void ReciepeDragEnd()
    {
        IsDragging = false;
        // A negative lastZoom means no zoom was saved, so it is reset to -1 after being restored.
        if (lastZoom >= 0)
        {
            GameCamera.instance.Zoom(lastZoom);
            lastZoom = -1;
        }

        OnDragEnd.Execute();
        Close(false);
    }

    protected override bool DragHandle(GameObject _object, int _reciepeId)
    {
        EntityView lEntity = _object.GetComponent<EntityView>();
        if (lEntity != null)
        {
            // Only entities of the same category as the panel's target react. Hovering any other
            // entity hides the panel instead.
            if (target.EntityData.Category == lEntity.Entity.EntityData.Category)
            {
                OnDrag.Execute(lEntity);
                OnRecieptEnter(_reciepeId, lEntity.Entity);
                return true;
            }
            else
            {
                HidePanelAndItems();
            }
        }
        return false;
    }

    void OnRecieptEnter(int id, EntityBase entity)
    {
        if (id >= 0)
        {
            var lData = entity.GetData<ComponentJobQueueData>();
        var lJobs = lData.GetJobs();
        // Allows a new job while the job count stays below queue slots + 1. With 3 slots, a fourth
        // job is accepted at count 3 and refused at count 4. IsInCollectedItem stops one drag from
        // handling the same entity twice.
        if (entity.EntityData == target.EntityData && !IsInCollectedItem(entity) && (lJobs == null || lJobs.Count < lData.GetQueueSlots() + 1))
        {
            // Recipes go only onto entities with no drop waiting. The entity is marked as
            // collected before payment, so a failed payment still counts as a visit.
            if (lData.GotDrop() == false)
            {
                AddInCollectedItem(entity);
                var recept = lData.Settings.GetRecipe(id);
                if (Player.Current.Items.RemoveItems(recept.Components, entity.ViewGameObject, StatisticTag.RECIPE))
                {
                    AddJob(id, entity);
                }
                else
                {
                    // When the components can't be removed, StartQueueAdd gets the first
                    // component's icon. This assumes the recipe has at least one component.
                    StartQueueAdd(entity, recept.Components[0].Data.icon);
                }
            }
        }
        }
        else
        {
            OnBasketEnter(entity);
        }
    }

    void OnBasketEnter(EntityBase entity)
    {
        if (entity.GetData<ComponentJobQueueData>().GotDrop() == false) return;
        // If ClaimDropAll returns false, the storage extension window is opened.
        if(!entity.GetData<ComponentJobQueueData>().ClaimDropAll(true))
        {
            UIExtendStorageInterface.Show();
        }
    }
    
    void AddJob(int id, EntityBase entity)
    {
        entity.GetData<ComponentJobQueueData>().AddJob(ItemDatabase.instance[id]);
    }
}
