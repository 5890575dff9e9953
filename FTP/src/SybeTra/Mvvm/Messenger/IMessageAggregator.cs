/*
 * Contract for a publish-subscribe hub. Receivers subscribe a handler per message type. Publishers
 * either broadcast a message or aim it at a target type. Receivers can unsubscribe entirely, by
 * type, or per handler.
 */
#region

using System;

#endregion

namespace SybeTra.Mvvm.Messenger
{
    public interface IMessageAggregator 
    {
        void Subscribe<TMessage>(object receiver, Action<TMessage> action);
        void Publish<TMessage>(TMessage message);
        void Publish<TMessage, TTarget>(TMessage message);
        void Unsubscribe(object receiver);
        void Unsubscribe<TMessage>(object receiver);
        void Unsubscribe<TMessage>(object receiver, Action<TMessage> action);
    }
}
