// Stand-in for UnityEngine (Unity engine API): the player loop that calls the script messages, runs coroutines and Invoke, and ends destroyed objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        class Invocation { public MonoBehaviour owner; public string method; public float at, rate; }

        public static float FrameTime = 1f / 30f;
        public static bool QuitRequested { get; private set; }
        public static readonly List<Exception> Exceptions = new List<Exception>();

        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static event Action BeforeFrame;

        /// <summary>Runs one frame: Start, Update, Invoke, LateUpdate, coroutines, then end-of-frame work.</summary>
        public static void Frame()
        {
            Time.Advance(FrameTime);
            BeforeFrame?.Invoke();
            foreach (var b in behaviours.ToArray())
                if (b.isActiveAndEnabled && b.awoken && started.Add(b)) CallStart(b);
            Call("Update");
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.at) continue;
                if (!i.owner) { invokes.Remove(i); continue; }
                if (i.rate < 0) invokes.Remove(i); else i.at += Math.Max(i.rate, 1e-4f);
                Message(i.owner, i.method, null, -1);
            }
            Call("LateUpdate");
            // Coroutines that yielded null or WaitForSeconds resume here after LateUpdate, while
            // Unity resumes them after Update and before LateUpdate, so script code that relies on
            // that order runs in a different sequence in this stub.
            foreach (var c in coroutines.ToArray())
                if (!c.done && !(c.waiting is WaitForEndOfFrame) && Ready(c)) Step(c);
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.waiting is WaitForEndOfFrame) { c.waiting = null; Step(c); }
            foreach (var d in destroys.ToArray())
                if (d.Value <= Time.time) { destroys.Remove(d); Object.DestroyImmediate(d.Key); }
            if (QuitRequested) Quit();
        }

        /// <summary>Runs frames until the given game time has passed or the game quits.</summary>
        public static void Run(float seconds)
        {
            var end = Time.time + seconds;
            while (!QuitRequested && Time.time < end - FrameTime * 0.5f) Frame();
        }

        public static void RunFrames(int count) { for (int i = 0; i < count && !QuitRequested; i++) Frame(); }

        /// <summary>Sends OnApplicationPause to every script, as the device does when the app goes to the background and back.</summary>
        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

        internal static void RequestQuit() { QuitRequested = true; }

        static void Quit()
        {
            Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        /// <summary>Destroys every object and clears the loop, time and scenes, so that the game can start again in the same process.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToArray()) if (go && go.transform.parent == null) go.DestroyNow();
            GameObject.all.Clear();
            behaviours.Clear(); started.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); Exceptions.Clear();
            QuitRequested = false;
            BeforeFrame = null;
            Time.Reset();
            // The random generator is given the fixed seed 0 on each reset, so every run draws the
            // same numbers, while Unity seeds it with a different value at each start.
            Random.seed = 0;
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reload();
        }

        static void Broadcast(string message, object arg)
        {
            foreach (var b in behaviours.ToArray()) if (b.isActiveAndEnabled) Message(b, message, arg, arg == null ? 0 : 1);
        }

        static void Call(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.isActiveAndEnabled && started.Contains(b)) Message(b, message);
        }

        static void CallStart(Behaviour b)
        {
            var m = FindMethod(b.GetType(), "Start", 0);
            if (m == null) return;
            var result = Invoke(b, m, null);
            if (result is IEnumerator && b is MonoBehaviour) StartCoroutine((MonoBehaviour)b, (IEnumerator)result);
        }

        internal static void Register(Behaviour b) { behaviours.Add(b); }

        internal static void Wake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            Message(c, "Awake");
            if (c is Behaviour && ((Behaviour)c).isActiveAndEnabled) Message(c, "OnEnable");
        }

        internal static void EnableTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
            {
                if (!c) continue;
                if (!c.awoken) Wake(c);
                else if (c is Behaviour && ((Behaviour)c).enabled) Message(c, "OnEnable");
            }
            foreach (var child in go.transform.children.ToArray()) EnableTree(child.gameObject);
        }

        internal static void DisableTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, x => true);
                if (c is Behaviour && c.awoken && ((Behaviour)c).enabled) Message(c, "OnDisable");
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) DisableTree(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float at) { destroys.Add(new KeyValuePair<Object, float>(obj, at)); }

        internal static void Forget(Component c)
        {
            var b = c as Behaviour;
            if (b == null) return;
            behaviours.Remove(b);
            started.Remove(b);
            if (b is MonoBehaviour) { StopCoroutines((MonoBehaviour)b, x => true); invokes.RemoveAll(i => i.owner == b); }
        }

        internal static MethodInfo FindMethod(Type type, string name, int arity = -1)
        {
            var key = type.FullName + ":" + name + ":" + arity;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && (arity < 0 ? x.GetParameters().Length <= 1 : x.GetParameters().Length == arity) && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[key] = m;
        }

        /// <summary>Calls a script message by name, as Unity does; false when the object has no such method.</summary>
        internal static bool Message(Object target, string name, object arg = null, int arity = 0)
        {
            var m = FindMethod(target.GetType(), name, arity);
            if (m == null) return false;
            Invoke(target, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            return true;
        }

        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            if (routine == null) { c.done = true; return c; }
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.ToArray())
                if (c.owner == owner && which(c)) { c.done = true; coroutines.Remove(c); }
        }

        static bool Ready(Coroutine c)
        {
            if (c.waitFrame > Time.frameCount || Time.time < c.waitUntil) return false;
            var co = c.waiting as Coroutine;
            var op = c.waiting as AsyncOperation;
            return (co == null || co.done) && (op == null || op.isDone);
        }

        static void Step(Coroutine c)
        {
            c.waiting = null; c.waitUntil = 0; c.waitFrame = 0;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
                if (y is WaitForSeconds) c.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
                else if (y is WaitForEndOfFrame || y is Coroutine || y is AsyncOperation) c.waiting = y;
                else c.waitFrame = Time.frameCount + 1;
                return;
            }
        }

        static void Finish(Coroutine c) { c.done = true; coroutines.Remove(c); }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + time, rate = rate });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) { invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour owner, string method) { return invokes.Any(i => i.owner == owner && (method == null || i.method == method)); }
    }
}
