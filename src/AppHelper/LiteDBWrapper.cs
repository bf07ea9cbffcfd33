/*
 * Wraps a LiteDB database opened from a path, a connection string or a stream, and recovers from
 * failures around it. Open errors become CriticalExceptions naming the processes that hold the
 * file, or are handled by clearing read-only flags, or by deleting and recreating the files.
 * Writers share one single-slot UpdateSemaphore taken through WaitSemaphore, and each caller
 * releases it only if it was entered. Repair escalates: TryRepair checkpoints and rebuilds in
 * place, and if that fails callers use TryRecreate, which deletes the files and opens a fresh
 * database. CustomTypeNameBinder lets the shared mapper resolve stored type names by scanning
 * loaded assemblies.
 */
using DryIoc;
using Brirelor.Common;
using Brirelor.Common.Abstractions;
using Brirelor.Common.Exceptions;
using LiteDB;
using Sentry;
using Shared.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// Writes type names as the full name plus the assembly's simple name, with no version, culture
    /// or key token. It resolves a name first with Type.GetType and then by scanning the loaded
    /// assemblies.
    /// </summary>
    public class CustomTypeNameBinder : ITypeNameBinder
    {
        /// <summary>
        /// The constructor is private, so this is the only instance; the static mapper in
        /// LiteDBWrapper uses it.
        /// </summary>
        public static CustomTypeNameBinder Instance { get; } = new CustomTypeNameBinder();

        private CustomTypeNameBinder()
        {
        }

        public string GetName(Type type)
        {
            // For example, type Foo.Bar in assembly Foo.Core gives "Foo.Bar, Foo.Core".
            return type.FullName + ", " + type.GetTypeInfo().Assembly.GetName().Name;
        }

        /// <summary>
        /// Keyed by the full stored name and filled only by the assembly scan. Names that are never
        /// found are not cached, so each lookup of such a name scans again.
        /// </summary>
        private ConcurrentDictionary<string, Type> _typeCache = new ConcurrentDictionary<string, Type>();
        private ILogger _logger = LogWrapper.GetLogger("CustomTypeNameBinder");

        public Type GetType(string name)
        {
            // Type.GetType is tried on every call, even before the cache is checked.
            Type result = Type.GetType(name);
            if (result == null)
            {
                if (_typeCache.TryGetValue(name, out result) == false)
                {
                    _logger.LogDebug("type " + name + " not found. Scanning assemblies.");
                    // Keeps the text before the first comma and drops the assembly part, e.g.
                    // "Foo.Bar, Foo.Core" becomes "Foo.Bar".
                    string typeName = name.Split(',')[0];
                    // The first assembly in GetAssemblies order that defines the name wins.
                    foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        var type = a.GetType(typeName);
                        if (type != null)
                        {
                            _typeCache.TryAdd(name, type);
                            result = type;
                            break;
                        }
                    }

                }
            }

            // An unresolved name logs an error and returns null; no exception is thrown.
            if (result == null)
            {
                _logger.LogError("type " + name + " not found.");
            }
            return result;
        }
    }

    public class LiteDBWrapper : IKLiteDB, IDisposable
    {
        /// <summary>
        /// Set by DropDatbase and cleared only after TryRecreate opens the new database. While it
        /// is true, the LiteDB property throws.
        /// </summary>
        private bool _droppingDB = false;
        private readonly string _name;
        private readonly string _fileName;
        private readonly string _logFileName;
        /// <summary>
        /// TryRecreate replaces this field, and Dispose and DropDatbase set it to null. Members
        /// read it at call time, so after a recovery they see the new instance.
        /// </summary>
        private LiteDatabase _liteDB;
        private readonly ConnectionString _connection;

        /// <summary>
        /// Static, so every wrapper in the process shares one mapper with the custom binder.
        /// </summary>
        private static BsonMapper _internalMapper = new BsonMapper(null, CustomTypeNameBinder.Instance);

        public ILiteDatabase LiteDB
        {
            get
            {
                if (_droppingDB)
                {
                    throw new Exception("Dropping DB in progress.");
                }

                return _liteDB;
            }
        }

        public string DBFileName => _fileName;

        public string LogFileName => _logFileName;

        public int UserVersion
        {
            get => _liteDB.UserVersion;
            set => _liteDB.UserVersion = value;
        }

        /// <summary>
        /// Returns the current database's mapper. For databases opened here, that is the shared
        /// _internalMapper.
        /// </summary>
        public BsonMapper Mapper => _liteDB.Mapper;

        /// <summary>
        /// True while TryRepair or TryRecreate runs. While it is set, WaitSemaphore adds one longer
        /// wait before giving up.
        /// </summary>
        public bool LongOperationInProgress { get; private set; }

        private readonly ILogger _logger = LogWrapper.GetLogger("LiteDBWrapper");

        /// <summary>
        /// Timeout in milliseconds for each single wait attempt in WaitSemaphore.
        /// </summary>
        public int UpdateSemaphoreWaitMls = 1000;
        /// <summary>
        /// Initial and maximum count of 1, so at most one holder at a time.
        /// </summary>
        public SemaphoreSlim UpdateSemaphore = new SemaphoreSlim(1, 1);

        public LiteDBWrapper(string connectionString)
        {
            // A string with no '=' is taken as a bare path, e.g. "C:\data\app.db" becomes
            // "filename=C:\data\app.db;connection=Direct".
            if (connectionString.IndexOf('=') == -1)
            {
                _connection = new ConnectionString(String.Format("filename={0};connection=Direct", connectionString));
            }
            else
            {
                _connection = new ConnectionString(connectionString);
            }

            _logger.LogTrace(string.Format("Open {0} => {1}", _connection.Filename, _connection.Connection));

            _name = Path.GetFileName(_connection.Filename);
            _fileName = _connection.Filename;
            // For example, "C:\data\app.db" gives "C:\data\app-log.db".
            _logFileName = Path.Combine(Path.GetDirectoryName(_fileName), Path.GetFileNameWithoutExtension(_fileName) + "-log" + Path.GetExtension(_fileName));

            try
            {
                // The catch clauses run in this order. An IOException with this HResult becomes a
                // CriticalException. UnauthorizedAccessException clears read-only flags and
                // retries once. Any other non-IO exception deletes the files and recreates them.
                // Any other IOException propagates.
                _liteDB = new LiteDatabase(_connection, _internalMapper);
            }
            catch (IOException ex) when (ex.HResult == -2147024864)
            {
                // CheckLocker returns the exception rather than throwing it, so the process count
                // can be attached first.
                Exception ex1 = CheckLocker(ex, _fileName);
                // The count of running Brirelor processes is attached to help tell a second app
                // instance apart from another locker.
                ex1.Data["BrirelorCount"] = Process.GetProcessesByName("Brirelor").Length;
                throw ex1;
            }
            catch (UnauthorizedAccessException uaex)
            {
                _logger.LogError(uaex);
                CheckReadonlyAttribute();
                // This second open is not guarded, so a repeated failure propagates out of the
                // constructor.
                _liteDB = new LiteDatabase(_connection, _internalMapper);
            }
            catch (Exception ex) when (!(ex is IOException))
            {
                _logger.LogError(ex, "DB file corrupted.Trying to Recreate");
                SentrySdk.CaptureMessage("DB file corrupted.Trying to Recreate. " + ex.Message, SentryLevel.Info);
                // Deleting the data file and the log file discards all stored data before the
                // fresh open.
                DeleteFiles();
                _liteDB = new LiteDatabase(_connection, _internalMapper);
            }

            Setup();
        }

        /// <summary>
        /// No file is involved, so _fileName, _logFileName and _connection stay null. DropDatbase
        /// therefore stops before deleting anything.
        /// </summary>
        public LiteDBWrapper(Stream stream)
        {
            _name = "InMemoryDB";
            _liteDB = new LiteDatabase(stream, _internalMapper);

            Setup();
        }

        private void Setup()
        {
            LongOperationInProgress = false;

            if ((bool)_liteDB.Pragma("UTC_DATE") == false)
            {
                _liteDB.Pragma("UTC_DATE", true);
            }
        }

        /// <summary>
        /// If counting fails, tries an in-place repair, falls back to a full recreate, and then
        /// counts again. The second count is not guarded, so its exception reaches the caller.
        /// </summary>
        public string DBStats()
        {
            string stats = "not calculated";
            try
            {
                stats = DBStatsInner();

                return stats;
            }
            catch (Exception ex)
            {
                if (!TryRepair("DBStats Error. Trying to rebuild.", ex, nameof(DBStats)))
                {
                    // Runs only when TryRepair reports that checkpoint or rebuild failed.
                    TryRecreate("Recreating DB. reason - DBStats Error.", ex, nameof(DBStats));
                }
                stats = DBStatsInner();
            }

            return stats;
        }

        private string DBStatsInner()
        {
            int backOfficeVersion = _liteDB.UserVersion;
            IEnumerable<string> collections = _liteDB.GetCollectionNames();
            int totalObjects = 0;

            // Each collection is counted in its own transaction, so one failed count can be rolled
            // back on its own.
            foreach (string item in collections)
            {
                try
                {
                    _liteDB.BeginTrans();
                    totalObjects += _liteDB.GetCollection(item).Count();
                    _liteDB.Commit();
                }
                catch (Exception ex)
                {
                    _liteDB.Rollback();
                    _logger.LogWarning(ex, "Error counting collection " + item);
                    try
                    {
                        // A collection that cannot be counted is dropped with its documents. If
                        // the drop also fails, the wrapped exception sends DBStats into repair.
                        _liteDB.DropCollection(item);
                        SentryHelper.SendWarning(ex, "Error counting collection " + item + ". Dropping collection.", _logger);
                    }
                    catch (Exception ex2)
                    {
                        throw new Exception("Error counting collection " + item, ex2);
                    }
                }
            }
            // For example: "app.db - UserVersion:3 collections:4, objects:120".
            return string.Format("{0} - UserVersion:{1} collections:{2}, objects:{3}",
                _name, backOfficeVersion, collections.Count(), totalObjects);
        }

        /// <summary>
        /// A second call returns at once, because _liteDB is null after a successful first call.
        /// Uses the longer semaphore wait so pending writers can finish first.
        /// </summary>
        public void Dispose()
        {
            if (_liteDB == null) return;

            _logger.LogTrace("Close");
            bool semaphoreEntered = WaitSemaphore(true, nameof(Dispose));
            try
            {
                _liteDB.Dispose();
            }
            catch (IOException ex) when (ex.HResult == -2147024864)
            {
                // A lock reported while closing is checked against the log file, not the data
                // file.
                throw CheckLocker(ex, _logFileName);
            }
            finally
            {
                if (semaphoreEntered)
                {
                    UpdateSemaphore.Release();
                }

                // The semaphore is disposed even when closing the database throws.
                UpdateSemaphore.Dispose();
            }

            _liteDB = null;
        }
        /// <summary>
        /// Tries to dispose twice, 500 ms apart, logging and swallowing errors. Then waits 200 ms
        /// and deletes both files. _droppingDB stays true; TryRecreate clears it.
        /// </summary>
        private void DropDatbase()
        {
            _droppingDB = true;
            try
            {
                _liteDB.Dispose();
                _liteDB = null;
            }
            catch (Exception ex)
            {
                _logger.LogInfo(ex);
            }
            // Still non-null only when the first Dispose threw before the assignment.
            if (_liteDB != null)
            {
                _logger.LogInfo("Couldn't dispose DB. Waiting 500 ms.");
                Thread.Sleep(500);
                try
                {
                    _liteDB.Dispose();
                    _liteDB = null;
                }
                catch (Exception ex)
                {
                    _logger.LogInfo(ex);
                }
            }

            // Stream-backed databases have no file name, so there is nothing to delete.
            if (_fileName == null) return;

            Thread.Sleep(200);

            try
            {
                DeleteFiles();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
            }
        }

        /// <summary>
        /// Deletes the data file, then the log file. Exceptions propagate to the caller.
        /// </summary>
        private void DeleteFiles()
        {
            if (File.Exists(_fileName))
            {
                File.Delete(_fileName);
            }
            if (File.Exists(_logFileName))
            {
                File.Delete(_logFileName);
            }
        }
        /// <summary>
        /// Masks out only the ReadOnly bit, so the file's other attributes are kept.
        /// </summary>
        private void CheckReadonlyAttribute()
        {
            if (File.Exists(_fileName))
            {
                var attr = File.GetAttributes(_fileName);
                if (attr.HasFlag(FileAttributes.ReadOnly))
                {
                    _logger.LogTrace("clear ReadOnly attribute of DB file");
                    File.SetAttributes(_fileName, attr & ~FileAttributes.ReadOnly);
                }
            }
            if (File.Exists(_logFileName))
            {
                var attr = File.GetAttributes(_logFileName);
                if (attr.HasFlag(FileAttributes.ReadOnly))
                {
                    _logger.LogTrace("clear ReadOnly attribute of DB transaction log file");
                    File.SetAttributes(_logFileName, attr & ~FileAttributes.ReadOnly);
                }
            }
        }
        /// <summary>
        /// Builds a CriticalException for a blocked file. If the IO message doesn't mention the
        /// file name, a generic one is returned. Otherwise RestartManagerHelper lists the lockers,
        /// giving e.g. "app.db in use:&lt;reason&gt;;  procA, procB".
        /// </summary>
        private Exception CheckLocker(IOException ioex, string fullFileName)
        {
            string fileName = Path.GetFileName(fullFileName);
            _logger.LogError(ioex);
            if (ioex.Message.IndexOf(fileName, StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                return new CriticalException("file (fileName) sharing violation", ioex);
            }

            string mess = "Couldn't open file: " + fileName;

            try
            {
                List<string> lockerProcessNames;
                var restartReason = RestartManagerHelper.GetFileLockers(fullFileName, out lockerProcessNames);
                mess = string.Format("{0} in use:{1};  {2}", fileName, restartReason, string.Join(", ", lockerProcessNames.ToArray()));

            }
            catch (Exception ex2)
            {
                // If the locker lookup throws, the message stays "Couldn't open file: <name>" and
                // the lookup error becomes the inner exception.
                _logger.LogError(ex2, mess);
                return new CriticalException(mess, ex2);
            }

            _logger.LogError(mess);

            return new CriticalException(mess);
        }

        public ILiteCollection<T> GetCollection<T>()
        {
            // Each wrapper gets this instance and the _liteDB collection current at call time.
            return new KLiteCollection<T>(this, _liteDB.GetCollection<T>(), _logger);
        }

        public ILiteCollection<T> GetCollection<T>(string name)
        {
            return new KLiteCollection<T>(this, _liteDB.GetCollection<T>(name), _logger);
        }

        public ILiteCollection<BsonDocument> GetCollection(string name)
        {
            return new KLiteCollection<BsonDocument>(this, _liteDB.GetCollection(name), _logger);
        }

        /// <summary>
        /// Works in three stages. First a plain drop. If it fails with a "LiteDB ENSURE:" message,
        /// repairs and retries once. If the retry fails the same way, recreates the whole database
        /// and returns false. Other exceptions propagate.
        /// </summary>
        public bool DropCollection(string name)
        {
            try
            {
                // When the wait times out, semaphoreEntered is false and the drop still runs, but
                // without the lock.
                var semaphoreEntered = WaitSemaphore();
                try
                {
                    return _liteDB.DropCollection(name);
                }
                finally
                {
                    if (semaphoreEntered)
                    {
                        UpdateSemaphore.Release();
                    }
                }
            }
            catch (Exception exOriginal) when (exOriginal.Message.StartsWith("LiteDB ENSURE:"))
            {
                _logger.LogError(exOriginal, "DropCollection: {0}", name);
                // The result of TryRepair is ignored; the retry below runs whether or not the
                // repair succeeded.
                TryRepair("DropCollection: " + name, exOriginal, nameof(DropCollection));
            }

            var semaphoreEntered2 = WaitSemaphore();
            Exception lastEx = null;
            try
            {
                return _liteDB.DropCollection(name);
            }
            catch (Exception exLast) when (exLast.Message.StartsWith("LiteDB ENSURE:"))
            {
                _logger.LogError(exLast, "DropCollection: " + name);
                lastEx = exLast;

            }
            finally
            {
                if (semaphoreEntered2)
                {
                    UpdateSemaphore.Release();
                }
            }
            // Reached only when the retry failed with an ENSURE message. The whole database is
            // recreated, not just this collection.
            TryRecreate("Recreating DB. reason - DropCollection: " + name, lastEx, nameof(DropCollection));
            return false;
        }

        /// <summary>
        /// Fills in defaults from the caller name; e.g. from DBStats with no reason, reason becomes
        /// "Recreating DB [DBStats]".
        /// </summary>
        public void TryRecreate(string reason = null, Exception exception = null, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            if (exception == null)
            {
                exception = new Exception("Recreating DB [" + caller + "]: " + reason);
            }

            if (String.IsNullOrEmpty(reason))
            {
                reason = "Recreating DB [" + caller + "]";
            }

            SentryHelper.SendWarning(exception, reason, _logger);

            // Uses the longer wait, so up to three attempts are made before giving up.
            var semaphoreEntered = WaitSemaphore(true);
            LongOperationInProgress = true;
            try
            {
                // Closes the database, then DropDatbase closes it again and deletes the files, and
                // a new database opens on the same connection. _droppingDB is cleared only if that
                // open succeeds.
                _liteDB.Dispose();
                DropDatbase();
                _liteDB = new LiteDatabase(_connection, _internalMapper);
                _droppingDB = false;
            }
            finally
            {
                // The flag is reset and the semaphore released even when recreation throws.
                LongOperationInProgress = false;
                if (semaphoreEntered)
                {
                    UpdateSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Runs both Checkpoint and Rebuild whatever happens to the first, and returns true only if
        /// both succeed. The outcome is reported through SentryHelper.SendWarning either way.
        /// </summary>
        private bool TryRepair(string reason = null, Exception exception = null, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            Exception checkpointException = null;
            Exception rebuildException = null;
            // Short wait: a single attempt, plus one longer try only if a long operation is
            // already running.
            bool semaphoreEntered = WaitSemaphore(false);
            LongOperationInProgress = true;
            try
            {
                _liteDB.Checkpoint();
            }
            catch (Exception ex)
            {
                checkpointException = ex;
            }
            try
            {
                _liteDB.Rebuild();
            }
            catch (Exception ex)
            {
                rebuildException = ex;
            }
            LongOperationInProgress = false;
            // This release is outside a finally block. Both steps above catch their own
            // exceptions, so it is still reached.
            if (semaphoreEntered)
            {
                UpdateSemaphore.Release();
            }
            string mess;
            if (rebuildException == null && checkpointException == null)
            {

                mess = "TryRepair.Success [" + caller + "] - " + reason;
                if (exception == null)
                {
                    exception = new Exception(mess);
                }
                SentryHelper.SendWarning(exception, mess, _logger);

                return true;
            }

            // Failure tags list the failed steps, e.g. "TryRepair.RebuildCheckpoint [DBStats] -
            // <reason>" when both failed.
            mess = "TryRepair.";
            List<Exception> exList = new List<Exception>();
            if (exception != null)
            {
                exList.Add(exception);
            }
            if (rebuildException != null)
            {
                mess += "Rebuild";
                exList.Add(rebuildException);
            }
            if (checkpointException != null)
            {
                mess += "Checkpoint";
                exList.Add(checkpointException);
            }
            // The aggregate holds the triggering exception first, then the rebuild error, then the
            // checkpoint error, skipping any that are null.
            var aggEx = new AggregateException(mess, exList);

            mess = mess + " [" + caller + "] - " + reason;
            SentryHelper.SendWarning(aggEx, mess, _logger);
            return false;
        }

        public void Checkpoint()
        {
            // If the wait times out, the checkpoint still runs without the lock.
            var semaphoreEntered = WaitSemaphore();
            try
            {
                _liteDB.Checkpoint();
            }
            finally
            {
                if (semaphoreEntered)
                {
                    UpdateSemaphore.Release();
                }
            }
        }

        public bool CollectionExists(string name)
        {
            return _liteDB.CollectionExists(name);
        }
        /// <summary>
        /// The default exception's message is built before reason is defaulted, so a null reason
        /// gives "Rebuilding DB: ". The caller tag is always "Rebuild".
        /// </summary>
        public bool Rebuild(string reason = null, Exception exception = null)
        {
            if (exception == null)
            {
                exception = new Exception("Rebuilding DB: " + reason);
            }
            if (String.IsNullOrEmpty(reason))
            {
                reason = "Rebuilding DB";
            }
            return TryRepair(reason, exception, nameof(Rebuild));
        }
        /// <summary>
        /// Runs DBMigration against an analytics cache file when it reports that migration is
        /// needed. A CriticalException passes through unchanged; any other error is logged and
        /// wrapped in one.
        /// </summary>
        public void Startup()
        {
            string tempCacheFileName = "iqf847t4v.tmp";
            try
            {
                var analyticsCachePath = Path.Combine(EnvHelper.BrirelorAppLocalFolder, tempCacheFileName);

                // The config value "Brirelor.Analytics.Cache" overrides the default path in the
                // app local folder. Environment variables in it are expanded and the result made
                // absolute.
                string analyticsCacheFileName = Path.GetFullPath(Environment.ExpandEnvironmentVariables(AppConfigHelper.GetConfigStringValue("Brirelor.Analytics.Cache", analyticsCachePath)));

                DBMigration dbm = new DBMigration(this, analyticsCacheFileName);
                if (dbm.MigrationNeeded())
                {
                    dbm.Migrate();
                }

            }
            catch (CriticalException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogWrapper.GetLogger("DataModelFactory").LogError(ex);

                throw new CriticalException("InitLiteDB error", ex);
            }
        }

        /// <summary>
        /// Deserializes every document as T and deletes each one that fails. If reading the
        /// collection itself fails, the whole collection is dropped through DropCollection, which
        /// can escalate to a full recreate.
        /// </summary>
        public void RepairCollection<T>()
        {
            // Uses the same mapper-derived name that GetCollection<T>() would use for T.
            string exceptionCollectionName = _liteDB.Mapper.ResolveCollectionName(typeof(T));

            try
            {
                var liteCollection = _liteDB.GetCollection(exceptionCollectionName);
                int exceptionCounter = 0;
                foreach (BsonDocument doc in liteCollection.FindAll())
                {
                    try
                    {
                        _liteDB.Mapper.ToObject<T>(doc);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, String.Format("deleting[{0}]: {1}", exceptionCollectionName, doc.ToString()));
                        exceptionCounter++;
                        liteCollection.Delete(doc["_id"]);
                        continue;
                    }

                }

            }
            catch (Exception ex)
            {
                SentryHelper.SendWarning(ex, "RepairCollection " + exceptionCollectionName + ". Unrecoverable error: Deleting.", _logger);
                DropCollection(exceptionCollectionName);
            }

        }

        /// <summary>
        /// With the default 1000 ms, a normal call waits once for 1000 ms and a longer call up to
        /// three times. If still not entered while LongOperationInProgress is set, one more 2000 ms
        /// wait follows, so at most 3000 or 5000 ms. Callers must Release only when this returns
        /// true.
        /// </summary>
        public bool WaitSemaphore(bool longer = false, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            int waitInterval = UpdateSemaphoreWaitMls;
            bool operationSemaphoreEntered = false;
            int tryAmount = longer ? 3 : 1;
            for (int i = 0; i < tryAmount; i++)
            {
                operationSemaphoreEntered = UpdateSemaphore.Wait(waitInterval);
                if (operationSemaphoreEntered)
                {
                    break;
                }
                else
                {
                    _logger.LogDebug(string.Format("{0} : UpdateSemaphore.Wait timeout({1})", caller, waitInterval));
                }
            }
            if (operationSemaphoreEntered)
            {
                return operationSemaphoreEntered;
            }

            _logger.LogWarning(string.Format("{0} : UpdateSemaphore.Wait timeout({1})", caller, waitInterval));
            if (LongOperationInProgress)
            {
                operationSemaphoreEntered = UpdateSemaphore.Wait(2 * waitInterval);
                if (!operationSemaphoreEntered)
                {
                    _logger.LogWarning(string.Format("{0} : UpdateSemaphore.Wait timeout (({1}))", caller, 2 * waitInterval));
                }
            }

            return operationSemaphoreEntered;
        }
    }
}
