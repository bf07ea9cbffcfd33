/*
 * Keeps per-stream audio statistics (StreamStats) in a LiteDB collection and turns finished
 * records into stream-info analytic events. Records are written through Add and the AddOrUpdate
 * overloads, which post a TrafficAnalyticEventMessage on the message hub; Add and the action
 * overload also stamp TM once a record is ready, and the action overload does a find-then-modify
 * under _locker. GenerateAnalyticsEvents picks ready, unsent records, reports each through
 * AnalyticsFactory and moves it to Sent or Discarded so it is not picked again. GetBestStream
 * chooses, for a device kind, the stored stream that covers the longest part of a time window. At
 * construction, incomplete records are closed off and processed ones are deleted.
 */
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Shared.Analytics;
using Shared.Analytics.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using LiteDB;

namespace Brirelor.Analytics
{
    public class TrafficEventsManager
    {
        /// <summary>
        /// The part of the requested time window that one stored stream covers; it is used only for
        /// ranking in GetBestStream.
        /// </summary>
        private class StreamWindow
        {
            public DateTime Start;
            public DateTime Stop;
            public string Id;
        }

        private readonly IKLiteDB _kLiteDB;
        private readonly ILogger _logger;
        private readonly IAccountManager _accountManager;
        /// <summary>
        /// Guards the find-then-write in AddOrUpdateInner and the two reads in
        /// GenerateAnalyticsEvents; Add, the plain AddOrUpdate and the startup cleanup write
        /// without taking it.
        /// </summary>
        object _locker = new object();

        /// <summary>
        /// Ids that GetBestStream leaves out of its ranking.
        /// </summary>
        const string NullStreamId = "NullStreamId";
        const string NotInitialized = "NotInitializedStreamId";

        public TrafficEventsManager(IKLiteDB kLiteDB, IAccountManager accountManager)
        {
            _kLiteDB = kLiteDB;
            _accountManager = accountManager;
            _logger = LogWrapper.GetLogger("TrafficEventsManager");
            RemoveOldStreamStats();
        }

        /// <summary>
        /// Upserts the record as given, without setting TM; a storage failure is only logged, and
        /// the hub message is still sent.
        /// </summary>
        public void AddOrUpdate(StreamStats stats)
        {
            try
            {
                var streamStats = _kLiteDB.GetCollection<StreamStats>();
                streamStats.Upsert(stats);
            }
            catch (Exception e)
            {
                _logger.LogError(e);
            }
            DataModelFactory.MessageHub.Send(new TrafficAnalyticEventMessage(stats.Kind));
        }

        /// <summary>
        /// User and team ids are filled only when logged in, and stay null if the profile or team
        /// is missing.
        /// </summary>
        public StreamStats NewStreamStats(string guid, AudioDeviceKind kind)
        {
            var stats = new StreamStats(guid, kind);
            if (_accountManager.IsLoggedIn)
            {
                stats.UserId = _accountManager.UserProfileInfo?.id;
                stats.TeamId = _accountManager.UserProfileInfo?.team?.id;
            }
            return stats;
        }

        /// <summary>
        /// Applies action to the stored copy when one exists with the same Id, otherwise to the
        /// given object, then persists it. The hub message is sent even when persisting failed. It
        /// returns the persisted object or null; when a stored copy exists, the caller's object is
        /// left unchanged.
        /// </summary>
        public StreamStats AddOrUpdate(StreamStats stats, Action<StreamStats> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            StreamStats res = AddOrUpdateInner(stats, action);
            DataModelFactory.MessageHub.Send(new TrafficAnalyticEventMessage(stats.Kind));
            return res;
        }

