/*
 * An in-process publish-and-subscribe hub with a shared default instance. Each subscription is a
 * tuple of receiver, exact message type and handler, held in one list that also serves as the
 * lock. Publishing copies the matching entries under the lock and calls them outside it, so
 * handlers can subscribe or unsubscribe without deadlock. Subscribers of a base type or interface
 * do not receive derived messages.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace SybeTra.Mvvm.Messenger
{
    /// <summary>
    /// Delivers each message, on the publisher's thread, to the handlers subscribed to its exact type,
    /// in the order they subscribed. Handlers may subscribe and unsubscribe while a message is delivered.
    /// </summary>
    public class MessageAggregator : IMessageAggregator
    {
        private static readonly MessageAggregator _default = new MessageAggregator();
        /// <summary>
        /// Item1 is the receiver, Item2 the message type and Item3 the handler; one receiver may
        /// appear with several types and handlers.
        /// </summary>
        private readonly List<Tuple<object, Type, Delegate>> _subscriptions = new List<Tuple<object, Type, Delegate>>();

        public static IMessageAggregator Default
        {
            get { return _default; }
        }

        public void Subscribe<TMessage>(object receiver, Action<TMessage> action)
        {
            lock (_subscriptions)
                _subscriptions.Add(Tuple.Create(receiver, typeof(TMessage), (Delegate)action));
        }

        public void Publish<TMessage>(TMessage message)
        {
            List<Tuple<object, Type, Delegate>> handlers;
            lock (_subscriptions)
                handlers = _subscriptions.Where(s => s.Item2 == typeof(TMessage)).ToList();
            foreach (var handler in handlers)
            {
                bool stillSubscribed;
                lock (_subscriptions)
                    stillSubscribed = _subscriptions.Contains(handler);
                if (stillSubscribed)
                    ((Action<TMessage>)handler.Item3)(message);
            }
        }

        /// <summary>
        /// Delivers the message only to subscribers that are of type TTarget.
        /// </summary>
        public void Publish<TMessage, TTarget>(TMessage message)
        {
            List<Tuple<object, Type, Delegate>> handlers;
            lock (_subscriptions)
                handlers = _subscriptions.Where(s => s.Item2 == typeof(TMessage) && s.Item1 is TTarget).ToList();
            foreach (var handler in handlers)
                ((Action<TMessage>)handler.Item3)(message);
        }

        public void Unsubscribe(object receiver)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Item1 == receiver);
        }

        public void Unsubscribe<TMessage>(object receiver)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Item1 == receiver && s.Item2 == typeof(TMessage));
        }

        public void Unsubscribe<TMessage>(object receiver, Action<TMessage> action)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Item1 == receiver && s.Item2 == typeof(TMessage) && s.Item3.Equals(action));
        }
    }
}
