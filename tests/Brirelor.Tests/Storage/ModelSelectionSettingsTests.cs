/*
 * Tests that the model selection manager stores its choices per user in the database and announces
 * them on the hub when they are loaded. Each test sets DataModelFactory.MessageHub to a
 * RecordingHub for its lifetime. Two containers over the same temp folder stand for two runs of
 * the program; the first is disposed so the database is closed before the second opens it. The
 * class is in the static-services collection because the hub property is static.
 */
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Common;
using Brirelor.Models;
using DryIoc;
using System;
using System.IO;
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
            // Static, so it is set per test and cleared in Dispose. The collection keeps other
            // tests that use it from running at the same time.
            DataModelFactory.MessageHub = _hub;
        }

        public void Dispose()
        {
            DataModelFactory.MessageHub = null;
            Directory.Delete(_folder, true);
        }

        private IContainer Open(IAccountManager account)
        {
            var container = ProgramContainer.Open(_folder);
            // The settings code takes its signed-in user from this fake, so the same instance in
            // both runs means the same user id 7.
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
                // Loaded explicitly, as the program does at start. The assertions check both the
                // values read and the ModelSelStrategy message sent from them: the UI choice
                // LowPower is announced as ModelSelStrategy.LowPower.
                manager.LoadFromSettingsStorage();
                Assert.Equal((UIModelSelStrategy.LowPower, HeadsetVcState.Off), (manager.UIModelSelStrategy, manager.HeadsetVcState));
                Assert.Equal(ModelSelStrategy.LowPower, _hub.Last<ModelSelStrategyMessage>().ModelSelStrategy);

                // User 8 has nothing stored, so the reload falls back to Auto for both choices.
                // The strategy announced for those defaults is HeadsetVC combined with BestNC.
                account.UserProfileInfo = new UserProfileInfo { id = 8 };
                manager.LoadFromSettingsStorage();
                Assert.Equal(UIModelSelStrategy.Auto, _hub.Last<UIModelSelStrategyMessage>().UIModelSelStrategy);
                Assert.Equal(HeadsetVcState.Auto, _hub.Last<HeadsetVcStateMessage>().HeadsetVcState);
                Assert.Equal(ModelSelStrategy.HeadsetVC | ModelSelStrategy.BestNC, _hub.Last<ModelSelStrategyMessage>().ModelSelStrategy);
            }
        }
    }
}
