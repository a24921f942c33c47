// Stand-in for Prism.Events (Prism.Core): event aggregator with weak subscriptions, delivered synchronously on the
// publisher's thread.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>One instance of each event type per aggregator.</summary>
    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e)) _events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }

    /// <summary>Identifies one subscription, for Unsubscribe.</summary>
    public sealed class SubscriptionToken { }

    public abstract class EventBase
    {
        readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// Holds the subscriber weakly: the delegate's target through a WeakReference plus its method. A static
        /// method is held as is. Once the target has been collected the subscription is dropped; a lambda that
        /// captures locals has a closure object that only the delegate references, so it is dropped at the next
        /// collection.
        /// </summary>
        protected SubscriptionToken InternalSubscribe(Delegate action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var subscription = new Subscription(action);
            lock (_subscriptions) _subscriptions.Add(subscription);
            return subscription.Token;
        }

        /// <summary>The delegates of the live subscriptions, in subscription order; dead ones are removed.</summary>
        protected List<TDelegate> LiveSubscribers<TDelegate>() where TDelegate : Delegate
        {
            var live = new List<TDelegate>();
            lock (_subscriptions)
                _subscriptions.RemoveAll(s =>
                {
                    var d = s.GetDelegate();
                    if (d != null) live.Add((TDelegate)d);
                    return d == null;
                });
            return live;
        }

        /// <summary>An unknown or already removed token is ignored.</summary>
        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token == token);
        }

        sealed class Subscription
        {
            public readonly SubscriptionToken Token = new SubscriptionToken();
            readonly Delegate _static;
            readonly WeakReference _target;
            readonly MethodInfo _method;
            readonly Type _delegateType;

            public Subscription(Delegate action)
            {
                if (action.Target == null) { _static = action; return; }
                _target = new WeakReference(action.Target);
                _method = action.Method;
                _delegateType = action.GetType();
            }

            public Delegate GetDelegate()
            {
                if (_static != null) return _static;
                var target = _target.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => InternalSubscribe(action);

        public void Publish()
        {
            foreach (var action in LiveSubscribers<Action>()) action();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => InternalSubscribe(action);

        public void Publish(TPayload payload)
        {
            foreach (var action in LiveSubscribers<Action<TPayload>>()) action(payload);
        }
    }
}
