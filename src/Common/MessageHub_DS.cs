/*
 * Routes messages from senders to registered recipients, either synchronously on the caller's
 * thread or queued to a background thread that runs its own WPF Dispatcher. Each registration is
 * stored as a key of message type, optional message key and recipient, mapped to its handler, and
 * delivery works on a copy of the matches taken under the map lock. A registration for a type also
 * receives messages of derived types, and a registration with a null key receives every key. The
 * constructor blocks until the dispatcher thread is running, so the queued calls find a dispatcher
 * set.
 */
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Brirelor.Common
{
    /// <summary>
    /// Реализация очереди сообщений на отдельном потоке с Dispatcher. 
    /// Данный класс реализует плотный контроль зарегистрированных подписок.
    /// </summary>
    public sealed class MessageHub_DS : DisposableBase, IMessageHub
    {
        /// <summary>
        /// Shared instance created on the first read of MessageHub; the public constructor can
        /// still create separate hubs.
        /// </summary>
        private static IMessageHub instance = null;
        private static readonly object instanceLock = new object();

        public static IMessageHub MessageHub
        {
            get
            {
                // The lock makes the null check and the creation one step, so concurrent first
                // reads create only one hub.
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new MessageHub_DS();
                    }
                }

                return instance;
            }
        }

        private readonly ILogger _logger;
        /// <summary>
        /// Thread on which dispatcher processes events
        /// </summary>
        private readonly Thread _mainThread;
        /// <summary>
        /// Set by MainLoop on the hub thread; the constructor does not return until it is non-null.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// Makes Dispose run its shutdown steps once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Completed by MainLoop once the dispatcher exists, which lets the constructor wait for
        /// the thread to start.
        /// </summary>
        private readonly TaskCompletionSource<Dispatcher> _dispatcherReady;

        /// <summary>
        /// Holds the handler as object so that handlers of different generic types share one map;
        /// Send and Enque reinterpret it by message type.
        /// </summary>
        private class RValue
        {
            public object RHandler;
        }

        /// <summary>
        /// Identity of one registration. RKey does not override equality, so the dictionary
        /// compares keys by reference and every lookup below is a linear scan.
        /// </summary>
        private class RKey
        {
            public Type RType;
            public string MesageKey;
            public object Recipient;
        }

        private readonly Dictionary<RKey, RValue> _map = new Dictionary<RKey, RValue>();
        /// <summary>
        /// The registration and delivery methods take this lock around every use of _map.
        /// </summary>
        private readonly object _mapLocker = new object();

        public MessageHub_DS()
        {
            _logger = LogWrapper.GetLogger("MessageHub");
            // A background thread, so it does not keep the process alive if Dispose is never
            // called.
            _mainThread = new Thread(MainLoop) { Name = "MH_Loop", IsBackground = true, Priority = ThreadPriority.Normal };
            _dispatcherReady = new TaskCompletionSource<Dispatcher>();
            _mainThread.Start();

            // Make shure that that dispatcher started. Otherwise throw an exeption.
            if (_dispatcher == null)
            {
                // Blocks until MainLoop calls SetResult; MainLoop assigns _dispatcher before that,
                // so the field is ready once the constructor returns.
                _ = _dispatcherReady.Task.Result;
            }
        }

        private void MainLoop()
        {
            // CurrentDispatcher creates the dispatcher bound to this thread, so every queued call
            // runs here.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _dispatcherReady.SetResult(_dispatcher);
            _dispatcher.UnhandledException += LogUnhandled;
            _logger.LogInfo("MessageHub started.");
            // Pumps queued work until InvokeShutdown in Dispose ends the loop.
            Dispatcher.Run();
        }

        private void LogUnhandled(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            _logger.LogError(e.Exception, "DispatcherUnhandledException");
            // Marking the exception handled keeps the loop running, so one failing queued handler
            // does not stop later deliveries.
            e.Handled = true;
        }

        public bool IsRegistered<TMessage>(object recipient, string messageKey = null) where TMessage : class
        {
            if (recipient == null) { throw new ArgumentNullException(nameof(recipient)); }

            lock (_mapLocker)
            {
                var element = Find<TMessage>(recipient, messageKey);
                // Find returns a pair with a null key when nothing matches.
                return element.Key != null;
            }
        }

        /// <summary>
        /// Returns the first registration of this recipient that would receive TMessage under
        /// messageKey: the stored type must be TMessage or a base of it, and a non-null stored key
        /// must equal messageKey. For example, a recipient registered for object with a null key
        /// matches a query for string with key "x".
        /// </summary>
        private KeyValuePair<RKey, RValue> Find<TMessage>(object recipient, string messageKey = null) where TMessage : class
        {
            foreach (var element in _map)
            {
                if (element.Key.RType.IsAssignableFrom(typeof(TMessage)))
                {
                    if (element.Key.MesageKey != null && messageKey != element.Key.MesageKey) { continue; }
                    if (recipient != element.Key.Recipient) { continue; }
                    return element;
                }
            }

            return new KeyValuePair<RKey, RValue>(null, null);
        }

        /// <summary>
        /// Lazily yields every registration, for any recipient, that would receive TMessage under
        /// key; callers copy the result with ToList inside the lock because the enumeration reads
        /// _map directly.
        /// </summary>
        private IEnumerable<KeyValuePair<RKey, RValue>> Find<TMessage>(string key = null) where TMessage : class
        {
            foreach (var element in _map)
            {
                // A null stored key accepts any key, null included; a stored key "a" accepts only
                // "a".
                if (element.Key.MesageKey != null && key != element.Key.MesageKey) { continue; }
                if (!element.Key.RType.IsAssignableFrom(typeof(TMessage))) { continue; }
                yield return element;
            }
        }

        /// <summary>
        /// Регистрация подписчика на сообщения определенного типа
        /// </summary>
        /// <typeparam name="TRecipient">Объект, который принимает сообщения</typeparam>
        /// <typeparam name="TMessage">Тип сообщения</typeparam>
        /// <param name="recipient">Объект, который регистрируется на обработку</param>
        /// <param name="messageKey">Ключ сообщения для более строгой фильтрации</param>
        /// <param name="handler">Обработчик сообщений</param>
        public void Register<TRecipient, TMessage>(TRecipient recipient, string messageKey, MessageHandler<TRecipient, TMessage> handler)
            where TRecipient : class
            where TMessage : class
        {
            if (recipient == null) { throw new ArgumentNullException(nameof(recipient)); }

            _logger.LogTrace($"register: {recipient} - {typeof(TMessage)} - {messageKey}");

            lock (_mapLocker)
            {
                // Duplicates follow the delivery rules rather than exact equality: after a
                // null-key registration, a later one with key "a" for the same recipient and type
                // is rejected, while a null-key registration after an "a" one is added. A prior
                // registration for a base type also blocks this one.
                if (Find<TMessage>(recipient, messageKey).Key != null)
                {
                    _logger.LogError($"Double registration to event: {recipient} - {typeof(TMessage)} - {messageKey}");
                    // A rejected duplicate is logged and dropped without an exception.
                    return;
                }
                
                _map.Add(new RKey { RType = typeof(TMessage), MesageKey = messageKey, Recipient = recipient }, new RValue { RHandler = handler });
            }
        }

        /// <summary>
        /// Registers a recipient for every key of the message type (a null key).
        /// </summary>
        public void Register<TRecipient, TMessage>(TRecipient recipient, MessageHandler<TRecipient, TMessage> handler)
            where TRecipient : class
            where TMessage : class
        {
            // The null message key makes this registration receive messages sent with any key.
            Register(recipient, null, handler);
        }

        /// <summary>
        /// Отработка сообщения в текущем потоке. Исключения обработчиков собираются и выбрасываются как AggregateException.
        /// </summary>
        /// <typeparam name="TMessage">Тип сообщения</typeparam>
        /// <param name="message">Объект сообщения</param>
        /// <param name="messageKey">Ключ сообщения для более строгой фильтрации</param>
        public void Send<TMessage>(TMessage message, string messageKey = null) where TMessage : class
        {
            if (message == null) { throw new ArgumentNullException(nameof(message)); }

            _logger.LogDebug($"(send) {message} - {messageKey}");
            List<KeyValuePair<RKey, RValue>> localCol;
            lock (_mapLocker)
            {
                // The snapshot lets handlers run outside the lock, so a handler can register or
                // unregister without changing this pass.
                localCol = Find<TMessage>(messageKey).ToList();
            }

            // Each handler still runs when an earlier one throws; failures are collected and
            // thrown together once all have run.
            var aggException = new List<Exception>();
            foreach (var element in localCol)
            {
                try
                {
                    _logger.LogTrace($"{message} - {messageKey} =>(send) {element.Key.Recipient}");
                    // Unsafe.As reinterprets the stored handler as taking object and TMessage
                    // without a runtime type check, so the recipient is passed as object.
                    MessageHandler<object, TMessage> handler = Unsafe.As<MessageHandler<object, TMessage>>(element.Value.RHandler);
                    handler(element.Key.Recipient, message);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"error in event handler ({typeof(TMessage)})");
                    aggException.Add(ex);
                }
            }

            if (aggException.Count > 0) { throw new AggregateException(aggException); }
            return;
        }

        /// <summary>
        /// Асинхронно вставляет сообщения в обработчики событий. Передача происходит в потоке очереди сообщений этого экземпляра.
        /// </summary>
        /// <typeparam name="TMessage">Тип сообщения</typeparam>
        /// <param name="message">Объект сообщения</param>
        /// <param name="priority">Приоритет обработки</param>
        /// <param name="messageKey">Ключ сообщения для более строгой фильтрации</param>
        public void Enque<TMessage>(TMessage message, DispatcherPriority priority, string messageKey = null) where TMessage : class
        {
            if (message == null) { throw new ArgumentNullException(nameof(message)); }

            _logger.LogDebug($"(Enqueue) {message} - {messageKey}");
            List<KeyValuePair<RKey, RValue>> localCol;
            lock (_mapLocker)
            {
                // Matches are fixed when Enque is called; registrations changed before a queued
                // call runs do not alter who receives it.
                localCol = Find<TMessage>(messageKey).ToList();
            }

            foreach (var element in localCol)
            {
                var handler = Unsafe.As<MessageHandler<object, TMessage>>(element.Value.RHandler);

                _logger.LogTrace($"{message} - {messageKey} =>(Enqueue) {element.Key.Recipient}");
                // BeginInvoke returns at once; the handler runs later on the hub thread at the
                // given priority, and its exceptions reach LogUnhandled instead of the caller.
                _dispatcher.BeginInvoke(handler, priority, element.Key.Recipient, message);
            }
        }

        /// <summary>
        /// Асинхронно вставляет сообщения в обработчики событий. Передача происходит в потоке очереди сообщений этого экземпляра.
        /// Устанавливаемый приоритет - DispatcherPriority.Send. 
        /// </summary>
        /// <typeparam name="TMessage">Тип сообщения</typeparam>
        /// <param name="message">Объект сообщения</param>
        /// <param name="messageKey">Ключ сообщения для более строгой фильтрации</param>
        public void Enque<TMessage>(TMessage message, string messageKey = null) where TMessage : class
        {
            if (message == null) { throw new ArgumentNullException(nameof(message)); }

            // Send is the highest dispatcher priority, so these messages run ahead of queued work
            // of lower priority.
            Enque(message, DispatcherPriority.Send, messageKey);
        }

        /// <summary>
        /// Снимает обработчики событий данного типа сообщений для recipient.
        /// </summary>
        /// <typeparam name="TMessage">Тип сообщения</typeparam>
        /// <param name="recipient">Объект, который регистрируется на обработку</param>
        /// <param name="messageKey">Ключ сообщения для более строгой фильтрации</param>
        public void UnRegister<TMessage>(object recipient, string messageKey = null) where TMessage : class
        {
            if (recipient == null) { throw new ArgumentNullException(nameof(recipient)); }

            _logger.LogTrace($"unregister: {recipient} - {typeof(TMessage)} - {messageKey}");

            lock (_mapLocker)
            {
                // Unlike Find, this matches the exact message type, so asking for a derived type
                // leaves a registration for its base type in place. A null messageKey removes the
                // recipient's registrations for every key of the type, a non-null one only that
                // key; the keys are copied with ToList first because the map cannot change while
                // it is enumerated.
                foreach (var whereToRemove in _map
                    .Where(x => x.Key.RType == typeof(TMessage) && recipient == x.Key.Recipient)
                    .Where(x => (messageKey == null || messageKey == x.Key.MesageKey))
                    .Select(x => x.Key)
                    .ToList())
                {
                    _map.Remove(whereToRemove);
                }
            }
        }
        /// <summary>
        /// Closes all event handlers for recipient.
        /// </summary>
        /// <param name="recipient">Recipient object</param>
        public void UnRegisterAll(object recipient)
        {
            if (recipient == null) { throw new ArgumentNullException(nameof(recipient)); }
            lock (_mapLocker)
            {
                // Removes every registration of the recipient whatever its type or key, copying
                // the keys first so removal does not disturb the enumeration.
                foreach (var whereToRemove in _map
                       .Where(x => recipient == x.Key.Recipient)
                       .Select(x => x.Key)
                       .ToList())
                {
                    _map.Remove(whereToRemove);
                }
            }
        }

        /// <summary>
        /// With disposing false only the flag is set before the base call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed) { return; }
            _disposed = true;
            if (disposing)
            {
                // Ends Dispatcher.Run on the hub thread.
                _dispatcher.InvokeShutdown();

                // some logging
                try
                {
                    // Any registration left at this point is reported as a warning; an exception
                    // while reporting is logged and not rethrown.
                    foreach (var item in _map)
                    {
                        _logger.LogWarning($"still registered: {item.Key.Recipient} - {item.Key.RType}");
                    }
                }
                catch (Exception exp)
                {
                    _logger.LogError(exp);
                }

                // Waits at most 100 ms for the hub thread to end; a thread still running is only
                // logged, not stopped.
                _mainThread.Join(100); // wait for up to 100ms. probably is not needed
                if (_mainThread.IsAlive) { _logger.LogWarning("mainThread still alive, after 100ms"); }
            }

            base.Dispose(disposing);
        }

        public void EnqueLambda(Action action)
        {
            if (action == null) { throw new ArgumentNullException(nameof(action)); }

            // Queued at Normal priority, so it runs after pending work of higher priority, such as
            // messages from the Enque overload without a priority.
            _dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }

        public void RunLambda(Action action)
        {
            if (action == null) { throw new ArgumentNullException(nameof(action)); }
            // Invoke blocks the caller until the action has run on the hub thread, and an
            // exception from the action is rethrown to the caller.
            _dispatcher.Invoke(action, DispatcherPriority.Normal);
        }
    }
}
