/*
 * Stores named, typed values on database entries. FilterValuesGlobalData lists value names and
 * types. FilterValues.GetValue, or the DatabaseEntry extension, finds the entry's
 * FilterValuesLocalData through its ComponentFilterSettings and reads the value by key, falling
 * back to the given default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;

public class FilterValuesGlobalData : FilterGlobalData
{
	public enum ValueType
	{
		Int ,
		String ,
		Item ,
		Entity ,			
		Bool ,			
		Float ,
		Object ,
        Task ,
    }

	[Serializable]
	public class ValueSetting
	{ 
		public string Name;

		[SerializeField]
		ValueType type;

		public ValueSetting()
		{
			Name = string.Empty;
			Type = ValueType.Int;
		}

		public ValueType Type {
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public object Default {				
			get
			{
				// Int gives a boxed 0, Bool gives false and Float gives 0f; String and the
				// reference types give null.
				switch (Type)
				{

					case ValueType.Int:
						return 0;
					case ValueType.String:
						return null;						
					case ValueType.Bool:
						return false;
					case ValueType.Float:
						return (float)0;

				}

				return null;
			}
		}

		public Type CastType {
			get
			{
				switch (Type)
				{
					case ValueType.Int:
						return typeof(int);
					case ValueType.String:
						return typeof(string);
					case ValueType.Item:
						return typeof(ItemData);
					case ValueType.Entity:
						return typeof(EntityData);
					case ValueType.Bool:
						return typeof(bool);
					case ValueType.Float:
						return typeof(float);
					case ValueType.Object:
						return typeof(UnityEngine.Object);
                    case ValueType.Task:
                        return typeof(TaskData);
                }

				// A stored type outside the enum is reset to Int here, so reading CastType also
				// rewrites the setting; for example, a stored 99 becomes Int.
				Type = ValueType.Int;
				return typeof(int);
			}
		}
	}

	public List<ValueSetting> ValueNames = new List<ValueSetting>();
}

namespace Mimenia.SDK
{

    public static class _FilterValuesHelper
    {
        /// <summary>
        /// Extension form, so callers can write entry.GetValue&lt;int&gt;("hp") instead of naming
        /// FilterValues.
        /// </summary>
        public static T GetValue<T>(this DatabaseEntry _entity, string _key, T _default = default(T))
        {
            return FilterValues.GetValue(_entity, _key, _default);
        }
    }

	public class FilterValues : Filter<FilterValuesGlobalData, FilterValuesLocalData>
    {
        public override string GetFilterName()
        {
            return "Values";
        }
        public override string GetFilterDescription()
        {
            return "Allows to store values by names";
        }

        public static T GetValue<T>(DatabaseEntry _entity, string _key, T _default = default(T))
        {
            FilterValuesLocalData data = GetLocals(_entity);
            // Returns _default when the entry has no filter settings or no FilterValuesLocalData;
            // for example, GetValue(entry, "hp", 5) then yields 5.
            if (data == null)
                return _default;

            return data.GetValue(_key, _default);
        }        
    }
}
