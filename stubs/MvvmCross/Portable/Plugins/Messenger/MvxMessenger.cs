// Stand-in for the MvvmCross 5 Messenger plugin (not served here): messages published to the
// subscribers of their type. A strong subscription lasts until its token is disposed; a weak one
// also ends once nobody holds its token any more.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
            Sender = sender;
        }

        public object Sender { get; private set; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _unsubscribe;
        private readonly object _keptAlive;

        internal MvxSubscriptionToken(Guid id, Action unsubscribe, object keptAlive)
        {
            Id = id;
            _unsubscribe = unsubscribe;
            _keptAlive = keptAlive;
        }

        public Guid Id { get; }

        public void Dispose()
        {
            _unsubscribe();
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private sealed class Subscription
        {
            public Guid Id;
            public Func<MvxMessage, bool> Deliver;
        }

        private readonly Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            var id = Guid.NewGuid();
            var weak = reference == MvxReference.Weak ? new WeakReference<Action<TMessage>>(deliveryAction) : null;
            var strong = weak == null ? deliveryAction : null;
            Func<MvxMessage, bool> deliver = message =>
            {
                var action = strong;
                if (action == null && !weak.TryGetTarget(out action))
                {
                    return false;
                }
                action((TMessage)message);
                return true;
            };
            lock (_subscriptions)
            {
                List<Subscription> list;
                if (!_subscriptions.TryGetValue(typeof(TMessage), out list))
                {
                    _subscriptions[typeof(TMessage)] = list = new List<Subscription>();
                }
                list.Add(new Subscription { Id = id, Deliver = deliver });
            }
            return new MvxSubscriptionToken(id, () => Remove(typeof(TMessage), id), deliveryAction);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            Remove(typeof(TMessage), subscriptionToken.Id);
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (_subscriptions)
            {
                List<Subscription> list;
                if (_subscriptions.TryGetValue(messageType, out list))
                {
                    list.RemoveAll(s => s.Id == id);
                }
            }
        }

        /// <summary>Delivers on the publishing thread.</summary>
        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            Subscription[] subscriptions;
            lock (_subscriptions)
            {
                List<Subscription> list;
                subscriptions = _subscriptions.TryGetValue(message.GetType(), out list) ? list.ToArray() : new Subscription[0];
            }
            foreach (var subscription in subscriptions.Where(s => !s.Deliver(message)))
            {
                Remove(message.GetType(), subscription.Id);
            }
        }
    }
}
