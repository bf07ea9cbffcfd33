using Brirelor.Common.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brirelor.Tests
{
    /// <summary>
    /// A message hub for tests: keeps what is sent (from any thread); nothing is delivered.
    /// </summary>
    internal class RecordingHub : IMessageHub
    {
        private readonly List<object> _sent = new List<object>();

        public List<T> Sent<T>() where T : class
        {
            lock (_sent)
            {
                return _sent.OfType<T>().ToList();
            }
        }

        public T Last<T>() where T : class => Sent<T>().Last();

        public void Send<TMessage>(TMessage message, string messageKey = null) where TMessage : class
        {
            lock (_sent)
            {
                _sent.Add(message);
            }
        }

        public void Enque<TMessage>(TMessage message, string messageKey = null) where TMessage : class => Send(message);
        public bool IsRegistered<TMessage>(object recipient, string messageKey = null) where TMessage : class => false;
        public void Register<TRecipient, TMessage>(TRecipient recipient, string messageKey, MessageHandler<TRecipient, TMessage> handler) where TRecipient : class where TMessage : class { }
        public void Register<TRecipient, TMessage>(TRecipient recipient, MessageHandler<TRecipient, TMessage> handler) where TRecipient : class where TMessage : class { }
        public void UnRegister<TMessage>(object recipient, string messageKey = null) where TMessage : class { }
        public void UnRegisterAll(object recipient) { }
        public void EnqueLambda(Action action) => action();
        public void RunLambda(Action action) => action();
        public void Dispose() { }
    }
}
