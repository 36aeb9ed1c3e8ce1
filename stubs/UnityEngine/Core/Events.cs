// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>A callback without arguments.</summary>
    public delegate void UnityAction();

    /// <summary>A callback with one argument.</summary>
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A callback with two arguments.</summary>
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Listener list shared by the UnityEvent kinds; Invoke runs them in order.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        internal List<Delegate> listeners = new List<Delegate>();

        internal void Add(Delegate d) => (listeners ??= new List<Delegate>()).Add(d);

        internal void Remove(Delegate d) => listeners?.Remove(d);

        internal Delegate[] Snapshot() => listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();

        /// <summary>Removes every runtime listener.</summary>
        public void RemoveAllListeners() => listeners?.Clear();

        // Inspector-wired listeners: a target object and a method name, copied with the object.
        [Serializable]
        internal class PersistentCall
        {
            public Object target;
            public string method;
            public object[] args;
        }

        internal List<PersistentCall> persistent = new List<PersistentCall>();

        /// <summary>
        /// Host only: wires a method of target as the inspector does (with fixed arguments, or
        /// the event's own when none are given); kept when the object is instantiated.
        /// </summary>
        public void AddPersistentListener(Object target, string method, params object[] args)
        {
            persistent.Add(new PersistentCall { target = target, method = method, args = args });
        }

        internal void InvokePersistent(params object[] eventArgs)
        {
            foreach (PersistentCall call in persistent.ToArray())
            {
                if (!call.target)
                    continue;
                object[] args = call.args != null && call.args.Length > 0 ? call.args : eventArgs;
                // As in Unity, a persistent call may name a non-public method.
                var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
                System.Reflection.MethodInfo m = call.target.GetType().GetMethod(call.method, flags, null, Array.ConvertAll(args, a => a.GetType()), null)
                    ?? call.target.GetType().GetMethod(call.method, flags, null, Type.EmptyTypes, null);
                m.Invoke(call.target, m.GetParameters().Length == 0 ? null : args);
            }
        }
    }

    /// <summary>An event without arguments.</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>Adds a listener.</summary>
        public void AddListener(UnityAction call) => Add(call);

        /// <summary>Removes a listener.</summary>
        public void RemoveListener(UnityAction call) => Remove(call);

        /// <summary>Calls every listener.</summary>
        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction a in Snapshot())
            {
                a();
            }
        }
    }

    /// <summary>An event with one argument.</summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        /// <summary>Adds a listener.</summary>
        public void AddListener(UnityAction<T0> call) => Add(call);

        /// <summary>Removes a listener.</summary>
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        /// <summary>Calls every listener.</summary>
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> a in Snapshot())
            {
                a(arg0);
            }
        }
    }

}
