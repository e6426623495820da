/*
 * Opens an academy window that lists the player's buildings that can be upgraded. Each building is
 * passed to the pooled scroll panel as its job-queue data. OnOpen filters the player's entities
 * through EntitySelector, keeps only the first entity per EntityDataActual, converts the rest, and
 * hands the list to the panel. GetIcon lets list items swap an item's icon for one set up in the
 * inspector.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;


public class UIAcademyInterface : Mimenia.SDK.GUI.WindowBase
{
    public PooledScrollPanel ScrollPanel;

    /// <summary>
    /// Inspector pair that replaces one item's icon with a different sprite.
    /// </summary>
    [Serializable]
    private class IconOverride
    {
        public ItemData Item;
        public Sprite Icon;

        public IconOverride()
        { }

        public IconOverride(ItemData _item, Sprite _icon)
        {
            Item = _item;
            Icon = _icon;
        }
    }

    [SerializeField]
    [Tooltip("Предметы, чьи иконки требуется изменить для оторажения в интерфейсе")]
    private IconOverride[] iconOverrides;

    /// <summary>
    /// Searches from the last entry to the first, so when two overrides name the same item, the
    /// later one wins. An item with no override uses its own icon, and a null item gives null.
    /// </summary>
    public Sprite GetIcon(ItemData _item)
    {
        if (_item != null)
        {
            for (int i = iconOverrides.Length - 1; i >= 0; --i)
            {
                if (iconOverrides[i].Item == _item)
                {
                    return iconOverrides[i].Icon;
                }
            }

            return _item.icon;
        }

        return null;
    }

    public override void OnOpen()
    {
        base.OnOpen();

        var entities = Player.Current.Entities.GetEntities(EntitySelector);

        // Removing duplicates
        for (int i = entities.Count - 1; i >= 0; --i)
        {
            var entity = entities[i];

            if (entities.IndexOf(t => t.EntityDataActual == entity.EntityDataActual) != i)
            {
                entities.RemoveAt(i);
            }
        }

        // Convert
        var entitiesList = new List<object>(entities.Count);

        foreach (var entity in entities)
        {
            // Each item is the entity's ComponentJobQueueData, which UIAcademyInterfaceItem later
            // turns into its cached form.
            entitiesList.Add(entity.GetData<ComponentJobQueueData>());
        }

        ScrollPanel.Set(entitiesList, true);
    }

    /// <summary>
    /// Accepts an entity only if it has a job queue that allows upgrades. If it is unlockable, it
    /// must also be repaired and the player must be at or above its unlock level. If it has
    /// map-object data, that object must be clickable.
    /// </summary>
    private bool EntitySelector(EntityBase _entity)
    {
        var job = _entity.GetData<ComponentJobQueueData>();

        if (job != null && job.Settings.AllowUpgrades)
        {
            // Есть ли сундек в иерархии
            var unlockable = _entity as EntityDatabase.IUnlockable;

            if (unlockable != null)
            {
                // Проверяем что сундек полностью разблокирован
                if (!unlockable.IsRepaired || Player.Current.level < unlockable.GetUnlockLevel())
                {
                    return false;
                }
            }

            // Проверяем является ли объект кликабельным
            var mapObject = _entity.GetData<ComponentMapObjectData>();

            if (mapObject != null && !mapObject.IsClickable)
            {
                return false;
            }

            return true;
        }

        return false;
    }
}
