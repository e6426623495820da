// Stand-in for UnityEngine (Unity engine API): the field copy that Unity's serializer does when it instantiates an object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Serialized
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        static readonly HashSet<Type> core = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(ScriptableObject), typeof(GameObject) };

        public static object CreateLike(object original)
        {
            var type = original.GetType();
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        static FieldInfo[] FieldsOf(Type type)
        {
            FieldInfo[] result;
            if (cache.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && !core.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (t.Assembly == engine || IsSerializedField(f)) list.Add(f);
                }
            return cache[type] = list.ToArray();
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (!f.IsPublic && !f.GetCustomAttributes(true).Any(a => a.GetType().Name == "SerializeField")) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            // Any struct counts as serializable here, whereas Unity requires a custom struct to be
            // marked Serializable.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            // Nested lists and lists of arrays pass this check, whereas Unity does not serialize
            // them.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);
        }

        public static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in FieldsOf(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            // A null field stays null in the copy, whereas Unity fills a null field of a
            // serializable class with a new instance.
            if (value == null || value is string || value is Delegate || value.GetType().IsValueType) return value;
            object mapped;
            // References shared between fields stay shared in the copy, whereas Unity's serializer
            // gives each field its own copy.
            if (map.TryGetValue(value, out mapped)) return mapped;
            if (value is Object) return value;
            var type = value.GetType();
            if (value is Array)
            {
                var array = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList && type.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (var item in (IList)value) list.Add(Copy(item, map));
                return list;
            }
            if (value is IDictionary && type.IsGenericType)
            {
                var dict = (IDictionary)Activator.CreateInstance(type);
                map[value] = dict;
                foreach (DictionaryEntry e in (IDictionary)value) dict[e.Key] = Copy(e.Value, map);
                return dict;
            }
            if (!type.IsSerializable && type.Assembly != engine) return value;
            var clone = CreateLike(value);
            map[value] = clone;
            CopyFields(value, clone, map);
            return clone;
        }
    }
}
