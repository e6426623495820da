/*
 * Base for component settings assets. Each records its owning component, an optional database
 * entry and a category key. Destroying it also removes it from its owner's list. When no category
 * key is stored, the key is read from the asset name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

using JetBrains.Annotations;

namespace Mimenia.SDK.Entities
{
    public class ComponentSettingsBase : ScriptableObject, iComponentSettings
    {
        [SerializeField]
        private ScriptableObject owner;
        /// <summary>
        /// Stored as a ScriptableObject so the reference serializes; the getter casts it back to
        /// iComponent.
        /// </summary>
        public iComponent Owner
        {
            get
            {
                return (iComponent)owner;
            }
            private set
            {
                owner = (ScriptableObject)value;
            }
        }

        [SerializeField][CanBeNull]
        private DatabaseEntry data;
        public DatabaseEntry Data { get { return data; } }

        private bool? gotDrawer = null;
        /// <summary>
        /// Computed once by reflection and cached. It is true when the runtime type overrides
        /// OnDatabaseGUI, because GetMethod then reports a declaring type other than this base.
        /// </summary>
        public bool GotDrawer { get {
                return gotDrawer != null ? gotDrawer.Value : (bool)(gotDrawer = GetType().GetMethod("OnDatabaseGUI").DeclaringType != typeof(ComponentSettingsBase));
            } }

        private static readonly Dictionary<Type, FieldInfo[]> GlobalFields = new Dictionary<Type, FieldInfo[]>();

        [SerializeField]
        private bool gotUniqueSettings;

        public bool GotUniqueSettings
        {
            get
            {
                return gotUniqueSettings && AllowUniqueSettings;
            }
            set
            {
                gotUniqueSettings = value;
            }
        }

        public virtual bool AllowUniqueSettings { get { return true; } }

        /// <summary>
        /// categoryKey is assigned after OnInit, so OnInit still sees any earlier key.
        /// </summary>
        public void Init(iComponent _owner, DatabaseEntry _data, [NotNull]string _categoryKey)
        {
            Owner = _owner;

            data = _data;
            OnInit();

            categoryKey = _categoryKey;
            EditorTools.SetDirtySafe(this);
        }

        [SerializeField]
        private string categoryKey;

        /// <summary>
        /// Name parsing examples: 'def_Farm_Map' gives 'Farm', 'def_Map' gives '_global', and
        /// '42_Map' gives the category of database entry 42. A key or short name containing '_'
        /// changes the part count. A non-number prefix makes int.Parse throw.
        /// </summary>
        public string GetCategory()
        {
            if (string.IsNullOrEmpty(categoryKey))
            {
                var splitName = name.Split('_');
                if (splitName[0] == "def")
                {
                    categoryKey = splitName.Length == 3 ? splitName[1] : "_global";
                }
                else
                {
                    var dbId = int.Parse(splitName[0]);
                    var dbEntity = EntityDatabase.instance[dbId];
                    categoryKey = dbEntity.Category.ToString();
                }
            }
            return categoryKey;
        }

        public void OnGUIChanged()
        {
           
        }

        protected virtual void OnInit()
        { }

        public virtual void OnDatabaseGUI()
        { }

        protected virtual void CreateUniqueSettings() { }

        public virtual void OnCategoryGUI()
        { }

        /// <summary>
        /// Leaves the owner's list first, then calls DestroyImmediate with asset destruction
        /// allowed, since settings are stored as sub-assets.
        /// </summary>
        public void Destroy()
        {
            Debug.Log("Settings with name " + name + " destroyed.");

            Owner.RemoveSettings(this);
            DestroyImmediate(this, true);
        }
    }
}
