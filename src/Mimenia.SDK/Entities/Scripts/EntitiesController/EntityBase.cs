/*
 * The base for map entities, held as a ScriptableObject that owns per-entity component data built
 * from its EntityData. Create builds an entity from data or from saved JSON, registers it with an
 * EntitiesController and raises OnEntityCreate. Serialize and Deserialize round-trip its ID,
 * position, state and component data. State changes go through StateChange, so hooks, components
 * and listeners all see them. The view is built in two phases (instantiate and parent, then
 * initialise components and announce visibility), and Destroy removes the controller entry first,
 * then the view and the components.
 */
using System.Collections.Generic;
using System;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Mimenia.SDK.Entities
{
	public abstract class EntityBase : ScriptableObject, ISerializable<JsonObject>
	{
		#region Static
		
		public static event Action<EntityBase> OnEntityCreate;

		public static event Action<EntityBase, bool> OnEntityDestroy;
		
		public static event Action<EntityView, bool> OnEntityVisibility;
			
		public static event Func<EntityBase, bool> OnVisibilityConfirm;
		
		#endregion

		#region Events

		public event Action<bool> OnThisEntityDestroy;

		public event Action<EntityView, bool> OnThisEntityVisibility;
			
		public event Func<EntityBase, bool> OnThisVisibilityConfirm;

		#endregion

		#region Properties

		public new string name
		{
			// Reading name returns ToString, so data named Oak with ID 12 reads "Oak - 12",
			// whatever was assigned through the setter.
			get { return ToString(); }
			set { base.name = value; }
		}
		
		public override string ToString()
		{
			return EntityData.name + " - " + ID;
		}

		/// <summary>
		/// Уникальное ID.
		/// </summary>
		public ushort ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		/// <summary>
		/// Both values are unpacked from ID with EntityID, so they change whenever ID is
		/// reassigned.
		/// </summary>
		public bool IsDefault => EntityID.GetDefault(ID);

		public ushort IDLocal => EntityID.GetID(ID);

		/// <summary>
		/// Предмет не будет сохранен, если это верно.
		/// </summary>
		public bool IsTemporary { get; protected set; }

		/// <summary> Объект, который отображается игроку. </summary>
		[CanBeNull]
		public EntityView ViewObject { get; protected set; }

		/// <summary> Объект, который отображается игроку. </summary>
		[CanBeNull]
		public GameObject ViewGameObject => ViewObject != null ? ViewObject.gameObject : null;

		public Vector3 ViewObjectPosition
		{
			get
			{
				// With no view, the cached local position stands in. Create and ViewObjectDestroy
				// keep this cache filled, so a recreated view appears where the last one was.
				return ViewObject != null ? ViewObject.Transform.localPosition : viewObjectPosition;
			}
			set
			{
				viewObjectPosition = value;
				if (ViewObject != null)
				{
					ViewObject.Transform.localPosition = value;
				}
			}
		}
		
		public Vector3 ViewObjectWorldPosition
		{
			get
			{
				return ViewObject != null ? ViewObject.Transform.position : viewObjectPosition;
			}
			set
			{
			    // With no view, the setter does nothing and the getter falls back to the cached
			    // local position. With a view, the cache is refreshed from the resulting local
			    // position.
			    if (ViewObject != null)
			    {
			    	ViewObject.Transform.position = value;
			    	viewObjectPosition = ViewObject.Transform.localPosition;
			    }
			}
		}
		
		public Transform ViewObjectTransform => ViewObject != null ? ViewObject.Transform : null;

		public Transform BubbleNode => ViewObject != null ? ViewObject.BubbleNode : null;

		/// <summary>
		/// Текущий игрок, который создал EntityBase
		/// </summary>
		public Player Player => Controller.Player;

		/// <summary> Родительская сущность. </summary>
		public EntityBase Parent
		{
			get { return parent; }
			set
			{
				parent = value;
				// Обновим родителя модели
				ViewObjectUpdateParent();
			}
		}

		public JsonObject JSONData { get; set; }
		
		public EntitiesController.EntityDefault Defaults { get; set; }
		
		public virtual EntityData EntityData => _mEntityData;

		public EntityData EntityDataActual => _mEntityData;

		public EntityState CurrentEntityState
		{
			get { return m_currentEntityState; }
			// Goes through StateChange even when the value is unchanged, so assigning the current
			// state reruns every hook.
			set { StateChange(value); }
		}
		
		public event Action<EntityBase, EntityState> OnStateChangedEvent;
		
		#endregion

		#region Methods

		/// <summary> Вызывается, когда состояние Entity BeforeStateChanged.</summary>
		public void StateChange(EntityState _newState)
		{
			// OnStateChanged may replace the requested state. Components receive the final value
			// as a byte before m_currentEntityState is updated, so CurrentEntityState still holds
			// the old state during their callbacks.
			_newState = OnStateChanged(_newState);
            foreach (iComponentData data in componentData)
            {
            	data.OnStateChanged((byte)_newState);
            }
            m_currentEntityState = _newState;
			OnAfterStateChanged(_newState);
            OnStateChangedEvent.Execute(this, m_currentEntityState);
		}

		public void StateChange(iComponentData _sender, EntityState _newState)
	    {
	    	CurrentEntityState = _newState;
	    }

	    /// <summary>
	    /// Resets the state to 0, the value that Serialize treats as default and omits.
	    /// </summary>
	    public void StateReset(iComponentData _sender)
	    {
	    	StateChange(_sender, 0);
	    }	    

		/// <summary>
		/// Вызывается, когда меняется состояние.
		/// </summary>
		protected virtual EntityState OnStateChanged(EntityState _newState)
		{
			return _newState;
		}

		/// <summary>
		/// Вызывается после изменения.
		/// </summary>
		protected virtual void OnAfterStateChanged(EntityState _newState)
		{
		}

		/// <summary>
		/// Вызывается после изменения.
		/// </summary>
		protected virtual void OnLevelChanged(EntityLevelData _levelData)
		{
		}

		protected virtual void Init()
		{
		}

		/// <summary>
		/// Entity вызывается, когда он добавляется к карт или загружается. Вызывается после инициализации.
		/// </summary>
		public virtual void Start()
		{
		}
		
		/// <summary>
		/// Вызывается, когда Entity строится. (ViewObject становится видимым после строительства, но BuildCompleted воспроизводится слишком рано.)
		/// </summary>
		public virtual void OnEntityBuilt()
		{
		}

		#region Создание

		public static EntityBase Create(EntityData _data, Vector3 _position,
			ushort? _id = null, 
			EntitiesController _controller = null)
		{
			// Null data yields null, and a null controller means the current player's controller.
			if (_data == null) return null;
			
			if (_controller == null)
			{
				_controller = Player.Current.Entities;
			}
			
			// For a controller whose player is not current, the behaviour is swapped through
			// BehaviourModifiers. A behaviour type missing from that table makes the indexer throw
			// KeyNotFoundException.
			Type bahaviour = _controller.Player.IsCurrent()
				? _data.GetBehaviour()
				: EntityBase.BehaviourModifiers[_data.GetBehaviour()];

			EntityBase entity = (EntityBase) CreateInstance(bahaviour);
			entity._mEntityData = _data;

			// Установим ID
			entity.ID = _id ?? entity.ID;

			// Корректная позиция
			_position = _controller.Transform.worldToLocalMatrix.MultiplyVector(_position);

			// Устанавливаем внешний вид в позиции.
			entity.ViewObjectPosition = _position;

		    // components and componentData are filled in the same order, one data object per
		    // component, so index i in each list refers to the same component.
		    var m_data = _data.ComponentList();
		    entity.components = m_data;
		    entity.componentData = new List<iComponentData>(m_data.Count);
		    foreach (iComponent component in m_data)
		    {
                entity.componentData.Add(component.MakeData(entity));
		    }
            // Controller is set and the entity is added before the saved editor JSON and Init run,
            // so Init can already reach Controller, Player and component data.
            entity.Controller = _controller;

            _controller.AddEntity(entity);
			// Обработаем JSON информацию об пользователях
			string saved = EntitiesController.GetSerializedJSON(entity.ID);
			// Editor
			if (!string.IsNullOrEmpty(saved))
			{
				// The JsonUtility overwrite runs before Init, so Init sees the restored serialized
				// fields.
				entity.EditorDeserialize(saved);
			}
			entity.Init();
            // Event start
            _controller.RegisterStart(entity, false);

			OnEntityCreate.Execute(entity);

			return entity;
		}

		/// <summary>
		/// Reuses a registered entity with the same "eId" (default 0) and only moves it; otherwise
		/// builds a new entity from "sId" (default -1). Missing x or z keeps the existing
		/// coordinate, or 0 for a new entity, and y always comes from the existing entity. For
		/// example, {"eId":7,"x":3} for an entity at (1,2,5) gives (3,2,5).
		/// </summary>
		public static EntityBase Create(JsonObject _data, [NotNull] EntitiesController _controller)
		{
			ushort ID = _data.Get("eId", (ushort)0);
			
			EntityBase entity = _controller.GetEntityByID(ID);

			Vector3 def = entity == null ? Vector3.zero : entity.ViewObjectPosition;
			Vector3 pos = new Vector3(_data.Get("x", def.x), def.y, _data.Get("z", def.z));
			
			if (entity == null)
			{
				int prefID = _data.Get("sId", -1);
				
				EntityData data = EntityDatabase.instance[prefID];
				if (data == null) // if we dont' have that entity anymore
				{
					return null;
				}
				
				entity = EntityBase.Create(data, pos, ID, _controller);
			}
			else
			{
				entity.ViewObjectPosition = pos;
			}

			// Save JSON data
			entity.JSONData = _data;

			// Runs after Create, so a new entity's Init and start registration happen before its
			// saved component data and state arrive.
			entity.Deserialize(_data);

			return entity;
		}

		#endregion

		#region Уничтожение

		/// <summary>
		/// Уничтожает entity и удаляет его из контролера.
		/// </summary>
		public virtual void Destroy(bool _isClearing = false, bool _removeViewObject = true)
		{
			// Unity's overloaded equality reports a destroyed object as null, so a second Destroy
			// on the same entity returns here.
			if (this == null)
				return;

			// Removal and both destroy events come before the view and components are torn down,
			// so listeners can still read the view.
			Controller.RemoveEntity(this, _isClearing);

			OnThisEntityDestroy.Execute(_isClearing);
			OnEntityDestroy.Execute(this, _isClearing);

			if (_removeViewObject)
			{
				ViewObjectDestroy();
			}
			else
			{
				// When the GameObject is kept, component views are still disabled and the view is
				// detached from this entity, but ViewObject itself stays set.
				if (ViewObject != null)
				{
					foreach (iComponentData component in componentData)
					{
						component.OnViewDisable();
					}

					ViewObject.Entity = null;
				}
			}
			
			foreach (iComponentData component in componentData)
			{
				component.Destroy();
			}

			DestroyObject(this);
		}

		#endregion

		#region Сохранение

		public virtual void BeforeSerialize()
		{
		}
		
		/// <summary>
		/// Writes only differences. "eId" is always written; "sId" only for non-default entities;
		/// "x" and "z" only when there are no Defaults or the position differs; "st" only for a
		/// non-zero state; "cm" only if some component returns data. A default entity in its
		/// default place, in state 0 and with no component data, serializes as just {"eId": ID}.
		/// </summary>
		public virtual JsonObject Serialize()
		{
			Vector3 pos = ViewObjectPosition;

			JsonObject result = new JsonObject()
			{
				{"eId", ID}
			};

			// Link to the original data
			if ( !IsDefault )
			{
				result["sId"] = EntityData.id;
			}

			// Serialize position if different from default position.
			if ( Defaults == null || pos != Defaults.Position)
			{
				result["x"] = pos.x;
				result["z"] = pos.z;
			}

			// Serialize current entity if different from defaults
			if (CurrentEntityState != 0)
			{
				result["st"] = (byte)CurrentEntityState;
			}

			JsonObject components = null;
			foreach (iComponentData component in componentData)
			{
				JsonObject componentResult = component.Serialize();
				if (componentResult == null) continue;
				
				if (components == null) components = new JsonObject();
				// Each key is the component's NameShort, which Deserialize uses to match entries
				// back.
				components[component.NameShort()] = componentResult;
			}
			
			if (components != null) result["cm"] = components;

			JSONData = result;

			return result;
		}

		#endregion

		#region Загрузка

		/// <summary>
		/// Десериализовать данные.   Состояния должны быть json-образными.
		/// </summary>
		public virtual void Deserialize(JsonObject _data)
		{
			JsonObject components = _data.Get("cm", (JsonObject)null);
			if (components != null)
			{
			    foreach (var pair in components)
			    {
			        // Entries whose key matches no component are skipped.
			        iComponentData data = componentData.Find(t => t.NameShort() == pair.Key);
			        if (data != null)
			        {
			            data.Deserialize((JsonObject) pair.Value);
			        }
			    }
			}

			// State is applied after component data, so components see their restored values when
			// notified. A missing "st" resets the state to 0.
			CurrentEntityState = (EntityState)_data.Get("st", (byte)0);
		}
		
		public virtual void AfterDeserialize(JsonObject _data)
		{
		}

		#endregion
		
		#region Вид

		/// <summary>
		/// Создаёт объект внешнего вида для этой сущности и инициализирует его.
		/// </summary>
		public EntityView ViewObjectCreate(Vector3 _position)
		{
			ViewObjectPosition = _position;
			return ViewObjectCreate();
		}
		public EntityView ViewObjectCreate()
		{
			return ViewObjectCreate(EntityData);
		}
		
		protected bool IsInitializing
		{
			get;
			private set;
		}
		/// <summary>
		/// Создаёт объект вида для этой сущности в текущем месте из заданных данных.
		/// </summary>
		public EntityView ViewObjectCreate(EntityData _entity)
		{
			if (ViewObject != null)
				return ViewObject;

			EntityView result = ViewObjectCreateBase(_entity);

			return ViewObjectCreate(_entity, result);
		}

		/// <summary>
		/// The first phase: checks visibility, then instantiates and parents the GameObject without
		/// notifying components.
		/// </summary>
		private EntityView ViewObjectCreateBase(EntityData _entity)
		{
			if (ViewObject != null)
				return ViewObject;

			if (OnVisibilityConfirm != null)
			{
				// Each handler is called separately because invoking a multicast Func returns only
				// the last handler's result. Any false vetoes the view.
				foreach (Func<EntityBase, bool> single in OnVisibilityConfirm.GetInvocationList())
				{
					if (single(this) == false)
					{
						return null;
					}
				}
			}

			if (_entity == null)
			{
				Debug.LogError("EntityData is null! Cannot create object");
				return null;
			}

			//-------------------

			// инициализация...
			IsInitializing = true;

			//-------------------

			// Создаёт обьект 
			GameObject mViewObject = ViewObjectInstantiate(_entity);
			// Проверка на null
			if (mViewObject == null)
			{
				// вернуть null
				return null;
			}

			mViewObject.name = _entity.name;

			//-------------------

			// Получаем компонент EntityView или добавляем если не существует
			EntityView view = mViewObject.GetComponent<EntityView>();
			// A prefab without an EntityView gets one added.
			if (view == null)
			{
				view = mViewObject.AddComponent<EntityView>();
			}

			// Устанавливает позицию
			view.transform.localPosition = ViewObjectPosition;

			// Устанавливаем обьект
			view.Entity = this;
			// Копируем его в свойство
			ViewObject = view;
			
			// !!! Активируем обьект!
			view.gameObject.SetActive(true);

			ViewObjectUpdateParent();

			IsInitializing = false;
			
			return view;
		}

		/// <summary>
		/// The second phase: components get OnViewEnable before the view's IEntityView parts are
		/// initialised, then OnViewEnable and the visibility events run.
		/// </summary>
		private EntityView ViewObjectCreate(EntityData _entity, EntityView _view)
		{
			// проверка вида...
			var view = _view;
			// проверка на нулл
			if (view == null)
			{
				// выставляем инициализацию в false
				IsInitializing = false;

				// возвращает нулл
				return null;
			}

			//-------------------

			// инициализция в true
			IsInitializing = true;

			//-------------------

			// инициализация данных компонентов
			foreach (iComponentData component in componentData)
			{
				component.OnViewEnable(ViewObject);
			}

			foreach (IEntityView viewInterface in view.ViewInterfaces)
			{
		        viewInterface.Init(this, _entity);
			}

			OnViewEnable();

			// Reassigning the current state reruns StateChange, so the new view and components
			// reflect that state.
			CurrentEntityState = CurrentEntityState;

			// A handler above may have destroyed the view; returning here keeps visibility events
			// from firing for it.
			if (ViewObject == null)
			{
				Debug.LogError("View Object " + name + " got deleted during initialization event.");
				return null;
			}

			// Посылаем сообщение, что обьект виден игроку.
			OnThisEntityVisibility.Execute(ViewObject, true);

			// Checked again because OnThisEntityVisibility handlers may have removed the view.
			if (ViewObject != null)
			{
				OnEntityVisibility.Execute(ViewObject, true);
			}

			IsInitializing = false;

			return ViewObject;
		}

		/// <summary>
		/// Parents the view under the parent entity's ChildNode, or under the controller when there
		/// is no parent. If the parent has no view yet, the parent's view is built first, this view
		/// is moved into it, and the parent's second phase runs. If the parent's view is vetoed,
		/// this view stays where it is.
		/// </summary>
		private void ViewObjectUpdateParent()
		{
			if(ViewObject == null)
			{
				return;
			}

			Transform child;
			if ( parent != null)
			{
				if (parent.ViewObject != null)
				{
					child = parent.ViewObject.ChildNode;
				}
				else
				{
					// Создаём представление родителя
					EntityView view = parent.ViewObjectCreateBase(parent.EntityData);
					if (view == null)
					{
						return;
					}
					// Родившийся ребёнок будет внутри родителя
					ViewObject.Transform.SetParent(view.ChildNode, false);
					// Создаём детей
					parent.ViewObjectCreate(parent.EntityData, view);
					return;
				}
			}
			else
			{
				child = Controller.Transform;
			}
			// SetParent with false keeps the local position, so ViewObjectPosition ends up
			// relative to the chosen parent.
			ViewObject.Transform.SetParent(child, false);
		}

		/// <summary>
		/// Создает сущность View из Prefab в данных, переданных объекту.
		/// </summary>
		protected virtual GameObject ViewObjectInstantiate(EntityData _entity)
		{
			if (_entity.prefab == null)
				return null;

			// Deactivating the prefab makes the copy start inactive, so its Awake runs only when
			// it is activated after setup. The prefab is then re-enabled.
			_entity.prefab.SetActive(false);
			var obj = Instantiate(_entity.prefab);
			_entity.prefab.SetActive(true);

			return obj;
		}

		protected virtual void OnViewEnable() { }

		/// <summary> Уничтожает внешний вид для этой сущности и сбрасывает его на значение по умолчанию. </summary>
		public void ViewObjectDestroy()
		{
			if (ViewObject == null)
				return;

			// Keeps the last local position so that a later ViewObjectCreate places the new view
			// at the same spot.
			ViewObjectPosition = ViewObject.Transform.localPosition;

			OnThisEntityVisibility.Execute(ViewObject, false);
			OnEntityVisibility.Execute(ViewObject, false);
			
			// Exceptions from disable hooks are logged, so the GameObject is still destroyed
			// below.
			try
			{
				foreach (iComponentData component in componentData)
		        {
		        	component.OnViewDisable();
		        }

		        OnViewDisable();
			}
			catch (Exception e)
			{
				Debug.LogError(e + "\n" + e.StackTrace, ViewGameObject);
			}

			// Handlers may already have destroyed the view.
			if (ViewObject != null)
			{
				ViewObjectDestructor();
				ViewObject = null;
			}
		}

		protected virtual void ViewObjectDestructor()
		{
			// Уничтожаем текущий обьект
			Object.Destroy(ViewObject.gameObject);
		}

		protected virtual void OnViewDisable() { }

		public T GetViewComponent<T>() where T : Component
		{
			return ViewObject == null ? null : ViewObject.GetComponent<T>();
		}

		public T GetViewComponentInChildren<T>() where T : Component
		{
			return ViewObject == null ? null : ViewObject.GetComponentInChildren<T>(true);
		}

	    public T[] GetViewComponentsInChildren<T>() where T : Component
	    {
            return ViewObject == null ? null : ViewObject.GetComponentsInChildren<T>(true);
	    }

		#endregion
		
		#region Components

		public List<iComponentData> GetData()
		{
			return componentData;
		}

		protected TComp GetComponent<TComp>() where TComp : ScriptableObject, iComponent
		{
			// Returns the first component of the type, or null.
			return components.Find(t => t is TComp) as TComp;
		}

		public TData GetData<TData>() where TData : class, iComponentData
		{
			return componentData.Find(t => t is TData) as TData;
		}
		
		public iComponentData GetData(Type _type)
		{
			return componentData.Find(_type.IsInstanceOfType);
		}
		
		public TSettings GetSettings<TSettings>() where TSettings : class, iComponentSettings
		{
			// Returns the settings of the first component data whose settings are TSettings, or
			// null when none match.
			return componentData.Find(t => t.GetSettings is TSettings)?.GetSettings as TSettings;
		}
		
		#endregion
		
		#region Editor

		public void EditorDeserialize(string _json)
		{
			// Overwrites this object's serialized fields from the JSON and leaves the rest
			// unchanged.
			JsonUtility.FromJsonOverwrite(_json, this);
		}

		#endregion
		
		#endregion

		private ushort _ID;
		
		private EntityData _mEntityData;

		private EntityState m_currentEntityState;

		private List<ScriptableObject> components;
		
		/// <summary>
		/// In the same order as components; built once in Create.
		/// </summary>
		private List<iComponentData> componentData;
		
		/// <summary> Позиция для внешнего вида. </summary>
		private Vector3 viewObjectPosition;

		[NonSerialized]
		public EntitiesController Controller;

		private EntityBase parent;

		private static Dictionary<Type, Type> BehaviourModifiers;

		/// <summary>
		/// Fills BehaviourModifiers once for each EntityBase subtype that ScriptInfo reports. A
		/// subtype with an EntityFriendsSwitchBehaviour attribute maps to the last attribute's
		/// target. One with EntityFriendKeepBehaviour maps to itself, and any other maps to
		/// EntityDefault. Create uses this table for entities of players other than the current
		/// one.
		/// </summary>
		static EntityBase()
		{
			ScriptInfo _entityInfo = ScriptInfo.GetOnce(typeof(EntityBase), false, false);

			BehaviourModifiers = new Dictionary<Type, Type>();
			foreach (Type _subType in _entityInfo.Subtypes)
			{
				EntityFriendsSwitchBehaviourAttribute[] entityFriendsSwitchBehaviourAttribute = _subType.GetCustomAttributes<EntityFriendsSwitchBehaviourAttribute>(true);
				if (entityFriendsSwitchBehaviourAttribute.Length > 0)
				{
					BehaviourModifiers.Add(_subType, entityFriendsSwitchBehaviourAttribute.Last().TargetBahviour);
					continue;
				}

				bool isFriendly = _subType.GetCustomAttributes<EntityFriendKeepBehaviourAttribute>(true).Length > 0;
				if (isFriendly)
				{
					BehaviourModifiers.Add(_subType, _subType);
					continue;
				}

				BehaviourModifiers.Add(_subType, typeof(EntityDefault));
			}
		}
	}
}
