// Stand-in for UnityEngine (Unity engine API): JsonUtility, reading and writing the public and [SerializeField] fields as Unity's serializer sees them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Nodes = System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            return obj == null ? "" : Write(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            // Unity returns null for null or empty json and refuses types derived from
            // UnityEngine.Object, but this stub gives a new instance in both cases, building a
            // ScriptableObject through CreateInstance.
            var obj = Create(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json)) Fill(Nodes.JsonNode.Parse(json).AsObject(), objectToOverwrite);
        }

        static object Create(Type type)
        {
            return typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type, true);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var fields = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && !(t.Namespace == "UnityEngine" && typeof(Object).IsAssignableFrom(t)); t = t.BaseType)
                fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType)));
            return fields;
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
            // Any struct passes here, whereas Unity also requires [Serializable] on custom
            // structs.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || t.IsSerializable;
        }

        static Nodes.JsonNode Write(object value)
        {
            // A null field is written as JSON null in this stub, whereas Unity's serializer writes
            // an empty string, an empty array or a default-built object in its place.
            if (value == null) return null;
            var type = value.GetType();
            if (type.IsEnum) return Nodes.JsonValue.Create(Convert.ToInt64(value));
            if (type.IsPrimitive || value is string) return JsonSerializer.SerializeToNode(value, type);
            if (value is IList)
            {
                var array = new Nodes.JsonArray();
                foreach (var item in (IList)value) array.Add(Write(item));
                return array;
            }
            (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var obj = new Nodes.JsonObject();
            foreach (var f in Fields(type)) obj[f.Name] = Write(f.GetValue(value));
            return obj;
        }

        static object Read(Nodes.JsonNode node, Type type, object existing)
        {
            if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsEnum) return Enum.ToObject(type, node.GetValue<long>());
            if (type.IsPrimitive || type == typeof(string)) return node.Deserialize(type);
            if (type.IsArray || typeof(IList).IsAssignableFrom(type))
            {
                var items = node.AsArray();
                var elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = type.IsArray ? Array.CreateInstance(elem, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    var v = Read(items[i], elem, null);
                    if (type.IsArray) list[i] = v; else list.Add(v);
                }
                return list;
            }
            var obj = existing ?? Create(type);
            Fill(node.AsObject(), obj);
            return obj;
        }

        static void Fill(Nodes.JsonObject node, object obj)
        {
            foreach (var f in Fields(obj.GetType()))
            {
                Nodes.JsonNode v;
                if (node.TryGetPropertyValue(f.Name, out v)) f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj)));
            }
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
    }
}
