using System;

namespace Brirelor.Common.Abstractions
{
    /// <summary>
    /// Message hub that connects senders and recipients by message type and an optional key.
    /// A registration with a null key receives the messages of every key.
    /// </summary>
    public interface IMessageHub : IDisposable
    {
        bool IsRegistered<TMessage>(object recipient, string messageKey = null) where TMessage : class;

        void Register<TRecipient, TMessage>(TRecipient recipient, string messageKey, MessageHandler<TRecipient, TMessage> handler)
            where TRecipient : class
            where TMessage : class;

        void Register<TRecipient, TMessage>(TRecipient recipient, MessageHandler<TRecipient, TMessage> handler)
            where TRecipient : class
            where TMessage : class;

        void Send<TMessage>(TMessage message, string messageKey = null) where TMessage : class;

        void Enque<TMessage>(TMessage message, string messageKey = null) where TMessage : class;

        void UnRegister<TMessage>(object recipient, string messageKey = null) where TMessage : class;

        void UnRegisterAll(object recipient);
    }
}
