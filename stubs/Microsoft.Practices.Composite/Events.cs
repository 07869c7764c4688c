// Stand-in for Prism 2 (Microsoft.Practices.Composite), events: an event aggregator that hands out one
// event object per event type, each keeping its subscribers and calling them on Publish.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class SubscriptionToken
    {
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> _subscribers = new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            SubscriptionToken token = new SubscriptionToken();
            lock (_subscribers)
            {
                _subscribers.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(token, action));
            }
            return token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => s.Key == token);
            }
        }

        public virtual void Publish(TPayload payload)
        {
            List<KeyValuePair<SubscriptionToken, Action<TPayload>>> subscribers;
            lock (_subscribers)
            {
                subscribers = new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>(_subscribers);
            }
            foreach (var subscriber in subscribers)
            {
                subscriber.Value(payload);
            }
        }
    }
}
