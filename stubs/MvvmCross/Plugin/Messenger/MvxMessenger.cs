// Stand-in for MvvmCross's Messenger plugin: synchronous publish to subscribers held by strong references until their token is disposed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; private set; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
        void RequestPurge(Type messageType);
        bool HasSubscriptionsForTag<TMessage>(string tag) where TMessage : MvxMessage;
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private Action _unsubscribe;

        public MvxSubscriptionToken(Action unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            _unsubscribe?.Invoke();
            _unsubscribe = null;
        }
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private sealed class Subscription
        {
            public Type MessageType;
            public string Tag;
            public Action<object> Deliver;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// The reference argument is ignored, so every subscription is held strongly until its
        /// token is disposed, unlike MvvmCross, where the default Weak reference lets a collected
        /// subscriber drop out.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            var subscription = new Subscription { MessageType = typeof(TMessage), Tag = tag, Deliver = m => deliveryAction((TMessage)m) };
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
            return new MvxSubscriptionToken(() =>
            {
                lock (_subscriptions)
                {
                    _subscriptions.Remove(subscription);
                }
            });
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
        {
            // Nothing is marshalled to the main thread here: handlers run synchronously on
            // whichever thread calls Publish, unlike MvvmCross.
            return Subscribe(deliveryAction, reference, tag);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Subscription> receivers;
            lock (_subscriptions)
            {
                receivers = _subscriptions.Where(s => s.MessageType.IsInstanceOfType(message)).ToList();
            }
            foreach (var receiver in receivers)
            {
                receiver.Deliver(message);
            }
        }

        public void RequestPurge(Type messageType)
        {
        }

        public bool HasSubscriptionsForTag<TMessage>(string tag) where TMessage : MvxMessage
        {
            lock (_subscriptions)
            {
                return tag != null && _subscriptions.Any(s => s.MessageType == typeof(TMessage) && s.Tag == tag);
            }
        }
    }
}
