// Stand-in for the Unity engine: the runtime (frames, messages, coroutines, destroy, instantiate,
// scene filling). Internal: only the player (stubs/Player) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static class Runtime
    {
        // Arrays and lists in the missing scene get this many elements: the scripts' largest fixed
        // index is 9 (GridPanelLogic.m_hedgehogLogic[9]); 16 leaves room for loops over slots.
        internal const int ArraySize = 16;
        /// <summary>
        /// Every frame advances time and deltaTime by exactly 0.02 s, unlike Unity, where deltaTime
        /// follows the real frame length; with both steps at 0.02, each Frame runs FixedUpdate
        /// exactly once.
        /// </summary>
        internal const float FrameTime = 0.02f, FixedTime = 0.02f;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> clones = new List<MonoBehaviour>();
        internal static readonly Dictionary<Type, MonoBehaviour> singletons = new Dictionary<Type, MonoBehaviour>();
        static readonly HashSet<Type> s_seenTypes = new HashSet<Type>();
        internal static string sceneName = "";
        internal static float time, deltaTime = FrameTime;
        static float s_fixedAcc;
        internal static HashSet<string> keysDown = new HashSet<string>(), keysUp = new HashSet<string>();
        internal static AsyncOperation pendingLoad;
        // Set by the player: unloads the old scene's objects and creates the new scene's scripts.
        internal static Action<string> activateScene = name => { UnloadScene(); sceneName = name; };
        // Set by the player: scene-held values no script sets, applied after a scene script is filled.
        internal static Action<MonoBehaviour> sceneSetup;
        static readonly Stopwatch s_clock = Stopwatch.StartNew();

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Method(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out var mi)) return mi;
            for (var t = type; mi == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                mi = t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_methods[(type, name)] = mi;
        }

        internal static void Send(MonoBehaviour m, string message)
        {
            var mi = Method(m.GetType(), message);
            if (mi == null) return;
            try
            {
                var result = mi.Invoke(mi.IsStatic ? null : m, null);
                if (result is IEnumerator routine) StartCoroutine(m, routine);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }

        internal static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);

        static bool Live(MonoBehaviour m) => !m._dead && m._awoken && m._enabled && m._go.activeInHierarchy;

        // ---- creation ----
        static int s_batch;
        static readonly List<MonoBehaviour> s_pendingAwake = new List<MonoBehaviour>();

        internal static bool IsGameScript(Type t) => typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly != typeof(MonoBehaviour).Assembly;

        static Component Attach(GameObject g, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = g;
            g._comps.Add(c);
            if (c is MonoBehaviour m) { behaviours.Add(m); s_seenTypes.Add(type); s_pendingAwake.Add(m); }
            return c;
        }

        // Creates several scripts as one scene: all are made and filled before any Awake runs.
        internal static void Batch(Action create)
        {
            s_batch++;
            try { create(); } finally { s_batch--; Flush(); }
        }

        static void Flush()
        {
            if (s_batch > 0) return;
            var list = s_pendingAwake.ToArray();
            s_pendingAwake.Clear();
            foreach (var m in list) Wake(m);
        }

        static void Wake(MonoBehaviour m)
        {
            if (m._dead || m._awoken || !m._go.activeInHierarchy) return;
            m._awoken = true;
            Send(m, "Awake");
            if (m._enabled && !m._dead && m._go.activeInHierarchy) Send(m, "OnEnable");
        }

        // GetComponent on an object lacking the component adds it (a game script is filled like the scene's).
        internal static Component AddComponent(GameObject g, Type type)
        {
            s_batch++;
            var c = Attach(g, type);
            if (IsGameScript(type)) Fill((MonoBehaviour)c);
            s_batch--;
            Flush();
            return c;
        }

        // The scene's one instance of a script: made on its own root object and filled the first time.
        internal static MonoBehaviour Singleton(Type type)
        {
            if (singletons.TryGetValue(type, out var m) && m) return m;
            if (type.IsAbstract) return null;
            s_batch++;
            m = (MonoBehaviour)Attach(new GameObject(type.Name), type);
            singletons[type] = m;
            Fill(m);
            sceneSetup?.Invoke(m);
            s_batch--;
            Flush();
            return m;
        }

        internal static T SceneObject<T>(string name) where T : Component
        {
            foreach (var g in roots) if (g.name == name && g.Find(typeof(T)) is T t) return t;
            return (T)Attach(new GameObject(name), typeof(T));
        }

        static readonly Stack<Type> s_filling = new Stack<Type>();

        /// <summary>
        /// Unlike Unity, which leaves unassigned references null, this fills every public field
        /// left null. Strings become empty, component and GameObject fields get a new child object,
        /// and game-script fields get the scene's one instance. Null arrays of objects get 16 new
        /// elements, and null slots of existing arrays are filled too.
        /// </summary>
        static void Fill(MonoBehaviour m)
        {
            s_filling.Push(m.GetType());
            foreach (var f in m.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(m);
                if (ft == typeof(string)) { if (v == null) f.SetValue(m, ""); }
                else if (ft.IsArray)
                {
                    var et = ft.GetElementType();
                    var arr = (Array)v ?? Array.CreateInstance(et, IsObjectType(et) ? ArraySize : 0);
                    for (int i = 0; i < arr.Length; i++)
                        if (arr.GetValue(i) == null && Element(m, f.Name + "[" + i + "]", et) is object e) arr.SetValue(e, i);
                    f.SetValue(m, arr);
                }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                {
                    if (v != null) continue;
                    var list = (IList)Activator.CreateInstance(ft);
                    var et = ft.GetGenericArguments()[0];
                    if (IsObjectType(et))
                        for (int i = 0; i < ArraySize; i++) if (Element(m, f.Name + "[" + i + "]", et) is object e) list.Add(e);
                    f.SetValue(m, list);
                }
                else if (v == null && Value(m, f.Name, ft) is object x) f.SetValue(m, x);
            }
            s_filling.Pop();
        }

        static bool IsObjectType(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);

        static object Value(MonoBehaviour owner, string name, Type t)
        {
            if (t == typeof(EventSystems.EventSystem)) return EventSystems.EventSystem.current;
            if (IsGameScript(t)) return Singleton(t);
            if (t == typeof(GameObject)) return new GameObject(name, owner.transform);
            if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
            {
                var g = new GameObject(name, owner.transform);
                return g.Find(t) ?? Attach(g, t);
            }
            return null;
        }

        // Array and list elements are distinct new objects; game scripts among them start inactive.
        static object Element(MonoBehaviour owner, string name, Type t)
        {
            if (!IsGameScript(t)) return Value(owner, name, t);
            if (t.IsAbstract || s_filling.Contains(t)) return null;
            var c = (MonoBehaviour)Attach(new GameObject(name, owner.transform, false), t);
            Fill(c);
            sceneSetup?.Invoke(c);
            return c;
        }

        // ---- activation ----
        internal static void ActivationChanged(GameObject g, bool nowActive)
        {
            foreach (var c in g._comps.ToArray())
                if (c is MonoBehaviour m && !m._dead)
                {
                    if (!nowActive) { if (m._awoken && m._enabled) Send(m, "OnDisable"); }
                    else if (!m._awoken) Wake(m);
                    else if (m._enabled && g.activeInHierarchy) Send(m, "OnEnable");
                }
            foreach (var child in g.transform._children.ToArray())
                if (child._go._active && !child._go._dead) ActivationChanged(child._go, nowActive);
        }

        // ---- instantiate ----
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) throw new ArgumentException("Instantiate: not a GameObject or component");
            var map = new Dictionary<Object, Object>();
            s_batch++;
            var root = CloneTree(src, parent, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            s_batch--;
            Flush();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, parent, src._active);
            map[src] = g;
            Transform st = src.transform, gt = g.transform;
            gt.localPosition = st.localPosition; gt.localRotation = st.localRotation; gt.localScale = st.localScale;
            ((RectTransform)gt).sizeDelta = ((RectTransform)st).sizeDelta;
            map[st] = gt;
            foreach (var c in src._comps.Skip(1))
            {
                var copy = Attach(g, c.GetType());
                if (copy is MonoBehaviour m) clones.Add(m);
                map[c] = copy;
            }
            foreach (var child in st._children) CloneTree(child._go, gt, map);
            return g;
        }

        // Game scripts: their public fields. Engine components: all their own state.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (dst is Behaviour db) db._enabled = ((Behaviour)src)._enabled;
            // A clone of a game script copies only its public fields, while Unity also copies
            // private fields marked SerializeField.
            var fields = IsGameScript(src.GetType())
                ? src.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                : AllFields(src.GetType());
            foreach (var f in fields) f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)) yield return f;
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(Remap(e, map));
                    return list;
                case Events.UnityEvent _:
                // A cloned UnityEvent starts with no listeners here, whereas Unity's Instantiate
                // keeps the persistent listeners set in the editor.
                case object _ when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(Events.UnityEvent<>):
                    return Activator.CreateInstance(v.GetType());
                default: return v;
            }
        }

        // ---- destroy ----
        static readonly List<(float at, Object obj)> s_destroyQueue = new List<(float, Object)>();

        internal static void Destroy(Object obj, float t)
        {
            if (obj) s_destroyQueue.Add((time + t, obj));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject g)
            {
                if (g.activeInHierarchy) Disable(g);
                var t = g.transform;
                if (t._parent != null) t._parent._children.Remove(t); else roots.Remove(g);
                Kill(g);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour m)
                {
                    if (m._awoken && m._enabled && m._go.activeInHierarchy) Send(m, "OnDisable");
                    if (m._awoken) Send(m, "OnDestroy");
                    behaviours.Remove(m);
                }
                c._go._comps.Remove(c);
                c._dead = true;
            }
            else obj._dead = true;
        }

        static void Disable(GameObject g)
        {
            foreach (var c in g._comps) if (c is MonoBehaviour m && m._awoken && m._enabled && !m._dead) Send(m, "OnDisable");
            foreach (var child in g.transform._children.ToArray()) if (child._go._active) Disable(child._go);
        }

        static void Kill(GameObject g)
        {
            foreach (var c in g._comps.ToArray())
                if (c is MonoBehaviour m) { if (m._awoken) Send(m, "OnDestroy"); behaviours.Remove(m); }
            foreach (var child in g.transform._children.ToArray()) Kill(child._go);
            foreach (var c in g._comps) c._dead = true;
            g._dead = true;
        }

        internal static void UnloadScene()
        {
            foreach (var g in roots.ToArray()) DestroyNow(g);
            singletons.Clear();
        }

        // ---- coroutines ----
        static readonly List<(MonoBehaviour owner, IEnumerator it)> s_coroutines = new List<(MonoBehaviour, IEnumerator)>();

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator it)
        {
            if (Step(it)) s_coroutines.Add((owner, it));
        }

        static bool Step(IEnumerator it)
        {
            try { return it.MoveNext(); }
            catch (Exception e) { LogException(e); return false; }
        }

        static void RunCoroutines()
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.owner._dead || !co.owner._go.activeInHierarchy) { s_coroutines.Remove(co); continue; }
                // Only an unfinished AsyncOperation holds a coroutine back here; any other yielded
                // value, Unity's timed waits included, resumes it on the next frame.
                if (co.it.Current is AsyncOperation op && !op.isDone) continue;
                if (!Step(co.it)) s_coroutines.Remove(co);
            }
        }

        // ---- frame ----
        internal static string KeyName(string key)
        {
            key = key.ToLowerInvariant();
            return key.EndsWith("arrow") ? key.Substring(0, key.Length - 5) : key == "enter" ? "return" : key;
        }

        internal static void PressKey(string key) => keysDown.Add(KeyName(key));

        internal static void Frame()
        {
            long start = s_clock.ElapsedMilliseconds;
            deltaTime = FrameTime;
            foreach (var m in behaviours.ToArray()) if (Live(m) && !m._started) { m._started = true; Send(m, "Start"); }
            for (s_fixedAcc += FrameTime; s_fixedAcc >= FixedTime - 1e-5f; s_fixedAcc -= FixedTime)
            {
                deltaTime = FixedTime;
                foreach (var m in behaviours.ToArray()) if (Live(m) && m._started) Send(m, "FixedUpdate");
            }
            deltaTime = FrameTime;
            foreach (var m in behaviours.ToArray()) if (Live(m) && m._started) Send(m, "Update");
            RunCoroutines();
            // OnGUI runs once per frame here, while Unity can call it several times in one frame,
            // once for each GUI event.
            foreach (var m in behaviours.ToArray()) if (Live(m) && m._started) Send(m, "OnGUI");
            AdvanceLoad();
            time += FrameTime;
            foreach (var d in s_destroyQueue.ToArray())
                if (d.at <= time) { s_destroyQueue.Remove(d); DestroyNow(d.obj); }
            // A key pressed before a frame counts as down for that frame only and as released
            // during the next, whatever a real keyboard would report.
            keysUp = keysDown;
            keysDown = new HashSet<string>();
            // Frames keep pace with the clock, as the game's display would.
            long left = (long)(FrameTime * 1000) - (s_clock.ElapsedMilliseconds - start);
            if (left > 0) Thread.Sleep((int)left);
        }

        static void AdvanceLoad()
        {
            var op = pendingLoad;
            if (op == null) return;
            // Loading takes fixed steps here rather than real work: each frame adds 0.3 up to 0.9,
            // so three frames from 0. The scene activates on the first later frame in which
            // allowSceneActivation is true.
            if (op.progress < 0.9f) op.progress = Math.Min(0.9f, op.progress + 0.3f);
            else if (op.allowSceneActivation)
            {
                pendingLoad = null;
                activateScene(op._scene);
                op.progress = 1;
                op.isDone = true;
            }
        }

        // Every live script's OnApplicationQuit, and the static ones of every script type seen.
        internal static void Quit()
        {
            foreach (var m in behaviours.ToArray())
                if (!m._dead && Method(m.GetType(), "OnApplicationQuit") is MethodInfo mi && !mi.IsStatic) Send(m, "OnApplicationQuit");
            foreach (var t in s_seenTypes)
                if (Method(t, "OnApplicationQuit") is MethodInfo mi && mi.IsStatic)
                    try { mi.Invoke(null, null); } catch (TargetInvocationException e) { LogException(e.InnerException); }
            Console.Out.Flush();
            Environment.Exit(0);
        }
    }
}
