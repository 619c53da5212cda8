// Stand-in for the MvvmCross Messenger plugin (MvvmCross.Plugin.Messenger), part of the MvvmCross
// stand-in (see Mvx.cs): messages published to the live subscribers of their type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    /// <summary>
    /// Holds a subscription: the hub keeps only a weak reference to the token, so a subscription
    /// lives as long as its token is referenced (or until it is unsubscribed).
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action dispose;

        internal MvxSubscriptionToken(Type messageType, Action<object> deliver, Action dispose)
        {
            MessageType = messageType;
            Deliver = deliver;
            this.dispose = dispose;
        }

        public Guid Id { get; } = Guid.NewGuid();
        internal Type MessageType { get; }
        internal Action<object> Deliver { get; }

        public void Dispose() => dispose();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>Delivers each published message, on the publisher's thread, to the live subscribers of its type.</summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Guid, WeakReference<MvxSubscriptionToken>> subscriptions = new Dictionary<Guid, WeakReference<MvxSubscriptionToken>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            MvxSubscriptionToken token = null;
            token = new MvxSubscriptionToken(typeof(TMessage), message => deliveryAction((TMessage)message), () => Unsubscribe<TMessage>(token));
            lock (subscriptions)
            {
                subscriptions[token.Id] = new WeakReference<MvxSubscriptionToken>(token);
            }
            return token;
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage
        {
            lock (subscriptions)
            {
                subscriptions.Remove(token.Id);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<MvxSubscriptionToken> receivers;
            lock (subscriptions)
            {
                foreach (var dead in subscriptions.Where(s => !s.Value.TryGetTarget(out _)).Select(s => s.Key).ToList())
                {
                    subscriptions.Remove(dead);
                }
                receivers = subscriptions.Values.Select(s => s.TryGetTarget(out var t) ? t : null)
                    .Where(t => t != null && t.MessageType == typeof(TMessage)).ToList();
            }
            foreach (var receiver in receivers)
            {
                receiver.Deliver(message);
            }
        }
    }
}
