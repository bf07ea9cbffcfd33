/*
 * Brings a LiteDB-backed analytics store up to DBUserVersion, using the store's UserVersion as the
 * record of progress. Step 0 => 1 imports a line-per-event JSON cache file into the AnalyticEvent2
 * collection. Step 1 => 2 copies the untyped "AnalyticEvent" collection into typed AnalyticEvent2
 * or AnalyticEventLarge records. MigrationNeeded is a cheap test for callers to run before
 * Migrate. Migrate runs both steps in order, and each step returns at once if the version already
 * covers it. Repair is a separate entry point that rebuilds two collections, or recreates the
 * database if that fails.
 */
using Brirelor.Common.Exceptions;
using LiteDB;
using Newtonsoft.Json;
using Sentry;
using Shared.Analytics;
using Shared.Analytics.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brirelor.AppHelper
{
    public class DBMigration
    {
        ///<summary>
        /// 30.01.2023 - added collection AnalyticEvent2
        ///</summary>
        public const int DBUserVersion = 2;
        /// <summary>
        /// Its UserVersion is read to gate each step and written as each step ends.
        /// </summary>
        private readonly IKLiteDB _LiteDB;
        private readonly Common.Abstractions.ILogger _logger;
        /// <summary>
        /// The version-0 cache holds one JSON event per line. While the file exists,
        /// MigrationNeeded reports true.
        /// </summary>
        private readonly string _cacheFileName;
        /// <summary>
        /// Static, so at most one Sentry event about null deserialization is sent per process,
        /// across all instances.
        /// </summary>
        private static bool _Null_SentryEvent_Sent;

        public DBMigration(IKLiteDB kLiteDB, string cacheFileName)
        {
            _LiteDB = kLiteDB;
            _logger = LogWrapper.GetLogger("DBMigration");
            _cacheFileName = cacheFileName;
        }
        /// <summary>
        /// This should kept very stupid
        /// </summary>
        public bool MigrationNeeded()
        {
            if (File.Exists(_cacheFileName))
            {
                return true;
            }
            // For example, a store at UserVersion 1 gives 1 < 2, so a migration is needed.
            if (_LiteDB.UserVersion < DBUserVersion)
            {
                return true;
            }
            return false;
        }
        public void Migrate()
        {
            // Order matters: Migrate0 leaves the version at 1, which Migrate1 needs before it
            // acts. Once both have run, a second Migrate does nothing.
            Migrate0();
            Migrate1();
        }
        private void Migrate0()
        {
            if (_LiteDB.UserVersion >= 1) return;

            // A leftover ".tmp" beside the cache is removed first. If that fails, the error is
            // only logged and the migration goes on.
            var tmpFile = _cacheFileName + ".tmp";
            if (File.Exists(tmpFile))
            {
                try
                {
                    File.Delete(tmpFile);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex);
                }
            }

            _logger.LogInfo($"Start Db migration 0 => 1");
            if (File.Exists(_cacheFileName))
            {
                try
                {
                    List<string> lines = new();
                    // The whole file is read into memory at once.
                    lines.AddRange(File.ReadAllLines(_cacheFileName));
                    List<AnalyticEvent2> events = new(lines.Count);
                    foreach (var line in lines)
                    {
                        AnalyticEvent2? nevent;
                        try
                        {
                            if (string.IsNullOrWhiteSpace(line)) continue;
                            // Lines containing a NUL character are skipped before any JSON
                            // parsing.
                            if (line.IndexOf('\0') != -1)
                            {
                                _logger.LogWarning("skipping line with binary 0: " + line);
                                continue;
                            }
                            nevent = JsonConvert.DeserializeObject<AnalyticEvent2>(line);
                            // Newtonsoft returns null for a line such as the JSON literal null.
                            // Such a line is skipped rather than stored.
                            if (null == nevent)
                            {
                                if (!_Null_SentryEvent_Sent)
                                {
                                    _Null_SentryEvent_Sent = true;
                                    var sentryEvent = new SentryEvent
                                    {
                                        Message = "Migration error (null)",
                                        Level = SentryLevel.Info,
                                    };
                                    sentryEvent.SetExtra("oldline", line);
                                    SentrySdk.CaptureEvent(sentryEvent);
                                }

                                // Record as warning rather than exception here,
                                // The Sentry Message would be much too long otherwise
                                // If this error occurs often, we should consider adding a special case and disabling the generic deserialization/cast
                                _logger.LogWarning("Unable to deserialize previously stored event (ignoring). itm is null : " + line);
                                continue;
                            }
                            if (string.IsNullOrEmpty(nevent.brirelor_version))
                            {
                                // Events written without a version get "1.20.4".
                                nevent.brirelor_version = "1.20.4";
                            }

                            if (nevent.name == AnalyticEventTokens.ANALYTIC_EVENT_SPEAKER_MODEL_STATS
                                || nevent.name == AnalyticEventTokens.ANALYTIC_EVENT_MIC_MODEL_STATS)
                            {
                                // The same line is parsed again as AnalyticEventLarge so its extra
                                // value fields are kept. Other event names stay as AnalyticEvent2.
                                nevent = JsonConvert.DeserializeObject<AnalyticEventLarge>(line);
                            }
                        }
                        catch (JsonReaderException ex)
                        {
                            // JSON errors skip only the bad line. Any other exception goes to the
                            // outer catch, and then none of the events read so far are inserted.
                            _logger.LogWarning($"bad line (ignoring). {ex.Message} : {line}");
                            continue;
                        }
                        catch (JsonSerializationException ex)
                        {
                            _logger.LogWarning($"Unable to deserialize previously stored event (ignoring). {ex.Message} : {line}");
                            continue;
                        }

                        events.Add(nevent);
                    }
                    // Inserted in batches of 5000. For example, 12000 events go in as three
                    // batches.
                    _LiteDB.GetCollection<AnalyticEvent2>().InsertBulk(events, 5000);
                    _logger.LogInfo("Db migration 0 => 1 : {0} events found.", events.Count);
                    // Deleted only after the insert, which also stops MigrationNeeded from seeing
                    // the file again.
                    File.Delete(_cacheFileName);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Migration error");
                    SentrySdk.CaptureEvent(new SentryEvent(new InfoException("Migration error", ex)) { Level = SentryLevel.Warning });
                    try
                    {
                        // The file is deleted even after a failure, so a broken cache is not
                        // retried on the next start and its events are lost.
                        File.Delete(_cacheFileName);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e);
                    }
                }
            }
            else
            {
                _logger.LogInfo($"Db migration 0 => 1 : nothing to do. {_cacheFileName} not found.");
            }

            // Set to 1 in every path that gets here: whether the file was missing, imported or
            // failed.
            _LiteDB.UserVersion = 1;
        }

        private void Migrate1()
        {
            if (_LiteDB.UserVersion >= 2) return;

            _logger.LogInfo($"Start Db migration 1 => 2");
            if (!_LiteDB.CollectionExists("AnalyticEvent"))
            {
                // With no old collection there is nothing to copy, so the version jumps straight
                // to 2.
                _LiteDB.UserVersion = 2;
                return;
            }

            try
            {
                var oldCollection = _LiteDB.GetCollection("AnalyticEvent");
                // Every old document is loaded into memory before anything is written to the new
                // collection.
                var events = oldCollection.FindAll().ToArray();
                var newCollection = _LiteDB.GetCollection<AnalyticEvent2>();
                foreach (var doc in events)
                {
                    //small event
                    if (!doc.ContainsKey("_type") || doc["_type"] == null || doc["_type"] == "")
                    {
                        AnalyticEvent2 analyticEvent = new AnalyticEvent2(doc["name"]);
                        SetAnalyticEvent2FromBsonDocument(analyticEvent, doc);
                        newCollection.Insert(analyticEvent);
                    }
                    else //large
                    {
                        AnalyticEventLarge analyticEvent = new AnalyticEventLarge(doc["name"]);
                        SetAnalyticEvent2FromBsonDocument(analyticEvent, doc);
                        // Large events carry value7 to value20 on top of the shared fields.
                        analyticEvent.value7 = doc["value7"].AsInt32;
                        analyticEvent.value8 = doc["value8"].AsInt32;
                        analyticEvent.value9 = doc["value9"].AsInt32;
                        analyticEvent.value10 = doc["value10"].AsInt32;
                        analyticEvent.value11 = doc["value11"].AsInt32;
                        analyticEvent.value12 = doc["value12"].AsInt32;
                        analyticEvent.value13 = doc["value13"].AsInt32;
                        analyticEvent.value14 = doc["value14"].AsInt32;
                        analyticEvent.value15 = doc["value15"].AsInt32;
                        analyticEvent.value16 = doc["value16"].AsInt32;
                        analyticEvent.value17 = doc["value17"].AsInt32;
                        analyticEvent.value18 = doc["value18"].AsInt32;
                        analyticEvent.value19 = doc["value19"].AsInt32;
                        analyticEvent.value20 = doc["value20"].AsInt32;
                        newCollection.Insert(analyticEvent);
                    }
                }
            }
            catch (Exception ex)
            {
                // Events inserted before the failure stay in the new collection.
                SentryHelper.SendWarning(ex, "Db migration 1 => 2 failed", _logger);
            }
            finally
            {
                // The old collection is dropped and the version set to 2 even after a failure, so
                // this step never runs a second time.
                _LiteDB.DropCollection("AnalyticEvent");
                _LiteDB.UserVersion = 2;
            }
        }
        /// <summary>
        /// Copies the fields shared by both event types. The string fields are assigned from
        /// BsonValue through its implicit conversion.
        /// </summary>
        private void SetAnalyticEvent2FromBsonDocument(AnalyticEvent2 analyticEvent, BsonDocument doc)
        {
            analyticEvent.value1 = doc["value1"].AsInt32;
            analyticEvent.value2 = doc["value2"].AsInt32;
            analyticEvent.value3 = doc["value3"].AsInt32;
            analyticEvent.value4 = doc["value4"].AsInt32;
            analyticEvent.value5 = doc["value5"].AsInt32;
            analyticEvent.value6 = doc["value6"].AsInt32;
            analyticEvent.label1 = doc["label1"];
            analyticEvent.label2 = doc["label2"];
            analyticEvent.label3 = doc["label3"];
            analyticEvent.label4 = doc["label4"];
            analyticEvent.large_label1 = doc["large_label1"];
            analyticEvent.tm = doc["tm"];
            analyticEvent.large_label2 = doc["large_label2"];
            // The Int32 is cast to uint, which wraps negative values in an unchecked context: -1
            // becomes 4294967295.
            analyticEvent.user_id = (uint)doc["user_id"].AsInt32;
            analyticEvent.team_id = (uint)doc["team_id"].AsInt32;
            analyticEvent.installID = doc["installID"];
            analyticEvent.brirelor_version = doc["brirelor_version"];
        }
        /// <summary>
        /// Static and independent of the migration steps. If either repair throws, it falls back to
        /// TryRecreate and passes the exception.
        /// </summary>
        public static void Repair(IKLiteDB kLiteDB)
        {
            var logger = LogWrapper.GetLogger("DBMigration.Repair");
            try
            {
                kLiteDB.RepairCollection<AnalyticEvent2>();
                kLiteDB.RepairCollection<Brirelor.Models.StreamStats>();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unrecoverable error. Try delete DB!");
                kLiteDB.TryRecreate(null, ex, "Repair");
            }
        }
        public static void CaptureCriticalData(IKLiteDB kLiteDB)
        {
        }

        public static void RestoreCriticalData(IKLiteDB kLiteDB)
        {
        }
    }
}
