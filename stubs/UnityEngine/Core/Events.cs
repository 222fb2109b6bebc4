// Stand-in of Unity: UnityEngine.Events (UnityEvent and UnityAction). Persistent listeners (what a scene or prefab file
// wires, added here by the player through AddPersistentListener) are copied by Instantiate and pointed at the copy;
// runtime listeners (AddListener) are not, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> m_Persistent = new List<Delegate>();
        readonly List<Delegate> m_Listeners = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) m_Listeners.Add(d); }
        protected void AddPersistent(Delegate d) { if (d != null) m_Persistent.Add(d); }
        protected void Remove(Delegate d) => m_Listeners.RemoveAll(x => Equals(x, d));
        protected Delegate[] Listeners => m_Persistent.Concat(m_Listeners).ToArray();
        public void RemoveAllListeners() => m_Listeners.Clear();
        public int GetPersistentEventCount() => m_Persistent.Count;

        // Instantiate: a new event of the same type with the persistent listeners, pointed at the copied objects.
        internal UnityEventBase CloneFor(Func<object, object> remap)
        {
            var e = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var d in m_Persistent)
                e.m_Persistent.Add(d.Target != null && remap(d.Target) is object t && !ReferenceEquals(t, d.Target) ? Delegate.CreateDelegate(d.GetType(), t, d.Method) : d);
            return e;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        /// <summary>Stand-in only: a listener as a scene or prefab file wires it (kept by Instantiate).</summary>
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);
        public void Invoke() { foreach (UnityAction a in Listeners) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        /// <summary>Stand-in only: a listener as a scene or prefab file wires it (kept by Instantiate).</summary>
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Listeners) a(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        /// <summary>Stand-in only: a listener as a scene or prefab file wires it (kept by Instantiate).</summary>
        public void AddPersistentListener(UnityAction<T0, T1> call) => AddPersistent(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Listeners) a(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
        /// <summary>Stand-in only: a listener as a scene or prefab file wires it (kept by Instantiate).</summary>
        public void AddPersistentListener(UnityAction<T0, T1, T2> call) => AddPersistent(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> a in Listeners) a(arg0, arg1, arg2); }
    }
}
