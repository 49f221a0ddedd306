// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T>): runtime listeners only, called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A list of listeners without arguments. Invoke calls a snapshot of the list, so a listener added
    /// while it runs is called from the next Invoke on; an exception in one listener is logged and the
    /// next listener still runs.
    /// </summary>
    public class UnityEvent
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call != null)
            {
                listeners.Add(call);
            }
        }

        public void RemoveListener(UnityAction call)
        {
            if (call != null)
            {
                listeners.Remove(call);
            }
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            UnityAction[] calls = listeners.ToArray();
            foreach (UnityAction call in calls)
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    EventErrors.Log(e);
                }
            }
        }

        /// <summary>A new event with the same listeners, for a component copied by Instantiate.</summary>
        internal UnityEvent Copy()
        {
            UnityEvent copy = new UnityEvent();
            copy.listeners.AddRange(listeners);
            return copy;
        }

        internal int ListenerCount => listeners.Count;
    }

    /// <summary>The same as UnityEvent, with one argument passed to every listener.</summary>
    public class UnityEvent<T0>
    {
        private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            if (call != null)
            {
                listeners.Add(call);
            }
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            if (call != null)
            {
                listeners.Remove(call);
            }
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            UnityAction<T0>[] calls = listeners.ToArray();
            foreach (UnityAction<T0> call in calls)
            {
                try
                {
                    call(arg0);
                }
                catch (Exception e)
                {
                    EventErrors.Log(e);
                }
            }
        }

        /// <summary>A new event with the same listeners, for a component copied by Instantiate.</summary>
        internal UnityEvent<T0> Copy()
        {
            UnityEvent<T0> copy = new UnityEvent<T0>();
            copy.listeners.AddRange(listeners);
            return copy;
        }

        internal int ListenerCount => listeners.Count;
    }

    internal static class EventErrors
    {
        /// <summary>A listener's exception is logged as an error, as the engine does, and not thrown on.</summary>
        internal static void Log(Exception e)
        {
            Debug.LogException(e);
        }
    }
}
