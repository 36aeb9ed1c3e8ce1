// Stand-in for Unity's player loop: the host API (UnityEngine.Engine) that drives frames, lifecycle messages,
// coroutines, Destroy and the main-thread SynchronizationContext.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Host API: runs frames of the simulated engine and resets it between runs.</summary>
    public static class Engine
    {
        /// <summary>Game seconds per frame.</summary>
        public static float FrameTime = 0.02f;

        /// <summary>Raised by Reset after everything is destroyed: other stand-ins clear their static state here.</summary>
        public static event Action ResetHooks;

        /// <summary>Raised each frame before FixedUpdate/Update (Photon dispatch etc.).</summary>
        public static event Action FrameStart;

        /// <summary>URLs passed to Application.OpenURL.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; private set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static bool inFrame;
        static readonly List<Component> scripted = new List<Component>();
        static readonly List<Component> pendingStarts = new List<Component>();
        static readonly List<Component> deferred = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        static int deferDepth, nextSeq, io, mainThread;
        static long yieldSeq;
        static readonly FrameContext context = new FrameContext();

        /// <summary>Destroys everything (OnDisable/OnDestroy run), clears scenes, assets and time, sets the PlayerPrefs folder, raises ResetHooks.</summary>
        public static void Reset(string persistentDataPath)
        {
            BindThread();
            foreach (var go in objects.ToArray())
            {
                if (!go.destroyed && ReferenceEquals(go.transform.parentTr, null))
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            scripted.Clear();
            pendingStarts.Clear();
            deferred.Clear();
            coroutines.Clear();
            destroys.Clear();
            deferDepth = 0;
            inFrame = false;
            context.Pump();
            OpenedUrls.Clear();
            QuitRequested = false;
            Time.Reset();
            Directory.CreateDirectory(persistentDataPath);
            Application.Reset(persistentDataPath);
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reload();
            // Screen size is reset to a fixed 1920 by 1080 here, whereas Unity reports the size of
            // the real window or display.
            Screen.width = 1920;
            Screen.height = 1080;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Guard(() => ResetHooks?.Invoke());
        }

        /// <summary>Runs one frame.</summary>
        public static void Tick()
        {
            BindThread();
            WaitForIO();
            inFrame = true;
            try
            {
                // Every frame advances game time by the fixed FrameTime, however long the frame
                // took on the wall clock, where Unity's deltaTime follows the real duration of
                // each frame.
                Time.Advance(FrameTime);
                Guard(() => FrameStart?.Invoke());
                // FixedUpdate and the physics step run exactly once per Tick, whereas Unity runs
                // them zero or more times per frame to keep its own fixed timestep.
                Phase("FixedUpdate");
                // Coroutines waiting on WaitForFixedUpdate resume here, before Physics.Step,
                // whereas Unity resumes them after that fixed step's physics simulation.
                ResumeCoroutines(2);
                Physics.Step();
                Phase("Update");
                context.Pump();
                ResumeCoroutines(1);
                Phase("LateUpdate");
                var due = destroys.FindAll(d => d.time <= Time.time + 1e-4f);
                destroys.RemoveAll(d => d.time <= Time.time + 1e-4f);
                foreach (var d in due)
                {
                    if (!Object.IsNull(d.obj))
                    {
                        DestroyNow(d.obj);
                    }
                }
                // As in Unity, objects destroyed this frame are gone before rendering, so before WaitForEndOfFrame.
                ResumeCoroutines(3);
                SceneManager.EndOfFrame();
                coroutines.RemoveAll(c => c.done);
            }
            finally
            {
                inFrame = false;
            }
        }

        /// <summary>Runs frames for the given game seconds; with realTime no frame runs ahead of the wall clock, as in Unity's window.</summary>
        public static void RunFor(float seconds, bool realTime = false)
        {
            var clock = Stopwatch.StartNew();
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 1; i <= frames; i++)
            {
                Tick();
                int ahead = (int)(i * FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (realTime && ahead > 0)
                {
                    Thread.Sleep(ahead);
                }
            }
        }

        /// <summary>Runs frames until the condition holds (true) or maxSeconds of game time passed (false).</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end - 1e-4f)
                {
                    return false;
                }
                Tick();
            }
            return true;
        }

        /// <summary>Marks real asynchronous work (HTTP) in flight; Tick waits for it before advancing time.</summary>
        public static void BeginIO() => Interlocked.Increment(ref io);

        /// <summary>Marks the end of asynchronous work.</summary>
        public static void EndIO()
        {
            Interlocked.Decrement(ref io);
            context.Signal();
        }

        /// <summary>Creates an asset root (a prefab): it and its children never get lifecycle messages.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name) { isPrefabAsset = true };
            go.Refresh();
            return go;
        }

        /// <summary>Every root GameObject of the loaded scenes and DontDestroyOnLoad, active or not.</summary>
        public static GameObject[] AllRoots()
        {
            var list = new List<GameObject>();
            foreach (var go in objects)
            {
                if (!go.destroyed && ReferenceEquals(go.transform.parentTr, null) && go.InScene)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }

        static void BindThread()
        {
            mainThread = Thread.CurrentThread.ManagedThreadId;
            if (SynchronizationContext.Current != context)
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        static void WaitForIO()
        {
            var sw = Stopwatch.StartNew();
            // Tick blocks here, running posted callbacks, until in-flight I/O ends or ten seconds
            // of wall time pass, whereas Unity keeps running frames while a web request is
            // pending.
            while (Volatile.Read(ref io) > 0 && sw.Elapsed.TotalSeconds < 10)
            {
                context.Pump();
                context.WaitSignal(5);
            }
            context.Pump();
        }

        internal static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Quit()
        {
            if (QuitRequested)
            {
                return;
            }
            // Only OnApplicationQuit runs here: no object is torn down, and frames keep running if
            // the host calls Tick again, unlike a Unity player, which stops after quitting.
            QuitRequested = true;
            foreach (var c in scripted.ToArray())
            {
                if (c.awoken && !c.destroyed)
                {
                    Call(c, Messages.For(c.GetType()).Get("OnApplicationQuit"));
                }
            }
        }

        // ---- lifecycle ----

        internal static void Register(Component c)
        {
            c.seq = ++nextSeq;
            var m = Messages.For(c.GetType());
            if (!m.Any)
            {
                return;
            }
            int i = scripted.Count;
            while (i > 0 && Messages.For(scripted[i - 1].GetType()).Order > m.Order)
            {
                i--;
            }
            scripted.Insert(i, c);
        }

        static object Call(Component c, MethodInfo m)
        {
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(c, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // Awake (once) and OnEnable for a component whose object became active (or that was added/enabled).
        internal static void Activate(Component c)
        {
            if (c.destroyed || !c.go.activeApplied || c is Transform)
            {
                return;
            }
            if (deferDepth > 0)
            {
                if (!deferred.Contains(c))
                {
                    deferred.Add(c);
                }
                return;
            }
            var m = Messages.For(c.GetType());
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, m.Get("Awake"));
                if (c.destroyed || !c.go.activeApplied)
                {
                    return;
                }
            }
            if (c.IsEnabled && !c.running)
            {
                c.running = true;
                Call(c, m.Get("OnEnable"));
                if (!c.started && !c.startQueued && m.Any)
                {
                    c.startQueued = true;
                    pendingStarts.Add(c);
                }
            }
        }

        internal static void Deactivate(Component c)
        {
            if (c.running)
            {
                c.running = false;
                Call(c, Messages.For(c.GetType()).Get("OnDisable"));
            }
        }

        // Runs the builder with Awake/OnEnable held back, then runs them for all new objects in execution order.
        internal static void RunDeferred(Action builder)
        {
            deferDepth++;
            try
            {
                builder?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                deferDepth--;
            }
            if (deferDepth > 0)
            {
                return;
            }
            var list = deferred.ToArray();
            deferred.Clear();
            Array.Sort(list, (a, b) => Messages.For(a.GetType()).Order != Messages.For(b.GetType()).Order
                ? Messages.For(a.GetType()).Order.CompareTo(Messages.For(b.GetType()).Order) : a.seq.CompareTo(b.seq));
            foreach (var c in list)
            {
                Activate(c);
            }
        }

        static void RunStarts()
        {
            for (int round = 0; round < 10 && pendingStarts.Count > 0; round++)
            {
                StartBatch();
            }
        }

        static void StartBatch()
        {
            var list = pendingStarts.ToArray();
            pendingStarts.Clear();
            Array.Sort(list, (a, b) => Messages.For(a.GetType()).Order != Messages.For(b.GetType()).Order
                ? Messages.For(a.GetType()).Order.CompareTo(Messages.For(b.GetType()).Order) : a.seq.CompareTo(b.seq));
            foreach (var c in list)
            {
                c.startQueued = false;
                if (c.destroyed || !c.running || c.started)
                {
                    continue;
                }
                c.started = true;
                if (Call(c, Messages.For(c.GetType()).Get("Start")) is IEnumerator routine && c is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
        }

        static void Phase(string message)
        {
            if (message != "LateUpdate")
            {
                RunStarts();
            }
            foreach (var c in scripted.ToArray())
            {
                if (c.running && c.started && !c.destroyed)
                {
                    Call(c, Messages.For(c.GetType()).Get(message));
                }
            }
        }

        /// <summary>Calls a method by name on every script of the object; true when one had it.</summary>
        internal static bool SendMessage(GameObject go, string name, object value)
        {
            bool found = false;
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed || c is Transform)
                {
                    continue;
                }
                var m = Messages.Find(c.GetType(), name, value);
                if (m != null)
                {
                    found = true;
                    try
                    {
                        m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            return found;
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float t)
        {
            if (!Object.IsNull(obj))
            {
                destroys.Add((obj, Time.time + Math.Max(0f, t)));
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.dying)
                {
                    return;
                }
                go.dying = true;
                go.Refresh();
                var all = new List<GameObject>();
                Teardown(go, all);
                go.transform.parentTr?.children.Remove(go.transform);
                foreach (var g in all)
                {
                    g.destroyed = true;
                    objects.Remove(g);
                    foreach (var c in g.components)
                    {
                        c.destroyed = true;
                    }
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                Deactivate(c);
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                }
                if (c.awoken)
                {
                    Call(c, Messages.For(c.GetType()).Get("OnDestroy"));
                }
                c.destroyed = true;
                c.go.components.Remove(c);
                scripted.Remove(c);
            }
            else if (!ReferenceEquals(obj, null))
            {
                obj.destroyed = true;
            }
        }

        static void Teardown(GameObject go, List<GameObject> all)
        {
            go.dying = true;
            all.Add(go);
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                }
                if (c.awoken && !c.destroyed)
                {
                    Call(c, Messages.For(c.GetType()).Get("OnDestroy"));
                }
                scripted.Remove(c);
            }
            foreach (var child in go.transform.children.ToArray())
            {
                Teardown(child.go, all);
            }
        }

        // ---- find ----

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || !go.InScene || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (var c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine, Coroutine co)
        {
            foreach (var c in coroutines)
            {
                if (ReferenceEquals(c.owner, owner) && (ReferenceEquals(c, co) || (routine != null && ReferenceEquals(c.routine, routine))))
                {
                    c.done = true;
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines)
            {
                if (ReferenceEquals(c.owner, owner))
                {
                    c.done = true;
                }
            }
        }

        // Advances the coroutine until it yields something to wait for, or ends.
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (co.done)
                {
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                co.waitFrame = Time.frameCount;
                co.waitSeq = ++yieldSeq;
                if (y is WaitForSeconds w)
                {
                    co.until = Time.time + w.seconds;
                }
                return;
            }
        }

        // kind 1: after Update (null, seconds, async operations, other coroutines); 2: after FixedUpdate; 3: end of frame.
        static void ResumeCoroutines(int kind)
        {
            long seqAtStart = yieldSeq;
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.waitSeq > seqAtStart)
                {
                    continue;
                }
                bool ready = co.wait switch
                {
                    WaitForEndOfFrame _ => kind == 3,
                    WaitForFixedUpdate _ => kind == 2,
                    WaitForSeconds _ => kind == 1 && Time.time >= co.until - 1e-4f && co.waitFrame < Time.frameCount,
                    AsyncOperation op => kind == 1 && op.isDone,
                    Coroutine other => kind == 1 && other.done,
                    _ => kind == 1 && co.waitFrame < Time.frameCount
                };
                if (ready)
                {
                    Step(co);
                }
            }
        }

        // ---- message lookup ----

        internal sealed class Messages
        {
            static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
            static readonly string[] names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "FixedUpdate", "OnDisable", "OnDestroy", "OnApplicationQuit" };
            readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
            public int Order;
            public bool Any;

            public MethodInfo Get(string name) => methods.TryGetValue(name, out var m) ? m : null;

            public static Messages For(Type t)
            {
                lock (cache)
                {
                    if (!cache.TryGetValue(t, out var m))
                    {
                        m = new Messages();
                        foreach (var n in names)
                        {
                            var mi = Find(t, n, null);
                            if (mi != null && mi.GetParameters().Length == 0)
                            {
                                m.methods[n] = mi;
                                m.Any = true;
                            }
                        }
                        m.Order = t.GetCustomAttribute<DefaultExecutionOrder>(false)?.order ?? 0;
                        cache[t] = m;
                    }
                    return m;
                }
            }

            static readonly Dictionary<(Type, string), List<MethodInfo>> byName = new Dictionary<(Type, string), List<MethodInfo>>();

            // The most-derived declaration of the method, private ones of base classes included.
            public static MethodInfo Find(Type t, string name, object arg)
            {
                List<MethodInfo> list;
                lock (byName)
                {
                    if (!byName.TryGetValue((t, name), out list))
                    {
                        list = new List<MethodInfo>();
                        for (var k = t; k != null && k != typeof(Component) && k != typeof(Behaviour) && k != typeof(MonoBehaviour); k = k.BaseType)
                        {
                            foreach (var mi in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            {
                                if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length <= 1)
                                {
                                    list.Add(mi);
                                }
                            }
                        }
                        byName[(t, name)] = list;
                    }
                }
                foreach (var mi in list)
                {
                    var ps = mi.GetParameters();
                    if (ps.Length == 0 || (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)))
                    {
                        return mi;
                    }
                }
                return null;
            }
        }

        // ---- main-thread SynchronizationContext ----

        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback d, object s)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            readonly AutoResetEvent signal = new AutoResetEvent(false);

            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Enqueue((d, state));
                signal.Set();
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == mainThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            public void Signal() => signal.Set();

            public void WaitSignal(int ms) => signal.WaitOne(ms);

            public void Pump()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try
                    {
                        item.d(item.s);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
