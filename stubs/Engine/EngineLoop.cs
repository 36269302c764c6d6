// Stand-in of the Unity engine's player loop: Awake, Start, Update, coroutines, tweens, OnGUI,
// a single-threaded SynchronizationContext pumped once a frame, and Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static LoopSynchronizationContext Context { get; private set; } = new LoopSynchronizationContext();
        /// <summary>Every line the stand-ins printed (logs, opened URLs, analytics events).</summary>
        public static readonly List<string> log = new List<string>();
        public static bool quitRequested;

        public static void Print(string line)
        {
            lock (log) log.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Runs frames at the target frame rate until Application.Quit.</summary>
        public static void Run()
        {
            while (!quitRequested)
            {
                var started = System.Diagnostics.Stopwatch.StartNew();
                RunFrame();
                int frameMs = 1000 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                int left = frameMs - (int)started.ElapsedMilliseconds;
                if (left > 0) Thread.Sleep(left);
            }
        }

        /// <summary>Runs frames until the condition holds or the seconds run out; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 10)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds || quitRequested) return condition();
                RunFrame();
                Thread.Sleep(2);
            }
            return true;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) { RunFrame(); Thread.Sleep(2); }
        }

        /// <summary>Moves the clocks on, as if that much time had passed.</summary>
        public static void Skip(float seconds) => Time.Skip(seconds);

        public static void RunFrame()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            Context.mainThread = Thread.CurrentThread;
            try
            {
                Time.Tick();
                TypedInput.ProcessFrameStart();
                var behaviours = ActiveBehaviours();
                foreach (var b in behaviours.Where(b => !b.started))
                {
                    if (!b.isActiveAndEnabled || b.destroyed) continue;
                    b.started = true;
                    SendMessage(b, "Start");
                    SendMessage(b, "OnApplicationFocus", true);
                }
                // This loop sends Start, Update and OnGUI only. It has no FixedUpdate or
                // LateUpdate pass, both of which Unity runs every frame.
                foreach (var b in behaviours)
                    if (b.started && b.isActiveAndEnabled && !b.destroyed) SendMessage(b, "Update");
                RunCoroutines();
                DG.Tweening.TweenRunner.Tick();
                // OnGUI runs once per queued event, so a frame with no events calls no OnGUI at
                // all. Unity also calls OnGUI for layout and repaint every frame.
                var events = Event.TakePending();
                foreach (var e in events)
                {
                    Event.current = e;
                    foreach (var b in ActiveBehaviours())
                        if (b.started) SendMessage(b, "OnGUI");
                }
                Input.EndFrame();
                Context.Pump();
                ProcessDestroys();
                Time.frameCount++;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Clears the scene and the loop's state, for a new start in the same process.</summary>
        public static void Reset()
        {
            roots.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            // A new context: continuations of the previous run are left behind with the old one.
            Context = new LoopSynchronizationContext();
            lock (log) log.Clear();
            quitRequested = false;
            Time.Reset();
            DG.Tweening.TweenRunner.Clear();
            Event.TakePending();
            TypedInput.Clear();
            PlayerPrefs.Reload();
            Window.Reset();
        }

        internal static List<MonoBehaviour> ActiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var root in roots.ToList()) Collect(root, list);
            return list;
        }

        static void Collect(GameObject go, List<MonoBehaviour> list)
        {
            if (!go.activeSelf || go.destroyed) return;
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour b && b.enabled && b.awoken && !b.destroyed) list.Add(b);
            foreach (var child in go.transform.children.ToList()) Collect(child.gameObject, list);
        }

        /// <summary>All objects in the scene, depth first.</summary>
        public static IEnumerable<GameObject> SceneObjects()
        {
            var stack = new Stack<GameObject>(roots.AsEnumerable().Reverse());
            while (stack.Count > 0)
            {
                var go = stack.Pop();
                if (go.destroyed) continue;
                yield return go;
                for (int i = go.transform.children.Count - 1; i >= 0; i--) stack.Push(go.transform.children[i].gameObject);
            }
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToList()) Awake(c);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) AwakeTree(child.gameObject);
        }

        internal static void Awake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            // Only Awake is sent here. Unity calls OnEnable right after Awake for an enabled
            // behaviour, but that never happens in this stub.
            if (c is MonoBehaviour) SendMessage(c, "Awake");
        }

        internal static void SendMessage(Component target, string name, params object[] args)
        {
            var type = target.GetType();
            if (!messages.TryGetValue((type, name), out var method))
            {
                for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                messages[(type, name)] = method;
            }
            if (method == null) return;
            // Messages always run with the loop's context, as on Unity's main thread, so the awaits
            // they start resume on the loop even when sent from outside a frame (Awake at start).
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            if (previous != Context) Context.mainThread = Thread.CurrentThread;
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Step(co);
            if (co.stack.Count > 0) coroutines.Add(co);
            return co;
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); continue; }
                if (Time.time < co.waitUntil) continue;
                Step(co);
                if (co.stack.Count == 0) coroutines.Remove(co);
            }
        }

        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                bool more;
                try { more = co.stack.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.stack.Clear(); return; }
                if (!more) { co.stack.Pop(); continue; }
                object current = co.stack.Peek().Current;
                if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
                // Only nested enumerators and WaitForSeconds are waited on. Any other yielded
                // value resumes on the next frame, whereas Unity waits out yield instructions such
                // as WaitForEndOfFrame or a nested Coroutine.
                if (current is WaitForSeconds wait) co.waitUntil = Time.time + wait.seconds;
                return;
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void ProcessDestroys()
        {
            var queue = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (var obj in queue)
            {
                if (obj.destroyed) continue;
                // Destroying sends only OnDestroy. Unity first sends OnDisable to an enabled
                // behaviour on an active object.
                if (obj is GameObject go)
                {
                    if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
                    else roots.Remove(go);
                    DestroyTree(go);
                }
                else if (obj is Component c)
                {
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                    if (c.awoken) SendMessage(c, "OnDestroy");
                }
                else obj.destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components)
            {
                c.destroyed = true;
                if (c.awoken) SendMessage(c, "OnDestroy");
            }
            go.destroyed = true;
            foreach (var child in go.transform.children.ToList()) DestroyTree(child.gameObject);
        }
    }

    /// <summary>Runs await continuations on the frame loop, as Unity's context does.</summary>
    public sealed class LoopSynchronizationContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        internal Thread mainThread;

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == mainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void Pump()
        {
            int count = queue.Count;
            while (count-- > 0 && queue.TryDequeue(out var item))
            {
                try { item.callback(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        static double lastReal = -1;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Tick()
        {
            double now = clock.Elapsed.TotalSeconds;
            unscaledDeltaTime = lastReal < 0 ? 0 : (float)(now - lastReal);
            lastReal = now;
            // deltaTime is the full measured gap, with no cap. Unity limits it to
            // Time.maximumDeltaTime, so here a long stall shows up whole in deltaTime and time.
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
        }

        internal static void Skip(float seconds) { time += seconds; unscaledTime += seconds; }
        internal static void Reset() { lastReal = -1; time = unscaledTime = deltaTime = unscaledDeltaTime = 0; timeScale = 1; frameCount = 0; }
    }

    public static class Debug
    {
        /// <summary>
        /// Always false in this stub. Unity gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        public static void Log(object message) => EngineLoop.Print(message?.ToString());
        public static void LogWarning(object message) => EngineLoop.Print("Warning: " + message);
        public static void LogError(object message) => EngineLoop.Print("Error: " + message);
        public static void LogException(Exception e) => EngineLoop.Print("Exception: " + e);
    }

    static class Serialization
    {
        static bool IsStubType(Type t) => t.Assembly == typeof(Object).Assembly;

        static IEnumerable<FieldInfo> Fields(Type type, bool all)
        {
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized) continue;
                    if (all || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)))
                        yield return f;
                }
        }

        /// <summary>Serialized fields start as Unity's serializer leaves them: strings "", arrays and
        /// lists empty, [Serializable] classes a new instance.</summary>
        internal static void ApplyDefaults(object obj, int depth = 0)
        {
            if (IsStubType(obj.GetType()) || depth > 7) return;
            foreach (var f in Fields(obj.GetType(), false))
            {
                if (f.GetValue(obj) != null) continue;
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsSerializable && !t.IsAbstract)
                {
                    value = Activator.CreateInstance(t, true);
                    ApplyDefaults(value, depth + 1);
                }
                if (value != null) f.SetValue(obj, value);
            }
        }

        internal static GameObject CloneTree(GameObject source, Transform parent)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneObject(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from) CopyFields(from, pair.Value, map);
            if (parent != null)
            {
                root.transform.parentValue = parent;
                parent.children.Add(root.transform);
            }
            else EngineLoop.roots.Add(root);
            return root;
        }

        static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, true) { activeSelfValue = source.activeSelfValue };
            map[source] = go;
            foreach (var c in source.components)
            {
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                if (c == source.transform) go.transform = (Transform)copy;
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                if (child.gameObject.destroyed) continue;
                var clone = CloneObject(child.gameObject, map);
                clone.transform.parentValue = go.transform;
                go.transform.children.Add(clone.transform);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in Fields(from.GetType(), IsStubType(from.GetType())))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return value;
            if (value is Delegate d)
                return Delegate.Combine(d.GetInvocationList().Select(x =>
                    x.Target is Object target && map.TryGetValue(target, out var m) ? Delegate.CreateDelegate(x.GetType(), m, x.Method) : x).ToArray());
            if (!t.IsValueType && map.TryGetValue(value, out var done)) return done;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[value] = list;
                foreach (var item in (IList)value) list.Add(Copy(item, map));
                return list;
            }
            if (t.IsValueType || t.IsSerializable || IsStubType(t))
            {
                object copy = t.IsValueType ? RuntimeHelpers.GetObjectValue(value) : RuntimeHelpers.GetUninitializedObject(t);
                // map keeps one copy per plain serializable instance, so shared and cyclic
                // references stay shared in the clone. Unity's serializer instead gives each field
                // its own copy.
                if (!t.IsValueType) map[value] = copy;
                foreach (var f in Fields(t, true)) f.SetValue(copy, Copy(f.GetValue(value), map));
                return copy;
            }
            return value;
        }
    }
}
