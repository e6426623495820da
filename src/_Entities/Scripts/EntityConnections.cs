/*
 * Returns the ScriptableObject component list configured for an entity category in the
 * EntityDatabase singleton. Returns an empty list when the database or the category is missing.
 */
using Mimenia.SDK;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    public static class EntityConnections
    {
        public static List<ScriptableObject> CategoryComponentList(EntityCategory category)
        {
            if (EntityDatabase.instance == null)
            {
                Debug.LogError("EntityDatabase not found!");
                // A missing database is logged as an error. An unknown category returns an empty
                // list without logging.
                return new List<ScriptableObject>();
            }

            EntityDatabase.CategorySettings categorySettings = EntityDatabase.instance.categorySettings.Find((e) => e.category == category);
            if (categorySettings == null)
            {
                return new List<ScriptableObject>();
            }

            return categorySettings.Components;
        }
    }
}
