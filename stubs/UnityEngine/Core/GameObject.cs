// Stand-in for UnityEngine (Unity engine API): GameObject, a named holder of components in the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad, building;
        bool activeSelfValue = true;

        /// <summary>
        /// Any string is accepted as a tag and CompareTag below only compares strings, while Unity
        /// throws when an undefined tag is assigned and logs an error when CompareTag is given one.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy { get { return !destroyed && !building && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public bool isStatic { get; set; }
        /// <summary>
        /// Every object reports the active scene here, unlike Unity, where an object belongs to the
        /// scene it was loaded or created in and objects kept with DontDestroyOnLoad move to a
        /// scene of their own.
        /// </summary>
        public Scene scene { get { return SceneManager.GetActiveScene(); } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            var rect = components.Contains(typeof(RectTransform));
            transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        GameObject(bool building) { this.building = building; all.Add(this); }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour) EngineLoop.Register((Behaviour)c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rect = new RectTransform();
                rect.gameObject = this;
                rect.CopyFrom(transform);
                components[components.IndexOf(transform)] = rect;
                transform = rect;
                return rect;
            }
            foreach (var required in RequiredBy(type))
                if (GetComponent(required) == null) AddComponent(required);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy) EngineLoop.Wake(c);
            return c;
        }

        static IEnumerable<Type> RequiredBy(Type type)
        {
            foreach (var a in type.GetCustomAttributes(true).Where(a => a.GetType().Name == "RequireComponent"))
                foreach (var f in a.GetType().GetFields())
                    if (f.FieldType == typeof(Type) && f.GetValue(a) != null && !((Type)f.GetValue(a)).IsAbstract) yield return (Type)f.GetValue(a);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => c && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return components.Where(c => c && c is T).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => c && type.IsInstanceOfType(c)).ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren<Component>(false).FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children.ToArray()) Collect(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents<T>());
            return result.ToArray();
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            var wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (wasActive && !activeInHierarchy) EngineLoop.DisableTree(this);
            else if (!wasActive && activeInHierarchy) EngineLoop.EnableTree(this);
        }

        public bool CompareTag(string value) { return tag == value; }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            var received = false;
            foreach (var c in components.ToArray())
                if (c && (!(c is Behaviour) || ((Behaviour)c).enabled)) received |= EngineLoop.Message(c, methodName, value, -1);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored, so a broadcast that no component receives logs
            // nothing, unlike Unity, which logs an error for RequireReceiver.
            foreach (var c in GetComponentsInChildren<Component>()) EngineLoop.Message(c, methodName, value, -1);
        }

        public static GameObject Find(string name)
        {
            foreach (var go in all.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    var path = name.TrimStart('/');
                    var first = path.Split('/')[0];
                    if (go.transform.parent == null && go.name == first)
                    {
                        var t = go.transform.Find(path.Substring(first.Length).TrimStart('/'));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                }
                else if (go.name == name) return go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return all.Where(g => g && g.activeInHierarchy && g.tag == tag).ToArray(); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) EngineLoop.DisableTree(this);
            destroyed = true;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray()) if (!(c is Transform)) c.DestroyNow();
            transform.SetParent(null, false);
            transform.destroyed = true;
            all.Remove(this);
        }

        internal GameObject CloneTree(Dictionary<object, object> map)
        {
            var clone = new GameObject(true) { name = name, tag = tag, layer = layer, activeSelfValue = activeSelfValue };
            map[this] = clone;
            foreach (var c in components)
            {
                if (!c) continue;
                var copy = (Component)Serialized.CreateLike(c);
                map[c] = copy;
                clone.Attach(copy);
                if (c is Transform) clone.transform = (Transform)copy;
            }
            clone.transform.CopyFrom(transform);
            foreach (var child in transform.children)
                child.gameObject.CloneTree(map).transform.SetParent(clone.transform, false);
            return clone;
        }

        internal void ActivateTree()
        {
            building = false;
            foreach (var t in transform.GetComponentsInChildren<Transform>(true)) t.gameObject.building = false;
            if (activeInHierarchy) EngineLoop.EnableTree(this);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
