using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Common;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Brirelor.Tests.Storage
{
    /// <summary>
    /// The model selection choices, kept per user and loaded as the program loads them: at start and
    /// after a change of user.
    /// </summary>
    [Collection("Static services")]
    public class ModelSelectionSettingsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-modelsel-" + Guid.NewGuid().ToString("N"));
        private readonly RecordingHub _hub = new RecordingHub();

        public ModelSelectionSettingsTests()
        {
            Directory.CreateDirectory(_folder);
            DataModelFactory.MessageHub = _hub;
        }

        public void Dispose()
        {
            DataModelFactory.MessageHub = null;
            Directory.Delete(_folder, true);
        }

        private IContainer Open(IAccountManager account)
        {
            var container = ServiceContainer.CreateContainer();
            string path = Path.Combine(_folder, "Brirelor.db");
            container.RegisterDelegate<IKLiteDB>(r => new LiteDBWrapper(path), Reuse.Singleton);
            container.RegisterInstance(account);
            return container;
        }

        [Fact]
        public void Choices_SavedInOneRun_AreLoadedInTheNext_PerUser()
        {
            var account = new FakeAccountManager(7);
            using (var run = Open(account))
            {
                var manager = run.Resolve<IModelSelectionSettingsManager>();
                manager.UIModelSelStrategy = UIModelSelStrategy.LowPower;
                manager.HeadsetVcState = HeadsetVcState.Off;
            }

            using (var run = Open(account))
            {
                var manager = run.Resolve<IModelSelectionSettingsManager>();
                manager.LoadFromSettingsStorage();
                Assert.Equal((UIModelSelStrategy.LowPower, HeadsetVcState.Off), (manager.UIModelSelStrategy, manager.HeadsetVcState));
                Assert.Equal(ModelSelStrategy.LowPower, _hub.Last<ModelSelStrategyMessage>().ModelSelStrategy);

                account.UserProfileInfo = new UserProfileInfo { id = 8 };
                manager.LoadFromSettingsStorage();
                Assert.Equal(UIModelSelStrategy.Auto, _hub.Last<UIModelSelStrategyMessage>().UIModelSelStrategy);
                Assert.Equal(HeadsetVcState.Auto, _hub.Last<HeadsetVcStateMessage>().HeadsetVcState);
                Assert.Equal(ModelSelStrategy.HeadsetVC | ModelSelStrategy.BestNC, _hub.Last<ModelSelStrategyMessage>().ModelSelStrategy);
            }
        }

        /// <summary>
        /// Keeps what is sent; nothing is delivered.
        /// </summary>
        private class RecordingHub : IMessageHub
        {
            private readonly List<object> _sent = new List<object>();

            public T Last<T>() where T : class => _sent.OfType<T>().Last();

            public void Send<TMessage>(TMessage message, string messageKey = null) where TMessage : class => _sent.Add(message);
            public void Enque<TMessage>(TMessage message, string messageKey = null) where TMessage : class => _sent.Add(message);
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
}
