/*
 * Stores each reported analytics event in a LiteDB collection and uploads stored events in batches
 * from a timer. Report fills in version, OS, installation and account fields, logs the event,
 * inserts it, and for stream-info events may bring the next upload forward. Each timer run lets
 * the traffic events manager generate events, trims the cache, sends the oldest batch and deletes
 * it once accepted, then takes the next delay from TimeIntervalCalculator based on the result and
 * on whether quick events are pending. Pause cancels and stops the timer, Resume restarts it with
 * a fresh cancellation source, and SubmitCachedEvents(bool) runs one upload on demand.
 */
#nullable enable

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using LiteDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Sentry;
using Shared.Analytics;
using Shared.Analytics.Models;
using Shared.Helpers;
using System;
using DryIoc;
using static Brirelor.AppHelper.LogWrapper;
using static Brirelor.AppHelper.SentryHelper;
using static Shared.Analytics.AnalyticEventTokens;
using static Shared.Helpers.EnvHelper;

namespace Brirelor.Analytics
{
    public class AnalyticsManager : DisposableBase, IBrirelorAnalytics
    {
        private const bool duplicateAnalyticsInLog = true;

        /// <summary>
        /// Leaves os, installID and brirelor_version out of the logged JSON only; the stored and
        /// sent event is not affected.
        /// </summary>
        private class ContractResolver4AnalyticEvent : DefaultContractResolver
        {
            /// <summary>
            /// Matched against the serialized JSON property name, so a property renamed through
            /// JSON attributes must be listed under its new name.
            /// </summary>
            private static readonly HashSet<string> ignoreList = new HashSet<string>
                                                                 {
                                                                     "os",
                                                                     "installID",
                                                                     "brirelor_version"
                                                                 };

            protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member,
                                                           MemberSerialization memberSerialization)
            {
                var prop = base.CreateProperty(member, memberSerialization);
                // A null PropertyName is checked as empty and so is always serialized.
                if (ignoreList.Contains(prop.PropertyName ?? string.Empty))
                {
                    // The property stays in the contract but is skipped at write time for every
                    // instance.
                    prop.ShouldSerialize = _ => false;
                }

                return prop;
            }
        }

        private readonly ILogger _logger = LogWrapper.GetLogger("Analytics");

        /// <summary>
        /// _batchCount limits how many of the oldest events start a send; _maxCacheCount is the
        /// stored-event count above which DiscardOldEvents trims.
        /// </summary>
        private readonly int _batchCount;
        private readonly int _maxCacheCount;

        private readonly AnalyticsConfig _analyticsConfig;
        /// <summary>
        /// Given LastState and QuickEvent by the timer run and ProcessQuickEvent before each
        /// NextInterval call, which yields the timer delay in milliseconds.
        /// </summary>
        private TimeIntervalCalculator _timeInterval;

        private TimerHelper? _batchSendTimer;
        /// <summary>
        /// Set while a submission runs so ProcessQuickEvent leaves the timer alone; the run's
        /// finally block reschedules it with the current quick-event state.
        /// </summary>
        private bool _callBackWorking;
        private readonly IAccountManager _accountManager;

        private readonly IAnalyticEventsSender _backendSender;
        private readonly IKLiteDB _kLiteDB;

        /// <summary>
        /// Cancelled by Pause and Dispose and replaced by Resume; SubmitCachedEvents checks it
        /// before sending and passes it to the sender.
        /// </summary>
        private CancellationTokenSource _cancelTimer;
        private bool _disposed;

        /// <summary>
        /// Filled by InitEventDiscardFilters with 300 for each stream-info event name.
        /// </summary>
        private Dictionary<string, int> _eventDiscardFilters = new Dictionary<string, int>();

