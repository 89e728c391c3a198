// Stand-in for the Unity engine: the player loop the host drives (Engine.Step / Engine.Reset), coroutines,
// Invoke, deferred destruction, Instantiate's cloning and the serializer's defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs one frame of the player loop per Step call for the host. Each Step advances Time, runs
    /// pending Starts, does one FixedUpdate pass and contacts, then Update, due Invoke calls,
    /// coroutines, LateUpdate and the camera pre-cull callback. It ends with due deferred destroys
    /// and any pending scene load. Reset tears all of it down between runs.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();
        internal static int? pendingScene;

        internal struct PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            RunStarts();
            // Unity runs FixedUpdate zero or more times per frame on the Time.fixedDeltaTime clock
            // and reports that step as deltaTime inside it. Here this pass runs exactly once per
            // Step, and Time.deltaTime stays the frame's delta.
            ForEachReady("FixedUpdate");
            Physics.SendContacts();
            RunStarts();
            ForEachReady("Update");
            RunInvokes();
            RunCoroutines();
            ForEachReady("LateUpdate");
            foreach (var cam in Object.FindObjectsOfType<Camera>())
                if (cam.enabled) Camera.onPreCull?.Invoke(cam);
            EndOfFrame();
        }

        /// <summary>Destroys every object and clears time, input, scenes and callbacks.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            pendingScene = null;
            Physics.Clear();
            Time.Clear();
            Input.Clear();
            SceneManager.Clear();
            Camera.onPreCull = null;
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.started || !mb.awakened || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    any = true;
                    Send(mb, "Start");
                }
            }
        }

        static void ForEachReady(string message)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Send(mb, message);
        }

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.due > Time.timeAsDouble + 1e-6) continue;
                invokes.Remove(inv);
                if (inv.owner) Send(inv.owner, inv.method);
            }
        }

        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToArray()) if (!c.done && c.Ready()) c.Advance();
            coroutines.RemoveAll(c => c.done);
        }

        static void EndOfFrame()
        {
            foreach (var d in pendingDestroys.ToArray())
            {
                if (d.due > Time.timeAsDouble + 1e-6) continue;
                pendingDestroys.Remove(d);
                if (d.obj) DestroyNow(d.obj);
            }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(o => o.destroyed);
            if (pendingScene is int index)
            {
                pendingScene = null;
                // A scene load here destroys every root object with no exception, so nothing
                // survives it the way DontDestroyOnLoad objects do in Unity.
                foreach (var go in objects.ToArray()) if (go && go.transform.parent == null) DestroyNow(go);
                coroutines.Clear();
                invokes.Clear();
                pendingDestroys.Clear();
                SceneManager.Build(index);
            }
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == name && candidate.GetParameters().Length <= 1) { m = candidate; break; }
            return methodCache[(type, name)] = m;
        }

        /// <summary>Calls the message method of that name, whatever its access; an exception is logged, as Unity does.</summary>
        internal static void Send(MonoBehaviour mb, string message, object arg = null)
        {
            var m = FindMethod(mb.GetType(), message);
            if (m == null) return;
            try
            {
                var args = m.GetParameters().Length == 1 ? new[] { arg } : null;
                var result = m.Invoke(mb, args);
                if (result is IEnumerator routine && mb.go.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awakened && !mb.destroyed) Send(mb, message, arg);
        }

        // ---- activation ----

        internal static void Awaken(Component c)
        {
            if (!c.awakened)
            {
                c.awakened = true;
                c.EngineAwake();
                if (c is MonoBehaviour awake) Send(awake, "Awake");
            }
            if (c is MonoBehaviour mb && mb.enabledField && !mb.destroyed && mb.go.activeCached) Send(mb, "OnEnable");
        }

        /// <summary>Sends Awake/OnEnable or OnDisable to every object under go whose activeInHierarchy changed.</summary>
        internal static void RefreshActive(GameObject go)
        {
            if (go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (now != go.activeCached)
            {
                go.activeCached = now;
                foreach (var c in go.components.ToArray())
                {
                    if (c.destroyed || go.activeCached != now) continue;
                    if (now) Awaken(c);
                    else if (c is MonoBehaviour mb && mb.awakened)
                    {
                        if (mb.enabledField) Send(mb, "OnDisable");
                        mb.StopAllCoroutines();
                    }
                }
            }
            foreach (var child in go.transform.children.ToArray()) RefreshActive(child.gameObject);
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float t) => pendingDestroys.Add((obj, Time.timeAsDouble + t));

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    if (go.destroyed) return;
                    Deactivate(go);
                    Teardown(go);
                    go.transform.DetachRaw();
                    break;
                // Destroying a Transform is silently ignored here, while Unity logs an error that
                // it is not permitted.
                case Transform _:
                    break;
                case Component c:
                    if (c.destroyed) return;
                    if (c is MonoBehaviour mb && mb.awakened)
                    {
                        if (mb.enabledField && mb.go.activeCached) Send(mb, "OnDisable");
                        Send(mb, "OnDestroy");
                        mb.StopAllCoroutines();
                    }
                    c.go.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Deactivate(GameObject go)
        {
            if (go.activeCached)
            {
                go.activeCached = false;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awakened && mb.enabledField && !mb.destroyed) Send(mb, "OnDisable");
            }
            foreach (var child in go.transform.children.ToArray()) Deactivate(child.gameObject);
        }

        static void Teardown(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awakened && !mb.destroyed)
                {
                    Send(mb, "OnDestroy");
                    mb.StopAllCoroutines();
                }
                c.destroyed = true;
            }
            go.destroyed = true;
            foreach (var child in go.transform.children.ToArray()) Teardown(child.gameObject);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component comp ? comp.gameObject : original as GameObject;
            if (source == null)
            {
                var copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    Serializer.CopyFields(from, (Component)pair.Value, map);

            if (parent != null) root.transform.AttachRaw(parent);
            if (hasPose) root.transform.SetPositionAndRotation(position, rotation);
            foreach (var pair in map)
                if (pair.Value is MonoBehaviour mb) Serializer.FillNulls(mb);
            RefreshActive(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new RectTransform() : new Transform());
            go.tag = src.tag;
            go.layer = src.layer;
            go.SetActiveSilently(src.activeSelf);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            map[src] = go;
            map[src.transform] = go.transform;
            if (src.transform is RectTransform) Serializer.CopyFields(src.transform, go.transform, map);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.AttachRaw(go.transform);
            }
            return go;
        }
    }

    /// <summary>What Unity's serializer does for Instantiate and AddComponent.</summary>
    static class Serializer
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool IsEngineBase(Type t) => t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)
            || t == typeof(Object) || t == typeof(object) || t == typeof(Transform);

        /// <summary>Fields Unity would serialize: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        static IEnumerable<FieldInfo> SerializedFields(Type type, bool unityRule)
        {
            for (var t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (unityRule && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    yield return f;
                }
        }

        static bool IsSerializableClass(Type t) => t.IsClass && !t.IsAbstract && t != typeof(string)
            && !typeof(Object).IsAssignableFrom(t) && t.GetCustomAttribute<SerializableAttribute>() != null
            && !t.IsArray && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            bool unityRule = from is MonoBehaviour || !(from is Component);
            if (from is Behaviour b) ((Behaviour)to).enabledField = b.enabledField;
            foreach (var f in SerializedFields(from.GetType(), unityRule))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
            }
            var type = value.GetType();
            if (IsList(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            if (IsSerializableClass(type))
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            // A value of any other type, such as a Dictionary or a class without [Serializable],
            // is assigned by reference, so the clone shares it with the original. Unity's
            // serializer skips such fields and leaves the clone with its own initial value.
            return value;
        }

        internal static void FillNulls(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in SerializedFields(target.GetType(), true))
            {
                var type = f.FieldType;
                var value = f.GetValue(target);
                if (value == null)
                {
                    if (type == typeof(string)) value = "";
                    else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (IsList(type) || IsSerializableClass(type)) value = Activator.CreateInstance(type, true);
                    else continue;
                    f.SetValue(target, value);
                }
                if (IsSerializableClass(type)) FillNulls(value, depth + 1);
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        int resumeFrame;
        double resumeTime;
        bool realtime;
        Coroutine waitingFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            if (!owner) { done = true; return false; }
            if (waitingFor != null) return waitingFor.done;
            if (Time.frameCount < resumeFrame) return false;
            return (realtime ? Time.unscaledTimeAsDouble : Time.timeAsDouble) + 1e-6 >= resumeTime;
        }

        internal void Advance()
        {
            waitingFor = null;
            resumeTime = 0;
            realtime = false;
            while (!done && stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        resumeTime = Time.timeAsDouble + w.seconds;
                        resumeFrame = Time.frameCount + 1;
                        return;
                    case WaitForSecondsRealtime w:
                        resumeTime = Time.unscaledTimeAsDouble + w.seconds;
                        realtime = true;
                        resumeFrame = Time.frameCount + 1;
                        return;
                    case Coroutine other:
                        waitingFor = other;
                        return;
                    default:
                        // Any other yielded value, including WaitForEndOfFrame and
                        // WaitForFixedUpdate, just resumes on the next frame. Unity resumes those
                        // at the end of the same frame or after the next physics step.
                        resumeFrame = Time.frameCount + 1;
                        return;
                }
            }
            done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public static class Time
    {
        static double now;
        public static float time => (float)now;
        public static double timeAsDouble => now;
        /// <summary>
        /// There is no time scale. Scaled and unscaled time and delta are the same value, so
        /// WaitForSeconds and WaitForSecondsRealtime wait alike, unlike Unity when Time.timeScale
        /// is not 1.
        /// </summary>
        public static float unscaledTime => (float)now;
        public static double unscaledTimeAsDouble => now;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            now += dt;
        }

        internal static void Clear()
        {
            now = 0;
            deltaTime = 0f;
            frameCount = 0;
        }
    }
}
