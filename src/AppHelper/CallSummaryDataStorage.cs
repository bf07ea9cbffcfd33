using Brirelor.Models;
using LiteDB;
using System;

namespace Brirelor.AppHelper
{
    /// <summary>
    /// Call summary data storage.
    /// </summary>
    public class CallSummaryDataStorage : ICallSummaryDataStorage
    {
        /// <summary>
        /// Inits a new instance of the <see cref="CallSummaryDataStorage"/>.
        /// </summary>
        /// <param name="liteDB">LiteDB instance.</param>
        public CallSummaryDataStorage(IKLiteDB liteDB)
        {
            if (liteDB is null)
            {
                // A null database is rejected at once so later calls cannot fail on it.
                throw new ArgumentException(nameof(liteDB));
            }

            _liteDB = liteDB;
            _logger = LogWrapper.GetLogger("CallSummaryDataStorage");
        }

        /// <param name="userId">User Id.</param>
        /// <returns>Call call summary data.</returns>
        public CallSummaryData GetCallSummaryDataById(uint userId)
        {
            // Null is returned when no record matches or the lookup throws; errors are logged and
            // sent as warnings, never rethrown.
            CallSummaryData callSummaryData = null;

            try
            {
                callSummaryData = this._liteDB.GetCollection<CallSummaryData>().FindOne(x => x.UserId == userId);
            }
            catch (Exception ex)
            {
                var message = "Error on GetCallSummaryData";
                _logger.LogError(ex, message);
                SentryHelper.SendWarning(ex, message, _logger);
            }

            return callSummaryData;
        }

        /// <param name="callSummaryData">Call summary data.</param>
        /// <returns>Succeeded or not.</returns>
        public bool SetCallSummaryData(CallSummaryData callSummaryData)
        {
            try
            {
                var collection = this._liteDB.GetCollection<CallSummaryData>();

                // If the called user already exists, we should replace it with a new one:
                collection.DeleteMany(d => d.UserId == callSummaryData.UserId);
                collection.Insert(callSummaryData);
            }
            catch (Exception ex)
            {
                var message = "Error on SetCallSummaryData";
                _logger.LogError(ex, message);
                SentryHelper.SendWarning(ex, message, _logger);
                // Failures are reported through the return value rather than an exception.
                return false;
            }

            return true;
        }

        /// <summary>
        /// LiteDB instance.
        /// </summary>
        private IKLiteDB _liteDB;
        private readonly Common.Abstractions.ILogger _logger;
    }
}
