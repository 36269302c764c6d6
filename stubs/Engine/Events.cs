// Stand-in of Unity's events (UnityEngine.Events): UnityAction and UnityEvent with runtime listeners
// and the listeners a scene binds in the inspector (persistent ones, which RemoveAllListeners keeps).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Plain lists of delegates: Instantiate copies them and re-points listeners on cloned objects.
        protected List<Delegate> persistentListeners = new List<Delegate>();
        protected List<Delegate> listeners = new List<Delegate>();

        /// <summary>Stand-in helper: binds a listener as the scene does in the inspector.</summary>
        public void AddPersistentListener(UnityAction call) => persistentListeners.Add(call);


        /// <summary>Removes the listeners added by code; the scene's persistent ones stay, as in Unity.</summary>
        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>Runs every listener, persistent ones first; an exception in one is logged and
        /// the rest still run.</summary>
        protected void InvokeAll(Action<Delegate> call)
        {
            var all = new List<Delegate>(persistentListeners);
            all.AddRange(listeners);
            foreach (Delegate d in all)
            {
                try { call(d); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() => InvokeAll(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        /// <summary>Stand-in helper: a persistent listener that receives the event's value.</summary>
        public void AddPersistentListener(UnityAction<T0> call) => persistentListeners.Add(call);

        public void Invoke(T0 arg0) => InvokeAll(d =>
        {
            if (d is UnityAction<T0> typed) typed(arg0);
            else ((UnityAction)d)();
        });
    }
}
