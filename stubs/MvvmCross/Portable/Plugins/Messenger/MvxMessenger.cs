// Stand-in for the MvvmCross 5 Messenger plugin (not served here): messages published to the
// subscribers of their type. The app's one subscription asks to be held strongly, so every
// subscription lasts as long as the messenger.
using System;
using System.Collections.Generic;

namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        /// <summary>
        /// The sender is checked but not kept, unlike MvvmCross, which exposes it as Sender.
        /// </summary>
        protected MvxMessage(object sender)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
        }
    }

    public enum MvxReference
    {
        Strong
    }

    public interface IMvxMessenger
    {
        void Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, List<Action<MvxMessage>>> _subscriptions = new Dictionary<Type, List<Action<MvxMessage>>>();

        /// <summary>
        /// Returns no MvxSubscriptionToken, unlike MvvmCross, so a subscription here can never be
        /// ended.
        /// </summary>
        public void Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference) where TMessage : MvxMessage
        {
            lock (_subscriptions)
            {
                List<Action<MvxMessage>> list;
                if (!_subscriptions.TryGetValue(typeof(TMessage), out list))
                {
                    _subscriptions[typeof(TMessage)] = list = new List<Action<MvxMessage>>();
                }
                list.Add(message => deliveryAction((TMessage)message));
            }
        }

        /// <summary>Delivers on the publishing thread.</summary>
        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            Action<MvxMessage>[] subscriptions;
            lock (_subscriptions)
            {
                List<Action<MvxMessage>> list;
                subscriptions = _subscriptions.TryGetValue(message.GetType(), out list) ? list.ToArray() : new Action<MvxMessage>[0];
            }
            foreach (var deliver in subscriptions)
            {
                deliver(message);
            }
        }
    }
}