        public AnalyticsManager(AnalyticsConfig cfg, IAnalyticEventsSender analyticsSender, IKLiteDB kLiteDB)
        {
            _backendSender = analyticsSender ?? throw new ArgumentNullException(nameof(analyticsSender));
            _kLiteDB = kLiteDB ?? throw new ArgumentNullException(nameof(kLiteDB));

            _analyticsConfig = cfg;

            _batchCount = (int)cfg.BatchCount;

            _cancelTimer = new CancellationTokenSource();

            // Config values are seconds and the timer works in milliseconds clamped to
            // int.MaxValue before the int cast. FirstLaunch is raised to at least one second, so 0
            // gives 1000 ms, while an Interval of 3,000,000 s (3e9 ms) is cut to 2147483647 ms.
            double firstLaunchInterval = TimeSpan.FromSeconds(Math.Max(cfg.FirstLaunch, 1)).TotalMilliseconds;
            firstLaunchInterval = Math.Min(firstLaunchInterval, int.MaxValue);

            double nextIterval = TimeSpan.FromSeconds(cfg.Interval).TotalMilliseconds;
            nextIterval = Math.Min(nextIterval, int.MaxValue);

            double quickInterval = TimeSpan.FromSeconds(cfg.QuickInterval).TotalMilliseconds;
            quickInterval = Math.Min(quickInterval, int.MaxValue);

            // The retry lists are seconds as well and are scaled the same way, for example 30
            // becomes 30000, but without the clamp.
            _timeInterval = new TimeIntervalCalculator(
                (int)firstLaunchInterval,
                (int)nextIterval,
                (int)quickInterval,
                cfg.RetryIntervals.Select(t => t * 1000).ToArray(),
                cfg.QuickRetryIntervals.Select(t => t * 1000).ToArray());

            _maxCacheCount = (int)cfg.MaxCacheCount;

            InitEventDiscardFilters();

            // The first delay comes from the calculator before any run; AutoReset is off, and
            // TimerCallBack sets each later Interval itself in its finally block.
            _batchSendTimer = new TimerHelper(_timeInterval.NextInterval())
                              {
                                  AutoReset = false
                              };
            _callBackWorking = false;
            _batchSendTimer.Elapsed += TimerCallBack;
            _batchSendTimer.Start();

            // Fill reads login state, profile and settings from this account manager on every
            // Report.
            _accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            // Each TrafficAnalyticEventMessage on the hub is handled like a stored stream-info
            // event and can bring the next upload forward; Dispose unregisters it.
            DataModelFactory.MessageHub.Register<AnalyticsManager, TrafficAnalyticEventMessage>(this, null,
                                                                                                (r, e) =>
                                                                                                {
                                                                                                    ProcessQuickEvent();
                                                                                                });
        }
        
        /// <summary>
        /// Runs on each timer expiry; it never rethrows, and its finally block always reschedules
        /// the timer, even after a cancellation return or an error.
        /// </summary>
        private void TimerCallBack(object? sender, TimerHelperElapsedEventArgs e)
        {
            try
            {
                _callBackWorking = true;

                // False when no TrafficEventsManager is registered; a true result marks quick
                // events as pending even if the send below fails.
                var submitEvents = AnalyticsFactory.TrafficEventsManager?.GenerateAnalyticsEvents() ?? false;

                // A cancelled run still reaches finally, which sets a new Interval.
                if (_cancelTimer.IsCancellationRequested)
                {
                    _logger.LogInfo("TimerCallBack IsCancellationRequested");
                    return;
                }

                // The send result drives the calculator; SubmitCachedEvents may already have set
                // QuickEvent from the batch it read.
                _timeInterval.LastState = SubmitCachedEvents();

                if (submitEvents)
                {
                    _timeInterval.QuickEvent = true;
                }
                else if (_timeInterval.LastState)
                {
                    // After a successful send, stream-info events still stored beyond the sent
                    // batch keep the fast schedule; after a failure QuickEvent stays as
                    // SubmitCachedEvents left it.
                    _timeInterval.QuickEvent = CheckForQuickEvent();
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "error while submitting events");
                // An unexpected error counts as a failed send when the next interval is chosen.
                _timeInterval.LastState = false;
            }
            finally
            {
                // Cleared before rescheduling so traffic messages arriving afterwards can shorten
                // the new interval.
                _callBackWorking = false;
                _batchSendTimer!.Interval = _timeInterval.NextInterval();

                _logger.LogInfo("Analytics batch submit rescheduled for {0} seconds",
                                _batchSendTimer!.Interval / 1000.0);
            }
        }

