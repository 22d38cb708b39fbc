// Stand-in for the Unity engine (not the engine itself): the player loop. It keeps the loaded
// scene's objects, sends the lifecycle messages, runs coroutines, Invoke timers and delayed
// destruction, and steps physics once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static bool building;
        internal static bool inFrame;
        internal static readonly List<string> Exceptions = new List<string>();

        class Timer { public MonoBehaviour target; public string method; public float time; }
        static readonly List<Timer> invokes = new List<Timer>();
        static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject go) => Objects.Add(go);

        // ---------------- messages ----------------

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                if (m != null) break;
            }
            return methods[(type, name)] = m;
        }

        internal static void Send(MonoBehaviour mb, string message, object arg = null)
        {
            var m = Method(mb.GetType(), message);
            if (m == null || mb.destroyed) return;
            try
            {
                m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
            }
        }

        internal static void Report(Exception e)
        {
            string text = $"{e.GetType().Name}: {e.Message}\n{e.StackTrace}";
            Exceptions.Add(text);
            Console.WriteLine(text);
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Send(mb, "Awake");
        }

        static void Enable(MonoBehaviour mb)
        {
            if (mb.enableSent || !mb.enabled || mb.destroyed) return;
            mb.enableSent = true;
            Send(mb, "OnEnable");
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.enableSent) return;
            mb.enableSent = false;
            Send(mb, "OnDisable");
        }

        static void Wake(GameObject go)
        {
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                if (!go.activeInHierarchy) return;
                Awake(mb);
                Enable(mb);
            }
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb && !building && c.gameObject.activeInHierarchy)
            {
                Awake(mb);
                Enable(mb);
            }
        }

        internal static void Activated(GameObject go)
        {
            if (!building) Wake(go);
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                Disable(mb);
                mb.StopAllCoroutines();
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Enable(mb);
            else Disable(mb);
        }

        /// <summary>The engine's serializer leaves no array field null.</summary>
        internal static void FillSerializedArrays(Component c)
        {
            // Only array fields are filled in this stub; Unity's serializer also gives serialized
            // List<T> fields and serializable class fields a value instead of null.
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType.IsArray && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(c) == null)
                        f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
        }

        internal static IEnumerable<T> Find<T>(bool includeInactive) where T : Object
        {
            foreach (var go in Objects.ToList())
            {
                if (go.destroyed || !(includeInactive || go.activeInHierarchy)) continue;
                if (go is T g) yield return g;
                foreach (var c in go.GetComponents<T>()) yield return c;
            }
        }

        // ---------------- coroutines, timers, destruction ----------------

        internal static void Advance(Coroutine co)
        {
            if (co.done) return;
            co.frame = Time.frameCount;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Report(e); more = false; }
            if (!more)
            {
                co.done = true;
                co.owner.coroutines.Remove(co);
                return;
            }
            object y = co.routine.Current;
            if (y is WaitForSeconds w) co.waitUntil = Time.time + w.seconds;
            else if (y is IEnumerator nested && !(y is CustomYieldInstruction)) y = co.owner.StartCoroutine(nested);
            co.waiting = y;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waiting)
            {
                case WaitForSeconds _: return Time.time >= co.waitUntil;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine child: return child.done;
                default: return true;
            }
        }

        internal static void ScheduleInvoke(MonoBehaviour mb, string method, float delay) =>
            invokes.Add(new Timer { target = mb, method = method, time = Time.time + delay });

        internal static void CancelInvoke(MonoBehaviour mb, string method) =>
            invokes.RemoveAll(i => i.target == mb && i.method == method);

        internal static void ScheduleDestroy(Object obj, float t) =>
            destroys.Add((obj, t <= 0f ? float.NegativeInfinity : Time.time + t));

        static void FlushDestroys()
        {
            var due = destroys.Where(d => d.time <= Time.time).ToList();
            destroys.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var t in go.transform.SelfAndDescendants().Reverse().ToList())
                {
                    var g = t.gameObject;
                    foreach (var c in g.components.ToList()) DestroyComponent(c);
                    g.destroyed = true;
                    Objects.Remove(g);
                }
                go.transform.SetParent(null, false);
            }
            else if (obj is Component c) DestroyComponent(c);
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                mb.StopAllCoroutines();
                if (mb.awoken) Send(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---------------- scenes ----------------

        internal static readonly Dictionary<int, (string name, Action build)> Scenes = new Dictionary<int, (string, Action)>();
        internal static int activeScene = -1;
        static int pendingScene = -1;

        internal static void RequestScene(int index)
        {
            pendingScene = index;
            if (!inFrame) LoadPending();
        }

        static void LoadPending()
        {
            if (pendingScene < 0) return;
            int index = pendingScene;
            pendingScene = -1;
            Clear();
            activeScene = index;
            building = true;
            try { Scenes[index].build(); }
            finally { building = false; }
            foreach (var go in Objects.ToList())
                if (!go.destroyed && go.activeInHierarchy) Wake(go);
            FlushDestroys();
        }

        internal static void Clear()
        {
            foreach (var go in Objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            Objects.Clear();
            invokes.Clear();
            destroys.Clear();
            Physics.Clear();
        }

        // ---------------- the frame ----------------

        internal static void Step(float dt)
        {
            Time.Advance(dt);
            inFrame = true;
            try
            {
                // Start, once, before a script's first Update.
                foreach (var mb in Live())
                    if (mb.awoken && !mb.started && mb.isActiveAndEnabled)
                    {
                        mb.started = true;
                        Send(mb, "Start");
                    }

                UI.Button.ClickPending();
                foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) Send(mb, "Update");

                foreach (var mb in Live())
                    foreach (var co in mb.coroutines.ToList())
                        if (!co.done && co.frame != Time.frameCount && Ready(co)) Advance(co);

                foreach (var t in invokes.Where(i => i.time <= Time.time).ToList())
                {
                    invokes.Remove(t);
                    if (!t.target.destroyed) Send(t.target, t.method);
                }

                foreach (var go in Objects.ToList())
                    if (!go.destroyed && go.activeInHierarchy)
                        foreach (var c in go.components.ToList())
                            if (!c.destroyed && (!(c is Behaviour b) || b.enabled)) c.EngineTick();

                foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) Send(mb, "LateUpdate");

                // Physics steps once per frame, after LateUpdate, with the frame's deltaTime, and
                // no FixedUpdate is sent from this loop; Unity instead steps physics on a fixed
                // timestep, zero or more times a frame, calling FixedUpdate before each step and
                // before Update.
                if (Time.deltaTime > 0f) Physics.Step(Time.deltaTime);
                FlushDestroys();
            }
            finally { inFrame = false; }
            LoadPending();
        }

        static List<MonoBehaviour> Live() =>
            Objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.GetComponents<MonoBehaviour>()).ToList();
    }
}
