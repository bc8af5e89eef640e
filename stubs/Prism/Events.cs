// Stand-in for the outside Prism (Composite Application Library) events: an event aggregator that hands out one
// event object per event type, and CompositePresentationEvent<TPayload> that really keeps subscribers and calls them
// on Publish (on the publisher thread, the WPF UI thread or a pool thread). Subscribers are held by strong reference.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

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

    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public class SubscriptionToken
    {
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    using Microsoft.Practices.Composite.Events;

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private class Subscription
        {
            public SubscriptionToken Token;
            public Action<TPayload> Action;
            public ThreadOption ThreadOption;
            public Predicate<TPayload> Filter;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// keepSubscriberReferenceAlive is ignored in this stub, while in Prism false makes the
        /// subscription hold the subscriber weakly. A null action is also accepted here without a
        /// check and fails only when the event is published, unlike Prism, which throws
        /// ArgumentNullException when subscribing.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread,
            bool keepSubscriberReferenceAlive = false, Predicate<TPayload> filter = null)
        {
            var subscription = new Subscription { Token = new SubscriptionToken(), Action = action, ThreadOption = threadOption, Filter = filter };
            lock (_subscriptions) _subscriptions.Add(subscription);
            return subscription.Token;
        }

        public void Publish(TPayload payload)
        {
            Subscription[] subscriptions;
            lock (_subscriptions) subscriptions = _subscriptions.ToArray();
            foreach (var s in subscriptions.Where(s => s.Filter == null || s.Filter(payload)))
            {
                Action<TPayload> action = s.Action;
                if (s.ThreadOption == ThreadOption.UIThread)
                    PublishOnUIThread(action, payload);
                else if (s.ThreadOption == ThreadOption.BackgroundThread)
                    ThreadPool.QueueUserWorkItem(_ => action(payload));
                else
                    action(payload);
            }
        }

        // Kept apart so that Publish itself needs no PresentationFramework type.
        private static void PublishOnUIThread(Action<TPayload> action, TPayload payload)
        {
            if (Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(action, payload);
            else
                action(payload);
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token == token);
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Action == subscriber);
        }

        public bool Contains(SubscriptionToken token)
        {
            lock (_subscriptions) return _subscriptions.Any(s => s.Token == token);
        }
    }
}
