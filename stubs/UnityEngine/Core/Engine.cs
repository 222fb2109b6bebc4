// Stand-in of Unity: the player loop (messages, coroutines, Invoke, deferred Destroy), Time, coroutine yield instructions, AsyncOperation.
// `Engine` itself is stand-in-only: the player and the tests drive frames through it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationFocus, OnApplicationQuit }
        static readonly string[] s_MsgNames = Enum.GetNames(typeof(Msg));
        static readonly ConcurrentDictionary<Type, MethodInfo[]> s_Messages = new ConcurrentDictionary<Type, MethodInfo[]>();
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_Methods = new ConcurrentDictionary<(Type, string), MethodInfo>();
        const BindingFlags k_Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, double at)> s_Destroys = new List<(Object, double)>();
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastReal;

        class InvokeEntry { public MonoBehaviour mb; public string name; public double at; public float repeat; public bool dead; }

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }
        /// <summary>True: Time advances only by the steps given (Frame(dt) turns it on). False: Time follows the real clock.</summary>
        public static bool ManualTime { get; set; }
        /// <summary>Step used by Frame() and RunUntil in manual mode.</summary>
        public static float ManualStep { get; set; } = 1f / 60f;

        /// <summary>Runs work on the frame loop (safe from any thread); it runs at the start of the next frame.</summary>
        public static void Post(Action action) { if (action != null) s_Posted.Enqueue(action); }

        /// <summary>Runs one frame, Time from the real clock (or ManualStep in manual mode).</summary>
        public static void Frame()
        {
            double now = s_Clock.Elapsed.TotalSeconds, real = now - s_LastReal;
            s_LastReal = now;
            Step(ManualTime ? ManualStep : Math.Min(real, Time.maximumDeltaTime));
        }
        /// <summary>Runs one frame of the given length and switches Time to manual mode.</summary>
        public static void Frame(float deltaTime) { ManualTime = true; s_LastReal = s_Clock.Elapsed.TotalSeconds; Step(Math.Max(0, deltaTime)); }

        /// <summary>Runs frames until done() is true or maxSeconds of engine time pass. Real mode keeps about targetFrameRate (60) frames a second.</summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            double start = Time.s_Unscaled;
            while (!done())
            {
                if (Time.s_Unscaled - start >= maxSeconds) return false;
                if (ManualTime) { Step(ManualStep); Thread.Sleep(1); continue; }
                double t0 = s_Clock.Elapsed.TotalSeconds;
                Frame();
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                int wait = (int)((1.0 / fps - (s_Clock.Elapsed.TotalSeconds - t0)) * 1000);
                Thread.Sleep(Math.Max(1, wait));
            }
            return true;
        }

        /// <summary>The loaded objects' components (or GameObjects) of type T.</summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var result = new List<T>();
            foreach (var go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || go.transform.root.gameObject.m_IsAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) result.Add(g);
                foreach (var c in go.m_Components) if (c is T t && !c.m_Destroyed) result.Add(t);
            }
            return result.ToArray();
        }

        /// <summary>Stand-in of a prefab asset: detaches the object from the scene; it gets no messages and survives scene loads.
        /// Instantiate makes live copies of it.</summary>
        public static GameObject AsPrefab(GameObject go)
        {
            bool was = go.activeInHierarchy;
            go.transform.SetParentInternal(null);
            go.m_IsAsset = true;
            if (was) Deactivate(go);
            return go;
        }

        /// <summary>Sends OnApplicationPause / OnApplicationFocus to the active behaviours.</summary>
        public static void SendApplicationPause(bool paused) => Broadcast(Msg.OnApplicationPause, paused);
        public static void SendApplicationFocus(bool focused) => Broadcast(Msg.OnApplicationFocus, focused);
        internal static void Broadcast(Msg m, object arg)
        {
            foreach (var mb in s_Behaviours.ToArray()) if (!mb.m_Destroyed && mb.m_EnableSent) SendMessage(mb, m, arg);
        }

        /// <summary>Destroys every object (DontDestroyOnLoad and prefabs too) and resets Time, scenes, Resources and the queues.</summary>
        public static void Reset()
        {
            // Objects made while others are torn down (OnDisable/OnDestroy code) go too, in a further pass.
            for (int pass = 0; pass < 3; pass++)
                foreach (var go in s_Objects.ToArray()) if (!go.m_Destroyed && go.transform.parent == null) DestroyNow(go);
            s_Objects.Clear(); s_Behaviours.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_Destroys.Clear();
            while (s_Posted.TryDequeue(out _)) { }
            Time.Reset();
            ManualTime = false; QuitRequested = false;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; Input.location.Stop();
            s_LastReal = s_Clock.Elapsed.TotalSeconds;
            SceneManager.ResetState();
            Resources.Clear();
        }

        internal static double RealClock => s_Clock.Elapsed.TotalSeconds;

        // ---- the frame ----
        // As Unity's UnitySynchronizationContext: an await inside the player loop goes on in the loop (here: the next frame),
        // and an exception of an async void method is logged there.
        sealed class FrameContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Engine.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }
        static readonly FrameContext s_Context = new FrameContext();

        static void Step(double dt)
        {
            var outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try { StepFrame(dt); } finally { SynchronizationContext.SetSynchronizationContext(outer); }
        }

        static void StepFrame(double dt)
        {
            Time.Advance(dt);
            while (s_Posted.TryDequeue(out var a)) Guard(a);
            SceneManager.ProcessPending();
            for (int pass = 0; pass < 10 && RunStarts(); pass++) { }
            Time.s_FixedTime = Math.Max(Time.s_FixedTime, Time.s_Time - Time.maximumDeltaTime);
            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                RunMessage(Msg.FixedUpdate);
                RunCoroutines(2);
            }
            RunMessage(Msg.Update);
            RunInvokes();
            RunCoroutines(0);
            RunMessage(Msg.LateUpdate);
            RunCoroutines(1);
            RunDestroys();
            s_Objects.RemoveAll(o => o.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_Invokes.RemoveAll(i => i.dead);
        }

        static bool RunStarts()
        {
            bool any = false;
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_EnableSent && !mb.m_Started)
                {
                    mb.m_Started = true; any = true;
                    SendMessage(mb, Msg.Start);
                }
            return any;
        }

        static void RunMessage(Msg m)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_Started && mb.m_EnableSent && Messages(mb.GetType())[(int)m] != null) SendMessage(mb, m);
        }

        static void Guard(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        // ---- messages ----
        static MethodInfo[] Messages(Type type) => s_Messages.GetOrAdd(type, t =>
        {
            var r = new MethodInfo[s_MsgNames.Length];
            for (int i = 0; i < r.Length; i++) r[i] = FindMethod(t, s_MsgNames[i]);
            return r;
        });

        // The method of that name on the most derived class that declares one (any access), taking no or one argument.
        internal static MethodInfo FindMethod(Type type, string name) => s_Methods.GetOrAdd((type, name), k =>
        {
            for (var t = k.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                foreach (var m in t.GetMethods(k_Declared))
                    if (m.Name == k.Item2 && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) return m;
            return null;
        });

        internal static void SendMessage(Object target, Msg m, object arg = null)
        {
            var mi = Messages(target.GetType())[(int)m];
            if (mi != null) Call(target, mi, arg);
        }

        internal static bool CallByName(MonoBehaviour target, string name, object arg)
        {
            var mi = FindMethod(target.GetType(), name);
            if (mi == null) return false;
            Call(target, mi, arg);
            return true;
        }

        static void Call(Object target, MethodInfo mi, object arg)
        {
            try
            {
                var ps = mi.GetParameters();
                var r = mi.Invoke(target, BindingFlags.DoNotWrapExceptions, null, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) }, null);
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e, mi.Name);
            }
            catch (Exception e) { Debug.LogException(e, target); }
        }

        // ---- objects ----
        internal static void Register(GameObject go, bool deep)
        {
            go.m_Building = false;
            s_Objects.Add(go);
            if (go.transform.parent == null && !go.m_IsAsset) go.m_SceneHandle = SceneManager.ActiveHandle;
            if (!deep) return;
            foreach (var c in go.m_Components) if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
            foreach (var child in go.m_Transform.m_Children) Register(child.m_GameObject, true);
        }
        internal static void AddBehaviour(MonoBehaviour mb) => s_Behaviours.Add(mb);

        static void Collect(GameObject go, List<GameObject> list, bool all)
        {
            list.Add(go);
            foreach (var c in go.m_Transform.m_Children)
                if (all || c.m_GameObject.m_ActiveSelf) Collect(c.m_GameObject, list, all);
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken) { mb.m_Awoken = true; SendMessage(mb, Msg.Awake); }
            if (mb.m_Enabled && !mb.m_EnableSent && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_EnableSent = true;
                SendMessage(mb, Msg.OnEnable);
            }
        }

        // The object became active in the hierarchy: Awake (once) and OnEnable, parents first.
        internal static void Activate(GameObject go)
        {
            var list = new List<GameObject>();
            Collect(go, list, false);
            foreach (var g in list)
                foreach (var c in g.m_Components.ToArray())
                {
                    if (!g.activeInHierarchy) break;
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) AwakeAndEnable(mb);
                }
        }

        // The object became inactive in the hierarchy: OnDisable, and its coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            var list = new List<GameObject>();
            Collect(go, list, false);
            foreach (var g in list)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    {
                        StopCoroutines(mb, _ => true);
                        if (mb.m_EnableSent) { mb.m_EnableSent = false; SendMessage(mb, Msg.OnDisable); }
                    }
        }

        internal static void ScheduleDestroy(Object obj, float t) => s_Destroys.Add((obj, t <= 0 ? double.MinValue : Time.s_Time + t));

        static void RunDestroys()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var due = s_Destroys.Where(d => d.at <= Time.s_Time).ToList();
                if (due.Count == 0) return;
                s_Destroys.RemoveAll(d => d.at <= Time.s_Time);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go);
                    var all = new List<GameObject>();
                    Collect(go, all, true);
                    foreach (var g in all)
                        foreach (var c in g.m_Components.ToArray())
                            if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) SendMessage(mb, Msg.OnDestroy);
                    go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                    foreach (var g in all)
                    {
                        g.m_Destroyed = true;
                        foreach (var c in g.m_Components) Kill(c);
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component comp:
                    if (comp is MonoBehaviour m)
                    {
                        if (m.m_EnableSent) { m.m_EnableSent = false; SendMessage(m, Msg.OnDisable); }
                        if (m.m_Awoken) SendMessage(m, Msg.OnDestroy);
                    }
                    Kill(comp);
                    comp.m_GameObject.m_Components.Remove(comp);
                    break;
                default:
                    if (obj is ScriptableObject) SendMessage(obj, Msg.OnDestroy);
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void Kill(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb) { StopCoroutines(mb, _ => true); CancelInvoke(mb, null); }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = mb, m_Root = routine, m_Method = method };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Resume(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in s_Coroutines) if (c.m_Owner == mb && !c.m_Done && which(c)) c.m_Done = true;
        }

        static void RunCoroutines(int phase)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done || c.m_Phase != phase) continue;
                bool ready;
                try { ready = Ready(c); }
                catch (Exception e) { Debug.LogException(e, c.m_Owner); c.m_Done = true; continue; }
                if (ready) Resume(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c.m_Phase == 0 && c.m_Frame == Time.frameCount) return false;
            switch (c.m_Wait)
            {
                case WaitForSeconds _: return Time.s_Time >= c.m_ResumeAt;
                case Coroutine other: return other.m_Done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                default: return true;
            }
        }

        static void Resume(Coroutine c)
        {
            c.m_Frame = Time.frameCount;
            while (!c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.m_Owner); c.m_Done = true; return; }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) c.m_Done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator inner && !(y is CustomYieldInstruction)) { c.m_Stack.Push(inner); continue; }
                c.m_Wait = y;
                c.m_Phase = y is WaitForEndOfFrame ? 1 : y is WaitForFixedUpdate ? 2 : 0;
                if (y is WaitForSeconds ws) c.m_ResumeAt = Time.s_Time + ws.m_Seconds;
                // A finished coroutine lets it go on at once; a custom instruction (WaitUntil …) is checked by the frame loop,
                // after Update, as Unity does.
                if (y is Coroutine co && co.m_Done) continue;
                return;
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeat) =>
            s_Invokes.Add(new InvokeEntry { mb = mb, name = name, at = Time.s_Time + Math.Max(0, time), repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (var i in s_Invokes) if (i.mb == mb && (name == null || i.name == name)) i.dead = true;
        }
        internal static bool IsInvoking(MonoBehaviour mb, string name) => s_Invokes.Any(i => !i.dead && i.mb == mb && (name == null || i.name == name));

        static void RunInvokes()
        {
            foreach (var i in s_Invokes.ToArray())
            {
                if (i.dead || i.at > Time.s_Time) continue;
                if (i.mb.m_Destroyed) { i.dead = true; continue; }
                if (i.repeat > 0) i.at += Math.Max(i.repeat, Time.s_Time - i.at); else i.dead = true;
                if (i.mb.m_GameObject.activeInHierarchy && !CallByName(i.mb, i.name, null))
                    Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.name + " couldn't be called.");
            }
        }
    }

    public static class Time
    {
        internal static double s_Time, s_Unscaled, s_FixedTime, s_Real, s_LevelLoad;
        static float s_Delta, s_UnscaledDelta;
        static int s_Frame;

        /// <summary>
        /// The frame's time is returned even inside FixedUpdate in this stub, while Unity returns
        /// fixedTime when called from FixedUpdate.
        /// </summary>
        public static float time => (float)s_Time;
        /// <summary>
        /// The frame's scaled step is returned even inside FixedUpdate in this stub, while Unity
        /// returns fixedDeltaTime when called from FixedUpdate.
        /// </summary>
        public static float deltaTime => s_Delta;
        public static float unscaledTime => (float)s_Unscaled;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoad);
        public static float fixedTime => (float)s_FixedTime;
        /// <summary>
        /// In manual mode this stops following the real clock and grows only by the unscaled frame
        /// steps, so WaitForSecondsRealtime counts frame steps too. In Unity it always follows real
        /// elapsed time.
        /// </summary>
        public static float realtimeSinceStartup => (float)(Engine.ManualTime ? s_Real : Engine.RealClock);
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount => s_Frame;

        internal static void Advance(double dt)
        {
            s_Frame++;
            s_UnscaledDelta = (float)dt;
            s_Delta = (float)(dt * timeScale);
            s_Time += s_Delta;
            s_Unscaled += dt;
            s_Real = Engine.ManualTime ? s_Real + dt : Engine.RealClock;
        }
        internal static void LevelLoaded() => s_LevelLoad = s_Time;
        internal static void Reset()
        {
            s_Time = s_Unscaled = s_FixedTime = s_Real = s_LevelLoad = 0; s_Delta = s_UnscaledDelta = 0; s_Frame = 0;
            timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_Method;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal double m_ResumeAt;
        internal int m_Frame, m_Phase;
        internal volatile bool m_Done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_Until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0) m_Until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_Until) return true;
                m_Until = -1; // ready for reuse
                return false;
            }
        }
        public override void Reset() => m_Until = -1;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    /// <summary>Scene loads and web requests. Subclasses finish it with Complete() (call it on the frame loop, e.g. through Engine.Post).</summary>
    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_Done;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public virtual bool isDone => m_Done;
        public virtual float progress => m_Done ? 1f : m_Progress;
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// The priority is only stored in this stub and orders nothing, while Unity uses it to
        /// order pending async operations.
        /// </summary>
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) Invoke(value); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        protected internal void SetProgress(float value) => m_Progress = value;
        protected internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            var c = m_Completed; m_Completed = null;
            Invoke(c);
        }
        void Invoke(Action<AsyncOperation> a) { try { a?.Invoke(this); } catch (Exception e) { Debug.LogException(e); } }
    }
}
