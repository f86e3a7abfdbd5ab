// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events), written from how the
// program calls it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Practices.Prism.Events
{
    public abstract class EventBase
    {
    }

    /// <summary>
    /// An event with a payload. As in Prism, a subscriber that is an object's method is held weakly,
    /// so a discarded view model stops receiving it.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<(WeakReference Target, MethodInfo Method, Action<TPayload> Strong)> _subscribers =
            new List<(WeakReference, MethodInfo, Action<TPayload>)>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers)
            {
                _subscribers.Add(action.Target == null
                    ? (null, null, action)
                    : (new WeakReference(action.Target), action.Method, null));
            }
        }

        public void Publish(TPayload payload)
        {
            var live = new List<Action<TPayload>>();
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => s.Strong == null && !s.Target.IsAlive);
                foreach (var s in _subscribers)
                {
                    var target = s.Target?.Target;
                    if (s.Strong != null) live.Add(s.Strong);
                    else if (target != null) live.Add((Action<TPayload>)s.Method.CreateDelegate(typeof(Action<TPayload>), target));
                }
            }
            foreach (var action in live) action(payload);
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Hands out one instance of each event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e)) _events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }
}