        /// <summary>
        /// Fills in the version, the OS and the installation id, and the user and team only when
        /// user_id is unset and the user is logged in. The system username is added only when the
        /// profile setting allows it.
        /// </summary>
        private void Fill(AnalyticEvent2 aEvent)
        {
            // IsNullOrEmpty also replaces an empty version, while os and installID below are
            // filled only when null.
            if (string.IsNullOrEmpty(aEvent.brirelor_version))
            {
                aEvent.brirelor_version = BrirelorVersion.ToString();
            }
            aEvent.os ??= SystemInfo.WinVersion;
            aEvent.installID ??= InstallationID.ID;
            
            if (_accountManager.IsLoggedIn)
            {
                // A caller-set user_id is kept together with whatever team_id came with it; a null
                // UserProfileInfo leaves both null.
                if (aEvent.user_id == null)
                {
                    aEvent.user_id = _accountManager.UserProfileInfo?.id;
                    aEvent.team_id = _accountManager.UserProfileInfo?.team?.id;
                }
            }

            // Checked whether or not the user is logged in, using whatever profile the account
            // manager holds.
            if (_accountManager.UserProfileInfo?.settings?.send_system_user_data?.available == true)
            {
                aEvent.system_username = WindowsIdentityName;
            }
        }

        /// <summary>
        /// Names of the stream-info events treated as quick: reporting one, or finding one stored,
        /// asks the calculator for the shorter upload schedule.
        /// </summary>
        private static HashSet<string> _quickEvents = new HashSet<string>
                                               {
                                                   ANALYTIC_EVENT_MIC_STREAM_INFO,
                                                   ANALYTIC_EVENT_SPEAKER_STREAM_INFO
                                               };

        /// <summary>
        /// Marks quick events as pending and, when no submission is running, shortens the timer
        /// only if the new interval is sooner than the time left. With 60000 ms remaining and a new
        /// interval of 5000 ms the timer is set to 5000 ms; with 3000 ms remaining it is left
        /// alone.
        /// </summary>
        private void ProcessQuickEvent()
        {
            // Once QuickEvent is set, further quick events return here without touching the timer.
            if (_timeInterval.QuickEvent)
            {
                return;
            }

            _timeInterval.QuickEvent = true;

            // During a submission the finally block picks the next interval with QuickEvent now
            // set, so no change is made here.
            if (!_callBackWorking)
            {
                var newInterval = _timeInterval.NextInterval();
                if (newInterval < _batchSendTimer!.Remaining)
                {
                    _logger.LogInfo($"Traffic event. Rescheduled for {newInterval / 1000} seconds");
                    _batchSendTimer!.Interval = newInterval;
                }
                else
                {
                    _logger.LogDebug($"Traffic event. Not Rescheduled {newInterval} > {_batchSendTimer.Remaining} milliseconds");
                }
            }
            else
            {
                _logger.LogInfo("Traffic event. CallBack is Working. Not Rescheduled.");
            }
        }

        /// <summary>
        /// Returns false only when quick-event handling or the insert throws; Fill runs outside the
        /// try, so its exceptions reach the caller.
        /// </summary>
        public bool Report(AnalyticEvent2 aEvent)
        {
            Fill(aEvent);
            
            try
            {
                // Logged before insertion, so an event whose insert fails still appears in the
                // log.
                LogEvent(aEvent);

                if (_quickEvents.Contains(aEvent.name))
                {
                    ProcessQuickEvent();
                }

                var collection = _kLiteDB.GetCollection<AnalyticEvent2>();
                collection.Insert(aEvent);

                return true;
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Unable to save analytic event " + aEvent.name);

                return false;
            }
        }

