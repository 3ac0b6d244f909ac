// Stand-in for Prism (Prism.Core) so the WPF app compiles where the real package can't be had; only the members the app uses.
// The event aggregator works: Publish calls every subscriber. Subscriptions hold their delegates
// strongly. ThreadOption.PublisherThread runs on the publishing thread; UIThread posts to the
// SynchronizationContext current when the EventAggregator was made, or runs on the publishing
// thread when there was none (tests, console).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = synchronizationContext };
                    events[typeof(TEventType)] = existing;
                }

                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
        private sealed class Subscription
        {
            public ThreadOption ThreadOption;
            public Action<object> Invoke;
        }

        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected void InternalSubscribe(ThreadOption threadOption, Action<object> invoke)
        {
            lock (subscriptions)
            {
                subscriptions.Add(new Subscription { ThreadOption = threadOption, Invoke = invoke });
            }
        }

        protected void InternalPublish(object payload)
        {
            List<Subscription> current;
            lock (subscriptions)
            {
                current = subscriptions.ToList();
            }

            foreach (var subscription in current)
            {
                if (subscription.ThreadOption == ThreadOption.UIThread && SynchronizationContext != null)
                {
                    SynchronizationContext.Post(_ => subscription.Invoke(payload), null);
                }
                else
                {
                    subscription.Invoke(payload);
                }
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread)
        {
            InternalSubscribe(threadOption, _ => action());
        }

        public void Publish()
        {
            InternalPublish(null);
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread)
        {
            InternalSubscribe(threadOption, payload => action((TPayload)payload));
        }

        public void Publish(TPayload payload)
        {
            InternalPublish(payload);
        }
    }
}
