// Stand-in for Prism (Prism.Core) so the WPF app compiles where the real package can't be had; only the members the app uses.
// The event aggregator works: Publish calls every subscriber whose filter passes. Subscriptions
// hold their delegates strongly (keepSubscriberReferenceAlive is accepted and ignored).
// ThreadOption.PublisherThread runs on the publishing thread; UIThread posts to the
// SynchronizationContext current when the EventAggregator was made, or runs on the publishing
// thread when there was none (tests, console); BackgroundThread runs on the thread pool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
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

    public sealed class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> unsubscribe;

        internal SubscriptionToken(Action<SubscriptionToken> unsubscribe)
        {
            this.unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            unsubscribe?.Invoke(this);
            unsubscribe = null;
        }
    }

    public abstract class EventBase
    {
        private sealed class Subscription
        {
            public SubscriptionToken Token;
            public Delegate Action;
            public ThreadOption ThreadOption;
            public Func<object, bool> Filter;
            public Action<object> Invoke;
        }

        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption threadOption, Func<object, bool> filter, Action<object> invoke)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var token = new SubscriptionToken(Unsubscribe);
            lock (subscriptions)
            {
                subscriptions.Add(new Subscription { Token = token, Action = action, ThreadOption = threadOption, Filter = filter, Invoke = invoke });
            }

            return token;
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
                if (subscription.Filter != null && !subscription.Filter(payload))
                {
                    continue;
                }

                switch (subscription.ThreadOption)
                {
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => subscription.Invoke(payload), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => subscription.Invoke(payload));
                        break;
                    default:
                        subscription.Invoke(payload);
                        break;
                }
            }
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(x => Equals(x.Action, action));
            }
        }

        protected bool InternalContains(Delegate action)
        {
            lock (subscriptions)
            {
                return subscriptions.Any(x => Equals(x.Action, action));
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(x => x.Token == token);
            }
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (subscriptions)
            {
                return subscriptions.Any(x => x.Token == token);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false);
        }

        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption)
        {
            return Subscribe(action, threadOption, false);
        }

        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return InternalSubscribe(action, threadOption, null, _ => action());
        }

        public virtual void Publish()
        {
            InternalPublish(null);
        }

        public virtual void Unsubscribe(Action subscriber)
        {
            InternalUnsubscribe(subscriber);
        }

        public virtual bool Contains(Action subscriber)
        {
            return InternalContains(subscriber);
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false, null);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false, filter);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return Subscribe(action, threadOption, false, null);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        }

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            Func<object, bool> objectFilter = filter == null ? null : payload => filter((TPayload)payload);
            return InternalSubscribe(action, threadOption, objectFilter, payload => action((TPayload)payload));
        }

        public virtual void Publish(TPayload payload)
        {
            InternalPublish(payload);
        }

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            InternalUnsubscribe(subscriber);
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            return InternalContains(subscriber);
        }
    }
}