        /// <summary>
        /// Nulls and default values are left out along with the resolver's fields; a serialization
        /// error only produces a warning and never stops Report.
        /// </summary>
        private void LogEvent(AnalyticEvent2 aEvent)
        {
            try
            {
                var jsonSerializerSettings = new JsonSerializerSettings
                {
                    Formatting = Formatting.None,
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore
                };
                    
                jsonSerializerSettings.ContractResolver = new ContractResolver4AnalyticEvent();
                var str = JsonConvert.SerializeObject(aEvent, jsonSerializerSettings);
                
                _logger.LogInfo(str);
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, nameof(Report) + " LogEvent");
            }
        }
        
        /// <summary>
        /// Trims the collection toward _maxCacheCount by event name: the overflow is read as the
        /// oldest events by tm, and for each name appearing more than once in it, every stored
        /// event of that name up to the newest overflow tm is deleted and a dropped-event record
        /// with the count is reported. With 1200 stored and a limit of 1000, the 200 oldest are
        /// read; if 150 are mic stream info and one has another name, all mic stream info events up
        /// to the newest of those 200 are deleted and the single one stays.
        /// </summary>
        private void DiscardOldEvents()
        {
            try
            {
                var collection = _kLiteDB.GetCollection<AnalyticEvent2>();

                int toBeDiscardedSize = collection.Count();
                // At or under the limit nothing is deleted.
                if (toBeDiscardedSize <= _maxCacheCount)
                    return;

                int discarded = 0;

                var toBeDiscardedList = collection
                                       .Query()
                                       .OrderBy(x => x.tm)
                                       .Limit(toBeDiscardedSize - _maxCacheCount) 
                                       .ToList();
                
               
                // Names seen only once in the overflow are kept, so the collection can stay above
                // _maxCacheCount after this.
                var allDistinctEvents = toBeDiscardedList
                                       .GroupBy(x => x.name)
                                       .Where(g => g.Count() > 1)
                                       .Select(g => g.Key)
                                       .ToList();

                string maxCreatedTime = toBeDiscardedList.Max(x => x.tm);
                
                foreach (var eventName in allDistinctEvents)
                {
                    var deleted = collection.DeleteMany("name=@0 and tm<=@1", eventName, maxCreatedTime);

                    // Report inserts the dropped-event record, so each trimmed name adds one new
                    // event to the collection.
                    Report(AnalyticEventComposer.DroppedEvent(eventName, deleted));
                    discarded += deleted;

                    _logger.LogDebug("Discarding old {0} events:{1}", eventName, deleted);
                }

                _logger.LogInfo("{0} events discarded.", discarded);
            }
            catch (Exception e)
            {
                // Failures are logged and the upload carries on with the untrimmed collection.
                _logger.LogWarning(e, "Couldn't discard old events.");
            }
        }

        private void InitEventDiscardFilters()
        {
            _eventDiscardFilters.Clear();
            _eventDiscardFilters.Add(ANALYTIC_EVENT_MIC_STREAM_INFO, 300);
            _eventDiscardFilters.Add(ANALYTIC_EVENT_SPEAKER_STREAM_INFO, 300);
        }

        /// <summary>
        /// Scans the whole collection for any stored stream-info event; used after a successful
        /// send to decide whether the fast schedule is still needed.
        /// </summary>
        private bool CheckForQuickEvent()
        {
            var collection = _kLiteDB.GetCollection<AnalyticEvent2>();

            var first = collection.Find(q => _quickEvents.Contains(q.name), 0, int.MaxValue).FirstOrDefault();

            return first != null;
        }

        /// <summary>
        /// Sends the oldest events and deletes them once the sender accepts them; returns true for
        /// an empty collection or an accepted send, and false on cancellation, a rejected send or
        /// any error.
        /// </summary>
        private bool SubmitCachedEvents()
        {
            try
            {
                var collection = _kLiteDB.GetCollection<AnalyticEvent2>();

                int itemsCount = collection.Count();

                if (itemsCount == 0)
                {
                    _logger.LogInfo("Nothing to send.");
                    // An empty store counts as success for the calculator.
                    return true;
                }

                _logger.LogInfo("{0} events to send.", itemsCount);

                List<AnalyticEvent2> list = null;
                BsonExpression expToDelete = null;

                // delete old events
                DiscardOldEvents();

                // we should get the first and remember the created time
                // after this we should get all events
                list = collection.Query().OrderBy(x=>x.tm).Limit(_batchCount).ToList();

                // check for quick event to decide when to retry. Get it from previous query
                var quick = list.Where(x => _quickEvents.Contains(x.name)).FirstOrDefault();
                // QuickEvent here reflects only this batch; TimerCallBack can widen it to the
                // whole store after a successful send.
                _timeInterval.QuickEvent = quick != null;
                
                // The batch is widened to every event with tm up to the newest in it, so events
                // sharing that tm go out together and the same expression deletes them later. A
                // batch of 100 whose newest tm is shared by 3 more stored events sends 103.
                string maxCreatedTime = list.Max(x=>x.tm);

                expToDelete = BsonExpression.Create("tm<=@0", maxCreatedTime);
                list = collection.Find(expToDelete, 0, int.MaxValue).ToList();

                // Checked after querying so a Pause or Dispose during trimming stops before the
                // network call.
                if (_cancelTimer.IsCancellationRequested)
                {
                    _logger.LogInfo("SubmitCachedEvents IsCancellationRequested");
                    return false;
                }

                // Events are deleted only after the sender reports success; on failure they stay
                // stored for the next attempt.
                if (_backendSender.Send(list, _cancelTimer))
                {
                     var deleted = collection.DeleteMany(expToDelete);
                    _logger.LogInfo("Processed {0} events", deleted );
                    return true;
                }
                 _logger.LogError("Couldn't send {0} events",list.Count);
                
                return false;
            }
            
            catch (LiteException liteException)
            {
                // Storage errors from LiteDB, either a LiteException or an exception whose message
                // starts with LiteDB ENSURE:, are reported and followed by DBMigration.Repair on
                // the store; other errors are only reported.
                liteException.SendWarning("Unable to handle analytic events", _logger);
                
                DBMigration.Repair(_kLiteDB);
                
                return false;
            }
            catch (Exception exception) when (exception.Message.StartsWith("LiteDB ENSURE:"))
            {
                exception.SendWarning("Unable to handle analytic events", _logger);

                DBMigration.Repair(_kLiteDB);

                return false;
            }
            catch (Exception exception)
            {
                exception.SendWarning("Unable to handle analytic events", _logger);

                return false;
            }
        }
        
        #region IDisposable implementation

        /// <summary>
        /// Guarded by _disposed so a second call does nothing; cancelling first makes a running
        /// submission stop at its next cancellation check.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _cancelTimer.Cancel();

                DataModelFactory.MessageHub.UnRegister<TrafficAnalyticEventMessage>(this, null);

                _batchSendTimer?.Dispose();
            }


            _disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stops the timer and cancels any submission in progress; Resume replaces the cancelled
        /// source.
        /// </summary>
        public void Pause()
        {
            _batchSendTimer!.Stop();
            _cancelTimer.Cancel();
        }

        public void Resume()
        {
            // A cancelled CancellationTokenSource cannot be reset, so a new one is created before
            // the timer restarts.
            _cancelTimer = new CancellationTokenSource();
            // The calculator is reset, so the first delay after Resume comes from its initial
            // state rather than from the last result.
            _timeInterval.Reset();
            _batchSendTimer!.Interval = _timeInterval.NextInterval();
            _batchSendTimer!.Start();
        }

        /// <summary>
        /// Runs one submission outside the timer, marking _callBackWorking so traffic messages do
        /// not reschedule meanwhile, then recomputes the timer interval from the result just as a
        /// timer run does.
        /// </summary>
        public bool SubmitCachedEvents(bool immediate)
        {
            var result = false;

            try
            {
                _callBackWorking = true;

                result = SubmitCachedEvents();

                _timeInterval.LastState = result;

            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "error while submitting events");
                _timeInterval.LastState = false;
                result = false;
            }
            finally
            {
                _callBackWorking = false;
                _batchSendTimer!.Interval = _timeInterval.NextInterval();
            }

            return result;
        }

        #endregion
    }
}
