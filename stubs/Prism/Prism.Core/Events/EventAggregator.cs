// Stand-in for Prism.Events (Prism.Core package): IEventAggregator, EventAggregator, EventBase,
// PubSubEvent, PubSubEvent<TPayload>, SubscriptionToken and ThreadOption.
namespace Prism.Events
{
    /// <summary>
    /// Hands out one instance of each event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Where a subscriber is called.
    /// </summary>
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    /// <summary>
    /// Identifies a subscription so that it can be removed.
    /// </summary>
    public sealed class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly Guid _token = Guid.NewGuid();
        private Action<SubscriptionToken> _unsubscribeAction;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
        {
            _unsubscribeAction = unsubscribeAction;
        }

        public bool Equals(SubscriptionToken other) => other != null && _token == other._token;

        public override bool Equals(object obj) => ReferenceEquals(this, obj) || Equals(obj as SubscriptionToken);

        public override int GetHashCode() => _token.GetHashCode();

        public void Dispose()
        {
            _unsubscribeAction?.Invoke(this);
            _unsubscribeAction = null;
        }
    }

    /// <summary>
    /// The default aggregator; events created by it post UI-thread subscribers to the
    /// synchronization context that was current when the aggregator was created.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _syncContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = _syncContext };
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// Holds the subscriptions of one event.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected sealed class Subscription
        {
            public SubscriptionToken Token;
            public Delegate Action;
            public Delegate Filter;
            public ThreadOption ThreadOption;
        }

        protected SubscriptionToken InternalSubscribe(Delegate action, Delegate filter, ThreadOption threadOption)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            if (threadOption == ThreadOption.UIThread && SynchronizationContext == null)
                throw new InvalidOperationException("To use the UIThread option, create the EventAggregator on the UI thread.");

            var token = new SubscriptionToken(Unsubscribe);
            lock (_subscriptions)
                _subscriptions.Add(new Subscription { Token = token, Action = action, Filter = filter, ThreadOption = threadOption });
            return token;
        }

        /// <summary>
        /// Calls every subscriber whose filter accepts the arguments, on its chosen thread.
        /// </summary>
        protected void InternalPublish(params object[] arguments)
        {
            Subscription[] subscriptions;
            lock (_subscriptions)
                subscriptions = _subscriptions.ToArray();

            foreach (var subscription in subscriptions)
            {
                if (subscription.Filter != null && !(bool)subscription.Filter.DynamicInvoke(arguments))
                    continue;

                var action = subscription.Action;
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.UIThread:
                        SynchronizationContext.Post(_ => action.DynamicInvoke(arguments), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => action.DynamicInvoke(arguments));
                        break;
                    default:
                        // Subscribers and filters are called through DynamicInvoke, so an
                        // exception thrown by a publisher-thread subscriber reaches the publisher
                        // wrapped in a TargetInvocationException. Prism calls the delegate
                        // directly, so the original exception surfaces there.
                        action.DynamicInvoke(arguments);
                        break;
                }
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Token.Equals(token));
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (_subscriptions)
                return _subscriptions.Any(s => s.Token.Equals(token));
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (_subscriptions)
            {
                var subscription = _subscriptions.FirstOrDefault(s => Equals(s.Action, action));
                if (subscription != null)
                    _subscriptions.Remove(subscription);
            }
        }

        protected bool InternalContains(Delegate action)
        {
            lock (_subscriptions)
                return _subscriptions.Any(s => Equals(s.Action, action));
        }
    }

    /// <summary>
    /// An event without payload.
    /// </summary>
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread)
            => InternalSubscribe(action, null, threadOption);

        public virtual void Publish() => InternalPublish();

        public virtual void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);

        public virtual bool Contains(Action subscriber) => InternalContains(subscriber);
    }

    /// <summary>
    /// An event that carries a payload of type <typeparamref name="TPayload"/>.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, null);

        public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter) => Subscribe(action, ThreadOption.PublisherThread, filter);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, Predicate<TPayload> filter)
            => InternalSubscribe(action, filter, threadOption);

        public virtual void Publish(TPayload payload) => InternalPublish(payload);

        public virtual void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);

        public virtual bool Contains(Action<TPayload> subscriber) => InternalContains(subscriber);
    }
}
