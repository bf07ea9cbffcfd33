/*
 * A test IMessageHub that records every message sent and, only while Deliver is set, runs matching
 * handlers synchronously inside Send. Register wraps each typed handler in an Action<object> that
 * casts the message back. This lets Send filter by exact message type and key. Enque is the same
 * as Send, so queued messages are recorded and delivered at once, and IsRegistered always answers
 * false.
 */
using Brirelor.Common.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brirelor.Tests
{
    /// <summary>
    /// A message hub for tests: keeps what is sent (from any thread). Nothing is delivered unless
    /// Deliver is set: then Send also runs the handlers registered for the message's type (with no
    /// key or the message's key) on the sender's thread, as the program's hub does.
    /// </summary>
    internal class RecordingHub : IMessageHub
    {
        /// <summary>
        /// Locked in Sent and Send, since messages may be sent from any thread.
        /// </summary>
        private readonly List<object> _sent = new List<object>();
        private readonly List<(object Recipient, Type Type, string Key, Action<object> Handler)> _handlers = new List<(object, Type, string, Action<object>)>();

        public bool Deliver { get; set; }

        public List<T> Sent<T>() where T : class
        {
            lock (_sent)
            {
                // Returns a copy, so a caller can enumerate it while other threads keep sending.
                return _sent.OfType<T>().ToList();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException if no message of that type was sent.
        /// </summary>
        public T Last<T>() where T : class => Sent<T>().Last();

        public void Send<TMessage>(TMessage message, string messageKey = null) where TMessage : class
        {
            lock (_sent)
            {
                _sent.Add(message);
            }
            if (!Deliver)
            {
                return;
            }
            Action<object>[] handlers;
            lock (_handlers)
            {
                // A handler matches only on the exact message type, so a handler for a base type
                // gets no derived messages. A handler with a null key gets every key, and a keyed
                // handler only its own. The matches are copied under the lock and run outside it,
                // so registrations made while they run do not change this send.
                handlers = _handlers.Where(h => h.Type == typeof(TMessage) && (h.Key == null || h.Key == messageKey)).Select(h => h.Handler).ToArray();
            }
            foreach (var handler in handlers)
            {
                handler(message);
            }
        }

        public void Register<TRecipient, TMessage>(TRecipient recipient, string messageKey, MessageHandler<TRecipient, TMessage> handler) where TRecipient : class where TMessage : class
        {
            lock (_handlers)
            {
                // The lambda captures the recipient, so the handler is called with the object it
                // was registered for.
                _handlers.Add((recipient, typeof(TMessage), messageKey, m => handler(recipient, (TMessage)m)));
            }
        }

        public void Register<TRecipient, TMessage>(TRecipient recipient, MessageHandler<TRecipient, TMessage> handler) where TRecipient : class where TMessage : class =>
            Register(recipient, null, handler);

        public void UnRegister<TMessage>(object recipient, string messageKey = null) where TMessage : class
        {
            lock (_handlers)
            {
                // Removes every handler of this recipient and type, whatever its key; messageKey
                // is not consulted.
                _handlers.RemoveAll(h => h.Recipient == recipient && h.Type == typeof(TMessage));
            }
        }

        public void UnRegisterAll(object recipient)
        {
            lock (_handlers)
            {
                _handlers.RemoveAll(h => h.Recipient == recipient);
            }
        }

        public void Enque<TMessage>(TMessage message, string messageKey = null) where TMessage : class => Send(message, messageKey);
        public bool IsRegistered<TMessage>(object recipient, string messageKey = null) where TMessage : class => false;
        public void Dispose() { }
    }
}