        private StreamStats AddOrUpdateInner(StreamStats stats, Action<StreamStats> action)
        {
            StreamStats rez;
            try
            {
                lock (_locker)
                {
                    // check if db contains stats with current Id
                    rez = Find(stats.Id);
                    // With no stored record, the given object itself is modified and inserted.
                    if (rez == null)
                    {
                        action(stats);
                        UpdateTM(stats);
                        string insertedId = _kLiteDB.GetCollection<StreamStats>().Insert(stats);
                        rez = stats;
                        // A missing or different returned id counts as a failed insert and makes
                        // the result null.
                        if (string.IsNullOrEmpty(insertedId) || insertedId != stats.Id)
                        {
                            _logger.LogError("AddOrUpdate: Not inserted!");
                            rez = null;
                        }
                    }
                    else
                    {
                        action(rez);
                        UpdateTM(rez);
                        // Update returns false when no document has that id any more; the result
                        // is then null.
                        if (!_kLiteDB.GetCollection<StreamStats>().Update(rez))
                        {
                            _logger.LogError("AddOrUpdate: Not found!");
                            rez = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "AddOrUpdate: ");
                rez = null;
            }
            return rez;
        }

        /// <summary>
        /// Insert only: a duplicate id makes LiteDB throw, which is logged and returns false
        /// without a hub message.
        /// </summary>
        public bool Add(StreamStats stats)
        {
            try
            {
                UpdateTM(stats);
                _kLiteDB.GetCollection<StreamStats>().Insert(stats);
            }
            catch (Exception e)
            {
                _logger.LogError(e);
                return false;
            }
            DataModelFactory.MessageHub.Send(new TrafficAnalyticEventMessage(stats.Kind));
            return true;
        }

        /// <summary>
        /// Stamps TM with the current UTC time the first time the record is either ready or has
        /// stats, and never overwrites an existing stamp.
        /// </summary>
        private void UpdateTM(StreamStats stats)
        {
            if (stats.TM == null && (stats.InnerReady || !string.IsNullOrEmpty(stats.LastStats)))
            {
                stats.TM = AnalyticEvent2.FormatUTCNow();
            }
        }

        /// <summary>
        /// Returns null both when the id is absent and when the lookup throws.
        /// </summary>
        public StreamStats Find(string id)
        {
            StreamStats res = null;
            try
            {
                res = _kLiteDB.GetCollection<StreamStats>().FindById(id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
            }
            return res;
        }

        /// <summary>
        /// Runs at construction. Every record that is not ready or has no stats is forced ready and
        /// given a placeholder LastStats, so a later GenerateAnalyticsEvents call will report it.
        /// Every record whose State is other than None is then deleted. On failure it reports a
        /// warning and has the database repair the collection.
        /// </summary>
        private void RemoveOldStreamStats()
        {
            try
            {
                var all = _kLiteDB
                    .GetCollection<StreamStats>()
                    .Find(s => !s.InnerReady || string.IsNullOrEmpty(s.LastStats))
                    .ToList();
                int num = all.Count(s => (!s.InnerReady));
                if (num > 0)
                {
                    _logger.LogWarning($"{num} StreamStats with InnerReady false");
                }
                num = all.Count(s => string.IsNullOrEmpty(s.LastStats));
                if (num > 0)
                {
                    _logger.LogWarning($"{num} StreamStats with null LastStats");
                }
                foreach (var item in all)
                {
                    item.InnerReady = true;
                    if (string.IsNullOrEmpty(item.LastStats))
                    {
                        item.LastStats = "PostFactum";
                    }
                }
                _kLiteDB.GetCollection<StreamStats>().Update(all);
                num = _kLiteDB.GetCollection<StreamStats>().DeleteMany(s => s.State != StreamStats.Status.None);
                _logger.LogInfo($"{num} StreamStats cleaned");
            }
            catch (Exception ex)
            {
                SentryHelper.SendWarning(ex, "Error Removing old StreamStats", _logger);
                _kLiteDB.RepairCollection<StreamStats>();
            }
        }

        /// <summary>
        /// Gives the end of a stream's overlap with the window. For a stream that is not ready,
        /// this is the window end; otherwise it is the earlier of start plus duration and the
        /// window end. Example: start 10:00 with 5 min duration gives 10:03 for window stop 10:03,
        /// and 10:05 for window stop 10:10.
        /// </summary>
        private DateTime CalcStop(DateTime start, TimeSpan dur, DateTime stop, bool innerReady)
        {
            if (!innerReady)
                return stop;

            if (start + dur > stop)
                return stop;

            return start + dur;
        }

        /// <summary>
        /// Picks the stored stream of the given kind with the longest clipped overlap with [start,
        /// stop], breaks ties by the latest clipped start, and rereads it by id. It returns null on
        /// a read error, when there are no candidates, or when the longest span is negative; a zero
        /// span still wins. Example: window 10:00–10:30; a ready stream from 09:50 lasting 20 min
        /// spans 10 min, a not-ready stream from 10:05 spans 25 min, so the second is chosen.
        /// </summary>
        public StreamStats GetBestStream(AudioDeviceKind kind, DateTime start, DateTime stop)
        {
            List<StreamStats> list;
            try
            {
                list = _kLiteDB
                    .GetCollection<StreamStats>()
                    .FindAll()
                    .Where(x => x.Id != NullStreamId && x.Id != NotInitialized && x.Kind == kind)
                    .ToList();
            }
            catch (Exception ex)
            {
                SentryHelper.SendWarning(ex, "Error in GetBestStream", _logger);
                return null;
            }
            if (list.Count == 0)
            {
                _logger.LogWarning("GetBestStream: No stream");
                return null;
            }
            var streamWindows = list.Select(x => new StreamWindow
            {
                Id = x.Id,
                Start = x.Start > start ? x.Start : start,
                Stop = CalcStop(x.Start, x.StreamDuration, stop, x.InnerReady)
            }).ToList();
            var maxdif = streamWindows.Max(x => x.Stop - x.Start);
            if (maxdif.TotalMilliseconds < 0)
            {
                _logger.LogWarning($"GetBestStream: {maxdif}");
                return null;
            }
            var maxDifLst = streamWindows.Where(x => x.Stop - x.Start == maxdif).ToList();
            if (maxDifLst.Count() == 0)
            {
                _logger.LogError("bestId not found.");
                return null;
            }
            var bestStreamInfo = maxDifLst.OrderByDescending(x => x.Start).FirstOrDefault();
            if (bestStreamInfo == null)
            {
                _logger.LogError("bestId is null.");
                return null;
            }
            return Find(bestStreamInfo.Id);
        }

        /// <summary>
        /// Reports each ready, unsent record and returns whether unsent records remain, so the
        /// caller can run it again. iRest counts every State None record, ready or not, minus one
        /// per successful send. Example: 5 None records of which 3 are ready and 2 are sent gives 3
        /// left and true.
        /// </summary>
        public bool GenerateAnalyticsEvents()
        {
            List<StreamStats> allReady;
            int iRest = -1;
            // Both queries run under the lock, so an AddOrUpdateInner call cannot change records
            // between the list and the count.
            lock (_locker)
            {
                allReady = _kLiteDB
                    .GetCollection<StreamStats>()
                    .Find(s => s.InnerReady && (s.LastStats != null) && s.State == StreamStats.Status.None)
                    .ToList();
                iRest = _kLiteDB
                    .GetCollection<StreamStats>()
                    .Count(s => s.State == StreamStats.Status.None);
            }
            _logger.LogDebug($"{allReady.Count} ready. {iRest} records not sent");
            foreach (var item in allReady)
            {
                if (SendAnalytics(item)) iRest--;
            }
            return iRest > 0;
        }

        /// <summary>
        /// Returns true once the record is discarded as too short or reported. If building or
        /// reporting the event throws, the finally still marks the record Sent, so it is not
        /// retried, and the method returns false.
        /// </summary>
        private bool SendAnalytics(StreamStats stats)
        {
            try
            {
                // Streams shorter than the threshold are marked Discarded instead of reported; an
                // error here is logged and the record then goes on to normal reporting.
                if (stats.StreamDuration < AnalyticsFactory.StreamActivityThreshold)
                {
                    AddOrUpdateInner(stats, s => { s.State = StreamStats.Status.Discarded; });
                    _logger.LogInfo($"SendAnalytics: {stats.Id} Skipping Analytics. StreamDuration={stats.StreamDuration.TotalMilliseconds} mls");
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e);
            }
            try
            {
                try
                {
                    string[] str = { "fake" };
                    uint wfxSample;
                    // The sample rate that turns cf into the same scale as dr: the recorded rate
                    // for speakers, and a fixed 48000 for other kinds.
                    if (stats.Kind == AudioDeviceKind.Speaker)
                        wfxSample = stats.SamplesPerSec;
                    else
                        wfxSample = 48000;
                    uint dr = 0;
                    int diffSM = 0;
                    if (stats.LastStats != null)
                    {
                        // LastStats holds '|'-separated sections; only the first is parsed, as
                        // name:value pairs by Parse.
                        str = stats.LastStats.Split('|');
                        NameValueCollection pairs = Parse(str[0]);

                        // A missing or non-numeric value logs a warning and yields 0.
                        uint tryParseUint(string sName, string inStr)
                        {
                            uint x = 0;
                            if (!uint.TryParse(pairs[sName], out x))
                            {
                                _logger.LogWarning("SendAnalytics: Couldn't parse " + sName + " in " + inStr);
                            }
                            return x;
                        }
                        ulong tryParseUlong(string sName, string inStr)
                        {
                            ulong x = 0;
                            if (!ulong.TryParse(pairs[sName], out x))
                            {
                                _logger.LogWarning("SendAnalytics: Couldn't parse " + sName + " in " + inStr);
                            }
                            return x;
                        }

                        // Example: dr 60000 becomes 60, and cf 2880000 at 48000 also gives 60, so
                        // diffSM is 0.
                        dr = tryParseUint("dr", str[0]) / 1000;
                        diffSM = (int)dr - (int)(tryParseUlong("cf", str[0]) / (wfxSample));
                    }
                    // A record without TM gets its start plus duration as the event time.
                    if (string.IsNullOrEmpty(stats.TM))
                        stats.TM = AnalyticEvent2.FormatUTC(stats.Start + TimeSpan.FromSeconds(stats.StreamDuration.TotalSeconds));

                    AnalyticEvent2 eventInfo = AnalyticEventComposer.StreamInfoEvent(
                        stats.Kind == AudioDeviceKind.Speaker,
                        stats.UsedDeviceDisplayName,
                        Convert.ToInt32(stats.StreamDuration.TotalSeconds),
                        (int)stats.Cln_dur,
                        (int)stats.SamplesPerSec,
                        stats.StrWfex,
                        stats.Id,
                        stats.ModelSelStrategy,
                        stats.LastStats,
                        (int)dr,
                        diffSM);
                    eventInfo.tm = stats.TM;
                    eventInfo.brirelor_version = stats.BrirelorVersion;
                    if (stats.UserId.HasValue)
                    {
                        eventInfo.user_id = stats.UserId;
                    }
                    if (stats.TeamId.HasValue)
                    {
                        eventInfo.team_id = stats.TeamId;
                    }
                    AnalyticsFactory.Instance.Report(eventInfo);
                }
                finally
                {
                    _logger.LogTrace($"Id:{stats.Id}: {stats.State} => {StreamStats.Status.Sent}");
                    AddOrUpdateInner(stats, s => { s.State = StreamStats.Status.Sent; });
                }
            }
            catch (Exception e1)
            {
                _logger.LogError(e1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits on ',' and then on ':'. A piece without exactly one ':' is stored under its text
        /// before the first ':' with a marker value. Repeated names keep all their values, and the
        /// indexer returns them joined by commas, which then fail the numeric parse. Example:
        /// "dr:60000,cf:2880000" gives dr=60000 and cf=2880000.
        /// </summary>
        public static NameValueCollection Parse(string str)
        {
            NameValueCollection rez = new NameValueCollection();

            foreach (var pair in str.Split(','))
            {
                var splited = pair.Split(':');
                if (splited.Length == 2)
                    rez.Add(splited[0], splited[1]);
                else
                    rez.Add(splited[0], "No ':' in string");
            }
            return rez;
        }
    }
}
