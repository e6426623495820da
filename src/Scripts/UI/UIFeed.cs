/*
 * Drag-to-collect interface for entities of one category. SetTargets gathers every entity in the
 * clicked entity's category with that entity first, and SetUIInfo offers a single recipe for its
 * required item. While dragging, DragHandle accepts an entity that is not yet collected, whose
 * view is the object under the pointer and which needs the same item; the first one accepted must
 * be the clicked entity. Entities that cannot be collected at once are queued, and when the drag
 * ends one payment covering the whole queue collects them all.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGarbageInterface : UIFeedBase
{
    public bool IsQuestRequired;
    public QuestData QuestRequired;
    public StringLocale OnBlockedMessage;

    bool isFirst;
    int itemId;

    protected override bool DragHandle(GameObject _mouseObject, int _reciepeId)
    {
        var _entity = CheckGarbage(_mouseObject);
        // Until the first collection, only the originally clicked target is accepted.
        if (isFirst && _entity != null)
            if (target != _entity)
            {
                return false;
            }
        if (_entity != null)
        {
            isFirst = false;
            HidePanelAndItems();
            AddInCollectedItem(_entity);

            // If Collect(false) fails, the entity is queued with the required item's icon and the
            // handler returns false.
            if (!_entity.Collect(false))
            {
                StartQueueAdd(_entity, _entity.ItemRequired.icon);
                return false;
            }
            return true;
        }
        return false;
    }

    protected override void ReciepeDragEnd()
    {
        if (startQueue != null)
        {
            var lst = startQueue;
            EntityCollectable e = (EntityCollectable)startQueue[0];
            // The amount equals the queue length, e.g. three queued entities make one payment of
            // three required items, after which each entity runs Collect(true).
            Payment.Pay(new Mimenia.SDK.Items.Item(e.ItemRequired, startQueue.Count), Mimenia.SDK.Plugins.StatisticTag.GUIGarbageUpInterface, () =>
            {
                foreach (var entity in lst)
                {
                    EntityCollectable collectable = (EntityCollectable)entity;
                    collectable.Collect(true);
                }
            }, null, e.ViewGameObject);
            StartQueueClear();
        }
        base.ReciepeDragEnd();
    }

    protected override void InitReciept(List<Mimenia.SDK.ItemCraftData> _reciept)
    {
        var i = -1;
        // Uses the two-item layout when there is more than one recipe, otherwise the one-item
        // layout; elements beyond the position array keep their current position.
        var p = (_reciept.Count > 1) ? GetPosition(ItemCount.Two) : GetPosition(ItemCount.One);
        foreach (var r in _reciept)
        {
            var cii = RecieptItems.getElement(++i, true, true).GetComponent<DragItemPrefab>();
            // The icon is the target's sawing icon if there is one, else the first component's
            // icon, else the item's own; the id uses the same component-or-item choice.
            var icon = GetSawingIcon(target)
                ?? (r.Components.Count > 0 ? r.Components[0].Data.icon : r.Item.Data.icon);
            var id = r.Components.Count > 0 ? r.Components[0].id : r.Item.id;
            cii.InitGarbage(
                basket: icon,
                category: target.EntityData.Category,
                itemCount: Mimenia.SDK.Player.Current.Items.ItemCount(id),
                itemId: id);
            if (i < p.Length)
                cii.transform.localPosition = p[i];
        }

        switch (target.EntityData.Category)
        {
            case EntityCategory.Farm:
            case EntityCategory.Factory:
                Extensions.Execute(UIEventManager.OnProducerDragStart, target);
                break;
        }
    }

    Mimenia.SDK.Entities.EntityCollectable CheckGarbage(GameObject _object)
    {
        foreach (var entity in targets)
        {
            EntityCollectable eWg = (EntityCollectable)entity;
            if (!IsInCollectedItem(entity)
                && entity.ViewObject != null
                && entity.ViewGameObject == _object
                && itemId == eWg.ItemRequired.id)
            {
                return eWg;
            }
        }
        return null;
    }

    protected override void SetTargets(Mimenia.SDK.Entities.EntityBase _entity)
    {
        var garbage = Mimenia.SDK.Player.Current.Entities.GetEntities(_entity.EntityData.Category);
        // The array is sized before the clicked entity is removed from the list, which keeps slot
        // 0 free for it, e.g. four entities put the clicked one at 0 and the other three after it.
        targets = new Mimenia.SDK.Entities.EntityBase[garbage.Count];
        garbage.Remove(_entity);
        targets[0] = _entity;
        for (int i = 0; i < garbage.Count; i++)
        {
            targets[i + 1] = garbage[i];
        }
        isFirst = true;
    }

    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        EntityCollectable e = (EntityCollectable)target;
        // CheckGarbage matches candidate entities against this id.
        itemId = e.ItemRequired.id;
        _info.Receipes = new List<Mimenia.SDK.ItemCraftData>() { new Mimenia.SDK.ItemCraftData(e.ItemRequired) };

        ShowPanel();
    }

    public static void Show(EntityBase entity)
    {
        var _window = GUIManager.Instance.GetWindow<UIGarbageInterface>();
        _window.Open();
        _window.Init(entity);
    }
}
