// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>; only the members DrainPlan calls).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    // Two kinds of listener, as in Unity: persistent ones (set up with the scene, copied by Instantiate and
    // re-bound to the copy when their target is in the copied hierarchy) run first, then the ones added with
    // AddListener at run time (not copied).
    public class UnityEvent
    {
        // Fields may be left unset when Instantiate copies the event without running a constructor.
        internal List<UnityAction> persistentCalls = new List<UnityAction>();

        [NonSerialized]
        private List<UnityAction> listeners = new List<UnityAction>();

        private List<UnityAction> Persistent => persistentCalls ??= new List<UnityAction>();

        private List<UnityAction> Listeners => listeners ??= new List<UnityAction>();

        public UnityEvent()
        {
        }

        public void AddListener(UnityAction call)
        {
            if (call != null)
                Listeners.Add(call);
        }

        internal void AddPersistentListener(UnityAction call)
        {
            if (call != null)
                Persistent.Add(call);
        }

        internal void RemoveListener(UnityAction call)
        {
            Listeners.Remove(call);
        }

        internal void RemoveAllListeners()
        {
            Listeners.Clear();
        }

        internal int listenerCount => Persistent.Count + Listeners.Count;

        public void Invoke()
        {
            // A snapshot, so listeners added or removed while invoking take effect next time.
            var calls = new List<UnityAction>(Persistent);
            calls.AddRange(Listeners);
            foreach (UnityAction call in calls)
                call();
        }
    }

    public class UnityEvent<T0>
    {
        // Fields may be left unset when Instantiate copies the event without running a constructor.
        internal List<UnityAction<T0>> persistentCalls = new List<UnityAction<T0>>();

        [NonSerialized]
        private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        private List<UnityAction<T0>> Persistent => persistentCalls ??= new List<UnityAction<T0>>();

        private List<UnityAction<T0>> Listeners => listeners ??= new List<UnityAction<T0>>();

        internal UnityEvent()
        {
        }

        public void AddListener(UnityAction<T0> call)
        {
            if (call != null)
                Listeners.Add(call);
        }

        internal void AddPersistentListener(UnityAction<T0> call)
        {
            if (call != null)
                Persistent.Add(call);
        }

        internal void RemoveListener(UnityAction<T0> call)
        {
            Listeners.Remove(call);
        }

        internal void RemoveAllListeners()
        {
            Listeners.Clear();
        }

        internal int listenerCount => Persistent.Count + Listeners.Count;

        internal void Invoke(T0 arg0)
        {
            var calls = new List<UnityAction<T0>>(Persistent);
            calls.AddRange(Listeners);
            foreach (UnityAction<T0> call in calls)
                call(arg0);
        }
    }
}
