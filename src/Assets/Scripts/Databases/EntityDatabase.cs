/*
 * Database of EntityData entries, reached through the static instance property, with per-category
 * settings (icon, behaviour, components) and lookups by id, name, category and behaviour type.
 * Recipe queries read each entry's ComponentJobQueueSettings to find which entities produce or use
 * an item and what a given level newly offers. Producers come from a serialized per-item-id array
 * when the id falls inside it; otherwise all entries are scanned on every call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using JetBrains.Annotations;
using UnityEngine;
using Mimenia.SDK.Entities;

#pragma warning disable 649 
public class EntityDatabase : Database
{
	public TypeSerialized DefaultBehaviour;
	public int maxRecepies;

	[Serializable]
	public class CategorySettings
	{
		public Sprite Icon;
		public TypeSerialized CustomBehaviour;
		public List<ScriptableObject> Components = new List<ScriptableObject>();

		public EntityCategory category;
		public EntityCategory parentCategory;

        /// <summary>
        /// Проверяет есть ли в _components все необходимые компоненты из RequireComponent(s) класса _script
        /// </summary>
        public static void CheckRequiredComponents(Type _script, List<ScriptableObject> _components)
        {
            // Reads RequireComponent attributes, inherited ones too, and adds each named type's
            // component from instance.Components to the list unless already present. It takes up
            // to three types per attribute and skips nulls.
            if (_script == null)
                return;
            if (!Attribute.IsDefined(_script, typeof (RequireComponent), true))
                return;

			var reqs = _script.GetCustomAttributes(typeof (RequireComponent), true);

			foreach (RequireComponent req in reqs) 
			{
				Type[] types = {req.m_Type0, req.m_Type1, req.m_Type2};
				
				foreach(var type in types)
					if(type != null)
					{
						var c = (ScriptableObject)instance.Components.RequestComponent(type);
						if (_components.IndexOf(c) < 0)
							_components.Add(c);
					}
			}
        }
    }

	[SerializeField]
	private ProducerInfo[] producers = new ProducerInfo[0];
	public List<CategorySettings> categorySettings = new List<CategorySettings>();

	public int storeId = 1;

	public CategorySettings GetSettings(EntityCategory _category)
	{
		// Returns null when no settings exist for the category.
		return categorySettings.Find(t => t.category == _category);
	}

	[Serializable]
	/// <summary>
	/// Аля Lazy, но храним массив Entity для каждого itemID
	/// </summary>
	private class ProducerInfo
	{
		public List<EntityData> List = new List<EntityData>();

		/// <summary>
		/// The conversions let producers[id] be returned directly as an EntityData (via First(null)
		/// on List) or as the list; a null info converts to null.
		/// </summary>
		public static implicit operator ProducerInfo(List<EntityData> _list)
		{
			return new ProducerInfo{List = _list};
		}
		public static implicit operator EntityData(ProducerInfo _info)
		{
			return _info != null ? _info.List.First(null) : null;
		}
		public static implicit operator List<EntityData>(ProducerInfo _info)
		{
			return _info != null ? _info.List : null;
		}

	}

	public class NewsReport
	{
		public struct EntityCapacity
		{
			public EntityData Entity;
			public int Count;

			public EntityCapacity(EntityData _entity, int _count)
			{
				Entity = _entity;
				Count = _count;
			}
		}

		public List<EntityData> NewEntities = new List<EntityData>();
		public List<ItemData> NewReceipes = new List<ItemData>();
		public List<EntityCapacity> IncreasedCapacity = new List<EntityCapacity>();
		public List<EntityBase> Unlocked = new List<EntityBase>();
	}

	public static NewsReport GetNews(int _level)
	{
		var info = new NewsReport();
		// An entity counts as new only when its first pack unlocks at _level and its behaviour is
		// not exactly EntityAnimal; subclasses of it are still listed.
		foreach (EntityData e in instance.entries)
		{
			var pack = e.shopPacks.Length > 0 ? e.shopPacks[0] : null;
			if (pack != null && pack.level == _level && e.GetBehaviour() != typeof(EntityAnimal))
				info.NewEntities.Add(e);

			ComponentJobQueueSettings jobQueue = e.GetSettings<ComponentJobQueueSettings>();
			// Lists recipes unlocking at _level whose item category value is above Currency.
			if (jobQueue != null)
				foreach (var recipe in jobQueue.RecipeList)
					if (recipe.Item.Data.Category > ItemCategory.Currency && recipe.Level == _level)
						info.NewReceipes.Add(recipe.Item.Data);
		}

		// Unlockables come from the current player's entities, not the database, and each is cast
		// to EntityBase, so an implementer of another type makes the cast throw.
		var unlockables = Player.Current.Entities.GetEntities<IUnlockable>();
		foreach (var target in unlockables)
			if (target.GetUnlockLevel() == _level)
				info.Unlocked.Add((EntityBase)target);

		return info;
	}

	public EntityData this[int id] { get { return (EntityData) base[id]; } }

	public EntityData this[string _name]
	{
		get
		{
			return (EntityData)entries.Find(e => e.name == _name);
		}
	}

	/// <summary> Получает прибор, выдающий указанный итем - в базе данных должны быть указаны рецепты. </summary>
	/// <returns>
	/// Первую сущность в списке получения предметов</returns>
	[CanBeNull]
	public EntityData GetProducer(int _itemId)
	{
		// A cached id returns the cached entry; any other id is searched with FindProducer, whose
		// result is not stored.
		if (producers.IsInRange(_itemId))
			return producers[_itemId];
		return FindProducer(_itemId);
	}

	/// <returns>
	/// Список сущностей, которые выдают указанный предмет
	/// </returns>
	[CanBeNull]
	public List<EntityData> GetProducers(int _itemId)
	{
		if (producers.IsInRange(_itemId))
			return producers[_itemId];
		return FindProducer(_itemId);
	}

	/// <summary>
	/// Геттер для producers
	/// </summary>
	/// <seealso cref="producers"/>
	private ProducerInfo FindProducer(int _itemId)
	{
		// Negative ids and items nobody produces both give null, not an empty list.
		if (_itemId < 0)
			return null;

		ProducerInfo info = null;

		foreach (EntityData e in entries)
		{
			//добываемое животное
			ComponentJobQueueSettings jobQueue = e.GetSettings<ComponentJobQueueSettings>();
			if (jobQueue != null && jobQueue.GotRecipe(_itemId))
			{
				if (info == null)
					info = new ProducerInfo();
				info.List.Add(e);
			}
		}

		return info;
	}

	public List<EntityData> GetUsers(int itemID)
	{
		// Unlike GetProducers, never returns null: an empty list when no entry matches.
		var users = new List<EntityData>();

		foreach (EntityData data in entries)
		{
			ComponentJobQueueSettings jobQueue = data.GetSettings<ComponentJobQueueSettings>();
			if (jobQueue != null && jobQueue.GotRecipe(itemID))
			{
				users.Add(data);
			}
		}

		return users;
	}

	public DatabaseEntry GetByName(string pName)
	{
		return entries.Find(e => ((EntityData) e).name.Equals(pName));
	}

	public List<DatabaseEntry> GetByCategory(EntityCategory cat)
	{
		return entries.FindAll(e => ((EntityData) e).Category == cat);
	}

	public List<DatabaseEntry> GetByCategory(params EntityCategory[] cat)
	{
		// Matches entries whose category is any of the listed ones.
		return entries.FindAll(e => cat.Contains(((EntityData) e).Category));
	}

	public List<DatabaseEntry> GetByBehaviour<TBehaviour>() where TBehaviour : EntityBase
	{
		// IsAssignableFrom counts behaviours derived from TBehaviour as matches.
		return entries.FindAll(e => typeof(TBehaviour).IsAssignableFrom(((EntityData)e).GetBehaviour()));
	}

	/// <summary>
	/// Возвращает ссылку на стандартное хранилище объектов проекта
	/// </summary>
	public static EntityDatabase instance
	{
		get
		{
			return DataManager.entities;
		}
	}

	public interface IUnlockable
	{
		int GetUnlockLevel();
		bool IsRepaired { get; }

		event Action OnRepaired;
	}

	#region Overrides of Database

	public override string GetCategory(byte _index)
	{
		// Enum ToString gives the member name, or the number as text when no member has that
		// value.
		return ((EntityCategory) _index).ToString();
	}

	#endregion
}

#pragma warning restore 649 
