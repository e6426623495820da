/*
 * Generic base types for entity components. ComponentBase is a ScriptableObject that owns one
 * component type's settings assets and drives its per-frame and per-second updates.
 * ComponentDataBase is the per-entity runtime state bound to one component and its settings.
 * MakeData creates a data object whose Init subscribes it into Objects and, depending on
 * ComponentUpdate, into the update lists; Destroy unsubscribes it. Settings are kept in
 * ExistingSettings as database sub-assets, and per-category and global defaults are created
 * lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using JetBrains.Annotations;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Per-entity data for one component. entity, owner and settings are filled only by Init, and
	/// View is set between OnViewEnable and OnViewDisable.
	/// </summary>
	[Serializable]
    public class ComponentDataBase<TComponent, TSettings> : ISerializable<JsonObject>, iComponentData where TComponent : iComponent where TSettings : ComponentSettingsBase
    {
        [SerializeField]
        private EntityBase entity;
        [SerializeField]
        private TComponent owner;

        [SerializeField]
        private TSettings settings;

        protected EntityView View;

        public EntityBase Entity
        {
            get
            {
                return entity;
            }
        }

        public TComponent Owner
        {
            get
            {
                return owner;
            }
        }

        public iComponent GetOwner
        {
            get
            {
                return owner;
            }
        }
        
        public TSettings Settings
        {
            get
            {
                return settings;
            }
        }

        public iComponentSettings GetSettings
        {
            get
            {
                return settings;
            }
        }

        /// <summary>
        /// Settings come from the entity's data for this component. Subscribe runs before OnInit,
        /// so a subclass is already in the component's lists when its OnInit runs. The casts throw
        /// if the component or settings don't match TComponent and TSettings.
        /// </summary>
        public void Init(EntityBase _entity, iComponent _component)
        {
            entity = _entity;
            owner = (TComponent)_component;
            settings = (TSettings)_entity.EntityData.GetSettings(_component);
            Owner.Subscribe(this);
            OnInit();
        }

        /// <summary>
        /// Reverse of Init: OnDestroy runs while still subscribed, then the data leaves the owner's
        /// lists.
        /// </summary>
        public void Destroy()
        {
            OnDestroy();
            Owner.Unsubscribe(this);
        }

        /// <summary>
        /// Static in a generic class, so one cache exists per closed generic type. It is filled on
        /// the first ApplyComponents and then reused by every data object of that type.
        /// </summary>
        private static List<Type> RequiredComponents = null;

        /// <summary>
        /// Collects the non-null types from every RequireComponent attribute on the runtime type,
        /// inherited ones included. Each attribute holds up to three type slots.
        /// </summary>
        private List<Type> GetRequirements()
        {
            var type = GetType();
            var requirements = Extensions.GetCustomAttributes<RequireComponent>(type, true);
            List<Type> result = new List<Type>();
            foreach (var requirement in requirements)
            {
                var types = new Type[] { requirement.m_Type0, requirement.m_Type1, requirement.m_Type2 };
                foreach (var t in types)
                {
                    if (t != null)
                    {
                        result.Add(t);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For each required type missing from the view hierarchy, adds that component to the
        /// view's game object. The child node subtree, when it exists, is not searched.
        /// </summary>
        private void ApplyComponents()
        {
            if (RequiredComponents == null)
            {
                RequiredComponents = GetRequirements();
            }

            foreach (var type in RequiredComponents)
            {
                if (GetComponentInChildren(type, Entity.ViewObject.Transform, Entity.ViewObject.ChildNodeExists ? Entity.ViewObject.ChildNode : null) == null)
                {
                    View.gameObject.AddComponent(type);
                }
            }
        }

        /// <summary>
        /// Depth-first search: checks the node itself, then its children from last to first, and
        /// skips the whole _exclude subtree. Example: for a root with children A and B, B's subtree
        /// is searched before A's; with _exclude set to B, only A's subtree is searched.
        /// </summary>
        public static Component GetComponentInChildren(Type _type, Transform _object, Transform _exclude = null)
        {
            if (_object == _exclude)
            {
                return null;
            }
            var pretender = _object.GetComponent(_type);
            if (pretender != null)
            {
                return pretender;
            }
            if(_object.childCount > 0)
            {
                for (int i = _object.childCount - 1; i >= 0; i--)
                {
                    var result = GetComponentInChildren(_type, _object.GetChild(i), _exclude);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the static search, this includes inactive children and returns null while no view
        /// is attached.
        /// </summary>
        public TComp GetComponent<TComp>() where TComp : class
        {
            return View != null ? View.gameObject.GetComponentInChildren<TComp>(true) : null;
        }

        protected virtual void OnInit() { }

        protected virtual void OnDestroy() { }

        public virtual void UpdateFrame() { }

        public virtual void UpdateSecond(float _delta) { }

        public virtual void OnViewEnable(EntityView _viewObject)
        {
            View = _viewObject;
            ApplyComponents();
        }

        public virtual void OnViewDisable()
        {
            View = null;
        }

        public virtual void OnEditorGUI() { }

        public virtual void OnStateChanged(byte _stateIndex) { }

        public virtual JsonObject Serialize()
        {
            return null;
        }

        public virtual void Deserialize(JsonObject _data) { }

        public string NameShort()
        {
            return Owner.NameShort();
        }
    }

    /// <summary>
    /// Component definition asset. TData needs a parameterless constructor so MakeData can create
    /// it.
    /// </summary>
    public abstract class ComponentBase<TSettings, TData> : ScriptableObject, iComponent where TSettings : ScriptableObject, iComponentSettings where TData : iComponentData, new()
    {
        /// <summary>
        /// Delegate chains built by Init. Until Init runs, Subscribe and Unsubscribe do nothing.
        /// </summary>
        private Action<TData> subscriptor;
        private Action<TData> unsubscriptor;

        [SerializeField]
        private Database owner;

        /// <summary>
        /// Lazily looks up the owning Database through EditorTools when none is serialized, then
        /// keeps it.
        /// </summary>
        public Database Owner
        {
            get
            {
                if (owner == null)
                {
                    owner = EditorTools.FindOfType<Database>(this);
                }

                return owner;
            }
            set
            {
                owner = value;
            }
        }

        public abstract string NameShort();
        public abstract string NameFull();

        [SerializeField]
        private List<TSettings> _existingSettings;

        /// <summary>
        /// Lazily filled from EditorTools.FindOfTypeAll. It is sorted by data id (for example, 3
        /// before 7), and names are compared ordinally when either side has no data.
        /// </summary>
        public List<TSettings> ExistingSettings
        {
            get
            {
                if (_existingSettings == null)
                {
                    _existingSettings = new List<TSettings>();
                    var all = EditorTools.FindOfTypeAll<TSettings>(this);
                    foreach (UnityEngine.Object o in all)
                    {
                        _existingSettings.Add((TSettings)o);
                    }

                    _existingSettings.Sort((_l, _r) =>
                    {
                        if (_l.Data == null || _r.Data == null)
                        {
                            return string.CompareOrdinal(_l.name, _r.name);
                        }
                        return Math.Sign(_l.Data.id - _r.Data.id);
                    });
                }
                return _existingSettings;
            }
        }

        [SerializeField]
        private ScriptableObject DefaultSettings;

        /// <summary>
        /// Serialized as two parallel lists: DefaultSettings_keys[i] is the category key whose
        /// defaults are DefaultSettings_values[i], and both lists are changed together.
        /// </summary>
        [SerializeField]
        private List<ScriptableObject> DefaultSettings_values = new List<ScriptableObject>();

        [SerializeField]
        private List<string> DefaultSettings_keys = new List<string>();

        protected virtual void OnInit() { }
        protected virtual void OnUpdate() { }

        /// <summary>
        /// Returns the category's defaults. On first request it creates them as
        /// 'def_&lt;key&gt;_&lt;short name&gt;' with no data entry and marks this asset dirty. The
        /// null data keeps MakeSettings from asking for defaults again.
        /// </summary>
        public iComponentSettings GetDefaults(string _key)
        {
            ScriptableObject result;
            int index = DefaultSettings_keys.IndexOf(_key);
            if (index < 0)
            {
                result = (TSettings)MakeSettings(null, Owner, "def_" + _key, _key);
                DefaultSettings_values.Add(result);
                DefaultSettings_keys.Add(_key);
                EditorTools.SetDirtySafe(this);
            }
            else
            {
                result = DefaultSettings_values[index];
            }
            return (iComponentSettings)result;
        }
       
        public iComponentSettings GetDefaults()
        {
            if (DefaultSettings == null)
            {
                DefaultSettings = (TSettings)MakeSettings(null, Owner, "def", "_global");
                EditorTools.SetDirtySafe(this);
            }
            return (iComponentSettings)DefaultSettings;
        }

        /// <summary>
        /// Destroying the settings also calls RemoveSettings on their owner. The key and value at
        /// the same index are then removed, so the two lists stay aligned.
        /// </summary>
        public void ClearDefaults(string _key)
        {
            var index = DefaultSettings_keys.IndexOf(_key);
            if (index >= 0)
            {
                GetDefaults(_key).Destroy();
                DefaultSettings_values.RemoveAt(index);
                DefaultSettings_keys.RemoveAt(index);
            }
        }

        public List<iComponentSettings> GetSettings()
        {
            List<iComponentSettings> result = new List<iComponentSettings>(ExistingSettings.Count);
            foreach (var setting in ExistingSettings)
            {
                result.Add(setting);
            }

            return result;
        }

        public List<iComponentSettings> GetSettings(string _categoryKey)
        {
            var result = new List<iComponentSettings>();
            foreach (var setting in ExistingSettings)
            {
                if (setting.GetCategory() == _categoryKey)
                {
                    result.Add(setting);
                }
            }

            return result;
        }

        public virtual void OnCreate()
        {
            Debug.Log("Component is beeing created.");
        }

        /// <summary>
        /// Each settings Destroy calls its owner's RemoveSettings. When this component owns them,
        /// the list shrinks, so index 0 is always the next item. The loop runs once for each item
        /// counted at the start.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Debug.Log("Component is beeings destroyed.");
            for (int i = ExistingSettings.Count - 1; i >= 0; i--)
            {
                ExistingSettings[0].Destroy();
            }
        }

        /// <summary>
        /// Every data object is tracked in Objects. ComponentUpdate counts only when declared
        /// directly on the concrete type, since it is not inherited. Its PerFrame and PerSecond
        /// flags also put data into the frame and second lists. Data subscribed before Init is not
        /// tracked anywhere.
        /// </summary>
        public void Init()
        {
            subscriptor += (TData i) => { Objects.Add(i); };
            unsubscriptor += (TData i) => { Objects.Remove(i); };

            var attributes = GetType().GetCustomAttributes(typeof(ComponentUpdate), true);
            if (attributes.Length > 0)
            {
                var attribute = ((ComponentUpdate)attributes[0]);
                if ((attribute.events & UpdateEvent.PerFrame) > 0)
                {
                    subscriptor += i => listUpdateFrame.Add(i);
                    unsubscriptor += i => listUpdateFrame.Remove(i);
                }
                if ((attribute.events & UpdateEvent.PerSecond) > 0)
                {
                    subscriptor += i => listUpdateSecond.Add(i);
                    unsubscriptor += i => listUpdateSecond.Remove(i);
                }
            }

            OnInit();
        }

        float timer;
        /// <summary>
        /// Lists are walked backwards, so an item that unsubscribes during its update does not make
        /// the loop skip another. Per-second updates get the accumulated time: frames of 0.4, 0.4
        /// and 0.3 pass 1.1, then the timer restarts at 0.
        /// </summary>
        public void Update()
        {
            for (int i = listUpdateFrame.Count - 1; i >= 0; i--)
            {
                listUpdateFrame[i].UpdateFrame();
            }
            timer += Time.deltaTime;
            if (timer >= 1.0f)
            {
                for (int i = listUpdateSecond.Count - 1; i >= 0; i--)
                {
                    listUpdateSecond[i].UpdateSecond(timer);
                }
                timer = 0;
            }
            OnUpdate();
        }

        /// <summary>
        /// Setting the timer to 1 makes this Update also run the per-second pass, which receives 1
        /// plus the frame's deltaTime.
        /// </summary>
        public void ForceUpdate()
        {
            timer = 1.0f;
            Update();
        }

        protected readonly List<TData> Objects = new List<TData>();
        private readonly List<TData> listUpdateSecond = new List<TData>();
        private readonly List<TData> listUpdateFrame = new List<TData>();

        public void Subscribe(iComponentData _data)
        {
            if (subscriptor != null)
            {
                subscriptor((TData)_data);
            }
        }

        public void Unsubscribe(iComponentData _data)
        {
            if (unsubscriptor != null)
            {
                unsubscriptor((TData)_data);
            }
        }

        /// <summary>
        /// Binds the settings to this component, names them '&lt;name&gt;_&lt;short name&gt;' and
        /// hides them from the hierarchy. It then registers them in ExistingSettings and stores
        /// them as a sub-asset of the database.
        /// </summary>
        private iComponentSettings InitSettings(TSettings _settings, [CanBeNull]DatabaseEntry _data, [NotNull]Database _db, string _name, [NotNull]string _categoryKey)
        {
            _settings.Init(this, _data, _categoryKey);
            _settings.name = _name + "_" + NameShort();
            _settings.hideFlags = HideFlags.HideInHierarchy;

            Debug.Log("Settings with name " + _settings.name + " created.");

            ExistingSettings.Add(_settings);
            EditorTools.SetDirtySafe(this);
            EditorTools.AddObjectToAsset(_settings, _db);
            return _settings;
        }

        /// <summary>
        /// For an entry (non-null _data), it also fetches or creates the category's defaults and
        /// signals a GUI change on them.
        /// </summary>
        private iComponentSettings MakeSettings([CanBeNull]DatabaseEntry _data, [NotNull]Database _db, string _name, [NotNull]string _categoryKey)
        {
            TSettings result = (TSettings)CreateInstance(typeof(TSettings));
            InitSettings(result, _data, _db, _name, _categoryKey);
            if (_data != null)
            {
                var defs = GetDefaults(_categoryKey);
                UnityEngine.GUI.changed = true;
                defs.OnGUIChanged();
            }
            return result;
        }

        public iComponentSettings MakeSettings([NotNull]DatabaseEntry _data, [NotNull]Database _db, [NotNull]string _categoryKey)
        {
            return MakeSettings(_data, _db, _data.id.ToString(), _categoryKey);
        }

        /// <summary>
        /// Clones the settings, then registers the copy under the entry's id, database and
        /// category, like newly made settings.
        /// </summary>
        public iComponentSettings DuplicateSettings([NotNull]iComponentSettings _settings, [NotNull]DatabaseEntry _entry)
        {
            TSettings result = Instantiate((TSettings)_settings);
            InitSettings(result, _entry, _entry.Owner, _entry.id.ToString(), _entry.GetCategoryKey());
            return result;
        }

        public void RemoveSettings(iComponentSettings _settings)
        {
            for (int i = ExistingSettings.Count - 1; i >= 0; i--)
            {
                if (object.ReferenceEquals(ExistingSettings[i], _settings))
                {
                    ExistingSettings.RemoveAt(i);
                    break;
                }
            }
            EditorTools.SetDirtySafe(this);
        }

        public iComponentData MakeData(EntityBase _entity)
        {
            var result = new TData();
            result.Init(_entity, this);
            return result;
        }

        protected virtual void OnEnable() { }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal class ComponentUpdate : Attribute
    {
        public UpdateEvent events;

        public ComponentUpdate(UpdateEvent _events)
        {
            events = _events;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    internal class SettingCategoryGlobal : Attribute
    { }
}
