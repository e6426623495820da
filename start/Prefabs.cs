// Prefabs and scene objects in their plainest working form: what the editor's files would hold, made in code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Start
{
    /// <summary>
    /// Every object is made inactive, filled, then activated, so Awake sees filled fields.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>
        /// Limits recursion: a top object at depth 0 gets blank children and values down to depth
        /// 3, and no deeper.
        /// </summary>
        const int MaxDepth = 3;
        /// <summary>
        /// DeclaredOnly because Fill walks the base types itself; without it, inherited fields
        /// would be visited once per level.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>An object holding a T whose serialized fields are filled as Unity's loader would: empty arrays and lists,
        /// new serializable values, "" strings, and a blank child or placeholder asset for each unset reference. Awake runs once it is filled.</summary>
        public static T Make<T>(string name, Transform parent = null, bool active = true, Action<T> setup = null) where T : Component
        {
            // The object stays inactive through setup, so Awake runs only at SetActive, after both
            // Fill and setup.
            var component = (T)Make(typeof(T), name, parent, 0);
            setup?.Invoke(component);
            component.gameObject.SetActive(active);
            return component;
        }

        /// <summary>
        /// Same as the generic Make, but takes a runtime type and has no setup step.
        /// </summary>
        public static Component Make(Type type, string name, Transform parent, bool active)
        {
            var component = Make(type, name, parent, 0);
            component.gameObject.SetActive(active);
            return component;
        }

        static Component Make(Type type, string name, Transform parent, int depth)
        {
            // Every made object carries a RectTransform, so it can sit under a UI canvas.
            var go = new GameObject(name, typeof(RectTransform));
            // Inactive before AddComponent, so the new component does not Awake before its fields
            // are filled.
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            // When a Transform or RectTransform is requested, the object's own transform is
            // returned, since a second one cannot be added.
            var component = type == typeof(RectTransform) || type == typeof(Transform) ? go.transform : go.AddComponent(type);
            // Fills every component on the object, including the transform and any added along
            // with the requested type.
            foreach (var c in go.GetComponents<Component>()) Fill(c, go.transform, depth);
            return component;
        }

        /// <summary>Fills the unset serialized fields of an object (a component or a serializable value) as Unity's loader would.</summary>
        public static void Fill(object target, Transform holder, int depth = 0)
        {
            // Walks up the class chain and stops at Unity's own assembly and at object. Only the
            // game's declared fields are filled.
            for (var t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    // Skips readonly, const and [NonSerialized] fields.
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    // A non-public field counts only if it has an attribute named SerializeField.
                    if (!f.IsPublic && !f.GetCustomAttributes(true).Any(a => a.GetType().Name == "SerializeField")) continue;
                    var current = f.GetValue(target);
                    // A Unity object counts as set only if it converts to true, so a destroyed
                    // reference is refilled. Boxed value types are never null, so structs are
                    // always skipped.
                    if (current is Object ? (Object)current : current != null) continue;
                    // When Blank returns null, the field keeps its value.
                    var value = Blank(f.FieldType, f.Name, holder, depth);
                    if (value != null) f.SetValue(target, value);
                }
        }

        static object Blank(Type type, string name, Transform holder, int depth)
        {
            if (type == typeof(string)) return "";
            // Only one-dimensional arrays get an empty array; arrays with more dimensions stay
            // null.
            if (type.IsArray) return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            // A missing GameObject becomes a blank child one level deeper, until MaxDepth.
            if (type == typeof(GameObject)) return depth < MaxDepth ? Make(typeof(RectTransform), name, holder, depth + 1).gameObject : null;
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4);
            if (type == typeof(Material)) return new Material(Shader.Find("Sprites/Default"));
            if (typeof(Component).IsAssignableFrom(type))
            {
                // An existing singleton of the exact type is reused. A singleton type with no
                // instance yet gets null rather than a second copy.
                if (type.IsAbstract || type.IsInterface || depth >= MaxDepth) return null;
                var existing = Singleton(type);
                if (existing != null || IsSingleton(type)) return existing;
                return Make(type, name, holder, depth + 1);
            }
            // Other Unity assets, abstract types, interfaces, structs and delegates are left
            // unset.
            if (typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsValueType || typeof(Delegate).IsAssignableFrom(type)) return null;
            // Plain values need [Serializable] and a public parameterless constructor. They are
            // then filled one level deeper.
            if (!type.IsSerializable || type.GetConstructor(Type.EmptyTypes) == null) return null;
            var value = Activator.CreateInstance(type);
            if (depth < MaxDepth) Fill(value, holder, depth + 1);
            return value;
        }

        static Component Singleton(Type type)
        {
            // FindObjectsOfTypeAll includes inactive objects, so a singleton made inactive is
            // still found. Only the exact type matches, not subclasses.
            return IsSingleton(type) ? Resources.FindObjectsOfTypeAll<Component>().FirstOrDefault(c => c.GetType() == type) : null;
        }

        /// <summary>A class that keeps its one scene instance in a static field: references to it point at the scene's object.</summary>
        static bool IsSingleton(Type type)
        {
            // True when any class from type up to MonoBehaviour declares a static field or
            // property of its own type, such as a static Instance.
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                if (t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Any(f => f.FieldType == t)
                    || t.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Any(p => p.PropertyType == t))
                    return true;
            return false;
        }
    }
}
