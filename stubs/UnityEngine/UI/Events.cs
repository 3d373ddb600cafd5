// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent listener lists (runtime
// listeners only; Invoke calls them in the order they were added).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void Add(Delegate call)
        {
            if (call != null) _listeners.Add(call);
        }

        protected void Remove(Delegate call) { _listeners.Remove(call); }

        /// <summary>A copy, so listeners may add or remove listeners while the event runs.</summary>
        protected Delegate[] Listeners() { return _listeners.ToArray(); }

        public void RemoveAllListeners() { _listeners.Clear(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (Delegate call in Listeners()) ((UnityAction)call)();
        }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Listeners()) ((UnityAction<T0>)call)(arg0);
        }
    }
}
