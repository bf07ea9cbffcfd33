/*
 * Runs the program's analytics end to end. Each test calls Start to build a fresh container that
 * points the settings at a server, registers a LiteDB database in a per-test temp folder, a fake
 * account and a short-interval config, and installs it as ServiceContainer.Instance so that
 * AnalyticsFactory resolves from it. Events are reported into the cache and then sent, either by
 * SubmitCachedEvents or by the traffic manager's timed send. Each test checks both the cache count
 * and what the back-end fixture stored, read back through its /test/events query. StatusServer
 * replaces the back end where only the reply status matters, and DeliveringHub serves as
 * DataModelFactory's message hub.
 */
using Brirelor.Analytics;
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Properties;
using Brirelor.Services;
using Brirelor.Tests.BackEnd;
using Brirelor.Tests.Storage;
using DryIoc;
using Shared.Analytics;
using Shared.Analytics.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace Brirelor.Tests.Analytics
{
    /// <summary>
    /// The analytics manager and its sender as the program joins them (composition root, database in
    /// a temp folder, ServiceContainer.Instance for AnalyticsFactory), against the back-end stand-in.
    /// </summary>
    [Collection("Static services")]
    public class AnalyticsTests : IClassFixture<BackendFixture>, IDisposable
    {
        private readonly BackendFixture _backend;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-analytics-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured at construction so that Dispose can put the process-wide container back. The
        /// collection attribute keeps this class from running in parallel with other classes in the
        /// same collection that touch these statics.
        /// </summary>
        private readonly IContainer _previous = ServiceContainer.Instance;
        private readonly DeliveringHub _hub = new DeliveringHub();
        /// <summary>
        /// Holds the container of the latest Start. Each Start disposes it and replaces it, so one
        /// test can restart analytics against another server.
        /// </summary>
        private IContainer _run;

        public AnalyticsTests(BackendFixture backend)
        {
            _backend = backend;
            Directory.CreateDirectory(_folder);
            // Messages sent through DataModelFactory reach their handlers at once, on the sending
            // thread, for the whole test.
            DataModelFactory.MessageHub = _hub;
        }

        public void Dispose()
        {
            // The run container is disposed first and the previous container is restored after it.
            // The folder is deleted recursively last, once the container that registered the
            // database is gone.
            _run?.Dispose();
            ServiceContainer.Instance = _previous;
            DataModelFactory.MessageHub = null;
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Starts the program's analytics against backEndUrl. The first timed send is an hour away
        /// unless a traffic event brings it forward to the quick interval (1 s).
        /// </summary>
        private IBrirelorAnalytics Start(string backEndUrl, uint maxCacheCount = 1000)
        {
            // The database path is the same on every call, so a restarted run opens the file the
            // previous run left, cached events included.
            _run?.Dispose();
            Settings.Default.BackEndUrl = backEndUrl;
            _run = ServiceContainer.CreateContainer();
            string path = Path.Combine(_folder, "Brirelor.db");
            // Singleton, so the analytics and Cached use the same wrapper over one file.
            _run.RegisterDelegate<IKLiteDB>(r => new LiteDBWrapper(path), Reuse.Singleton);
            // The user id 7 is the value the first test expects in the stored event's user_id.
            _run.RegisterInstance<IAccountManager>(new FakeAccountManager(7));
            // The first send and normal sends are an hour away, and so is every retry, so a failed
            // send is not retried while a test runs. The stream test relies on the 1-second quick
            // interval.
            _run.RegisterInstance(new AnalyticsConfig
            {
                BatchCount = 100, MaxCacheCount = maxCacheCount, FirstLaunch = 3600, Interval = 3600, QuickInterval = 1,
                RetryIntervals = new[] { 3600 }, QuickRetryIntervals = new[] { 3600 }
            });
            // Installed before AnalyticsFactory.Instance is read, since the factory takes its
            // services from ServiceContainer.Instance.
            ServiceContainer.Instance = _run;
            return AnalyticsFactory.Instance;
        }

        /// <summary>
        /// Counts the events still waiting in the current run's database. A sent or dropped event
        /// no longer counts.
        /// </summary>
        private int Cached => _run.Resolve<IKLiteDB>().GetCollection<AnalyticEvent2>().Count();

        /// <summary>
        /// Returns the data array the back end holds for the event name. Each element has the sent
        /// event under "event" and an "authorization" field beside it. It blocks on Result because
        /// the tests are synchronous.
        /// </summary>
        private JsonArray Stored(string name)
        {
            using var http = new HttpClient();
            return (JsonArray)JsonNode.Parse(http.GetStringAsync(_backend.Url + "/test/events?name=" + name).Result)["data"];
        }

        [Fact]
        public void ReportedEvent_ReachesTheServer_FilledIn_AndLeavesTheCache()
        {
            var analytics = Start(_backend.Url);
            // A unique package name picks this test's event out of a store that the class fixture
            // shares across tests.
            string package = "pkg-" + Guid.NewGuid().ToString("N");

            // Report only caches the event, so it is counted before any send.
            Assert.True(AnalyticsFactory.Instance.Report(AnalyticEventComposer.UpdateErrorEvent(package, "Download", "disk full")));
            Assert.Equal(1, Cached);
            Assert.True(analytics.SubmitCachedEvents(force: true));

            // Besides the two labels the composer set, the server received fields that the
            // analytics filled in: the account's user id, the program version, the OS version and
            // the installation id.
            var stored = Stored("update_error").Single(e => (string)e["event"]["label1"] == package);
            Assert.Equal("Download", (string)stored["event"]["label2"]);
            Assert.Equal(7u, (uint)stored["event"]["user_id"]);
            Assert.Equal(Shared.Helpers.EnvHelper.BrirelorVersion.ToString(), (string)stored["event"]["brirelor_version"]);
            Assert.Equal(Shared.Helpers.SystemInfo.WinVersion, (string)stored["event"]["os"]);
            Assert.Equal(Shared.Helpers.InstallationID.ID, (string)stored["event"]["installID"]);
            Assert.False(string.IsNullOrEmpty((string)stored["authorization"]));
            Assert.Equal(0, Cached);
        }

        [Fact]
        public void FailedSend_KeepsTheEvents_On429And5xxAndNoReply_ButDropsThemOnOtherErrors()
        {
            using var server = new StatusServer();
            var analytics = Start(server.Url);
            analytics.Report(AnalyticEventComposer.AboutEvent());

            // Both 429 and 503 fail the submit and keep the event for a later try.
            foreach (var status in new[] { 429, 503 })
            {
                server.Status = status;
                Assert.False(analytics.SubmitCachedEvents(force: true));
                Assert.Equal(1, Cached);
            }

            // With the listener closed nothing answers the request, and the event still stays in
            // the cache.
            server.Dispose();
            Assert.False(analytics.SubmitCachedEvents(force: true));
            Assert.Equal(1, Cached);

            // A 400 reply counts as handled: the submit returns true and the cache empties.
            // Because the database file is shared, the zero count also covers the About event that
            // the previous run left behind.
            using var refusing = new StatusServer { Status = 400 };
            Start(refusing.Url).Report(AnalyticEventComposer.ChatEvent());
            Assert.True(AnalyticsFactory.Instance.SubmitCachedEvents(force: true));
            Assert.Equal(0, Cached);
        }

        [Fact]
        public void CacheAboveMaxCacheCount_DropsTheOldestRepeatedEvents_AndReportsThem()
        {
            // Six events are reported with a cap of 3. The test expects the two oldest repeats
            // (value1 1 and 2) to be dropped, and the single events and the newest two repeats (3
            // and 4) to be kept. It also expects a dropped_event that names the repeated event and
            // carries 2, the number dropped.
            var analytics = Start(_backend.Url, maxCacheCount: 3);
            // The tag keeps these event names apart from other tests' events on the shared server.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Timestamps one second apart, starting ten minutes back, give the events a definite
            // age order.
            var start = DateTime.UtcNow.AddMinutes(-10);
            var names = new[] { "once", "repeated", "repeated", "repeated", "repeated", "last" };
            for (int i = 0; i < names.Length; i++)
            {
                var e = new AnalyticEvent2(names[i] + "_" + tag) { value1 = i, tm = AnalyticEvent2.FormatUTC(start.AddSeconds(i)) };
                analytics.Report(e);
            }

            Assert.True(analytics.SubmitCachedEvents(force: true));

            Assert.Single(Stored("once_" + tag));
            Assert.Equal(new[] { 3, 4 }, Stored("repeated_" + tag).Select(e => (int)e["event"]["value1"]).OrderBy(v => v));
            Assert.Single(Stored("last_" + tag));
            var dropped = Stored("dropped_event").Single(e => (string)e["event"]["label1"] == "repeated_" + tag);
            Assert.Equal(2, (int)dropped["event"]["value1"]);
        }

        [Fact]
        public void FinishedStream_IsSentAsStreamInfo_WithinTheQuickInterval()
        {
            Start(_backend.Url);
            var traffic = AnalyticsFactory.TrafficEventsManager;
            // The stream's random id is what the stored event carries in label2.
            var stats = traffic.NewStreamStats(Guid.NewGuid().ToString(), AudioDeviceKind.Microphone);
            stats.StreamDuration = TimeSpan.FromSeconds(120);
            stats.SamplesPerSec = 48000;
            stats.LastStats = "dr:120000,cf:5712000|x:1";
            stats.InnerReady = true;

            // Adding the stream is the traffic event that brings the next send forward to the
            // 1-second quick interval.
            traffic.AddOrUpdate(stats);

            JsonNode stored = null;
            // Polls up to 100 times at 100 ms, about ten seconds, because the send runs on the
            // analytics schedule and not on this thread.
            for (int i = 0; i < 100 && stored == null; i++)
            {
                Thread.Sleep(100);
                stored = Stored(AnalyticEventTokens.ANALYTIC_EVENT_MIC_STREAM_INFO).SingleOrDefault(e => (string)e["event"]["label2"] == stats.Id);
            }
            Assert.NotNull(stored);
            // value1 carries the stream duration in seconds, here 120.
            Assert.Equal(120, (int)stored["event"]["value1"]);
            Assert.Equal(1, (int)stored["event"]["value5"]);
            // After delivery the manager marks the stream Sent.
            Assert.Equal(StreamStats.Status.Sent, traffic.Find(stats.Id).State);
        }

        /// <summary>
        /// Answers every request with <see cref="Status"/>.
        /// </summary>
        private sealed class StatusServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public int Status { get; set; } = 200;

            public string Url { get; } = $"http://127.0.0.1:{BackendFixture.FreePort()}";

            public StatusServer()
            {
                _listener.Prefixes.Add(Url + "/");
                _listener.Start();
                // The background thread answers requests one at a time with the current Status and
                // an empty body. Closing the listener makes GetContext throw, which ends the
                // thread.
                new Thread(() =>
                {
                    while (_listener.IsListening)
                    {
                        try
                        {
                            var context = _listener.GetContext();
                            context.Response.StatusCode = Status;
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                // This guard makes the second Dispose a no-op, as in the failed-send test, which
                // disposes the server explicitly and then again through its using declaration.
                if (_listener.IsListening)
                {
                    _listener.Close();
                }
            }
        }

        /// <summary>
        /// Delivers each message at once to the handlers registered for its type.
        /// </summary>
        private sealed class DeliveringHub : IMessageHub
        {
            /// <summary>
            /// Each handler is kept with its recipient and message type. Message keys are ignored,
            /// so messages match by exact type only.
            /// </summary>
            private readonly List<(object Recipient, Type Type, Action<object> Handler)> _handlers = new List<(object, Type, Action<object>)>();

            public void Register<TRecipient, TMessage>(TRecipient recipient, string messageKey, MessageHandler<TRecipient, TMessage> handler) where TRecipient : class where TMessage : class
            {
                lock (_handlers)
                {
                    _handlers.Add((recipient, typeof(TMessage), m => handler(recipient, (TMessage)m)));
                }
            }

            public void Register<TRecipient, TMessage>(TRecipient recipient, MessageHandler<TRecipient, TMessage> handler) where TRecipient : class where TMessage : class =>
                Register(recipient, null, handler);

            public void Send<TMessage>(TMessage message, string messageKey = null) where TMessage : class
            {
                Action<object>[] handlers;
                lock (_handlers)
                {
                    // Handlers are copied under the lock and called outside it, so a handler can
                    // register or unregister without changing the list being walked.
                    handlers = _handlers.Where(h => h.Type == typeof(TMessage)).Select(h => h.Handler).ToArray();
                }
                foreach (var handler in handlers)
                {
                    handler(message);
                }
            }

            public void UnRegister<TMessage>(object recipient, string messageKey = null) where TMessage : class
            {
                lock (_handlers)
                {
                    _handlers.RemoveAll(h => h.Recipient == recipient && h.Type == typeof(TMessage));
                }
            }

            /// <summary>
            /// Enque delivers at once, like Send. IsRegistered always answers false, and
            /// UnRegisterAll does nothing.
            /// </summary>
            public void Enque<TMessage>(TMessage message, string messageKey = null) where TMessage : class => Send(message, messageKey);
            public bool IsRegistered<TMessage>(object recipient, string messageKey = null) where TMessage : class => false;
            public void UnRegisterAll(object recipient) { }
            public void Dispose() { }
        }
    }
}
