/*
 * Computes the delay before each next send attempt from the outcome of the previous one. After
 * each attempt the caller sets LastState, and sets QuickEvent when a prompt send is wanted, then
 * calls NextInterval. The very first call returns the first interval. After that, a success
 * returns the quick or normal interval and clears the error count. Each failure steps through the
 * retry table that QuickEvent selects, and falls back to the normal interval once that table is
 * used up. Reset restores the state the constructor sets.
 */
using System;

namespace Brirelor.Analytics
{
    public class TimeIntervalCalculator
    {
        private readonly int _firstT;
        private readonly int _normalT;
        private readonly int _quickT;
        /// <summary>
        /// Delays indexed by the number of consecutive failures so far; entries must not be
        /// negative, but zero is allowed.
        /// </summary>
        private readonly int[] _retryT;
        private readonly int[] _quickRetryT;
        /// <summary>
        /// True until the first NextInterval call, which then returns _firstT whatever the other
        /// state is.
        /// </summary>
        private bool _firstRun;
        private bool _lastState;
        private bool _quickEvent;
        private int _currentT;
        private int _nErr;
        private static int[] _errIntervals = { };

        /// <summary>
        /// Non-positive first, normal or quick intervals throw; retry arrays may be empty, in which
        /// case every failure returns the normal interval.
        /// </summary>
        public TimeIntervalCalculator(int firstT, int normalT, int quickT, int[] retryT, int[] quickRetryT)
        {
            if (firstT <= 0)
                throw new ArgumentException($"{firstT} is not a valid value for {nameof(firstT)}");
            if (normalT <= 0)
                throw new ArgumentException($"{normalT} is not a valid value for {nameof(normalT)}");
            if (quickT <= 0)
                throw new ArgumentException($"{quickT} is not a valid value for {nameof(quickT)}");
            _firstT = firstT;
            _quickT = quickT;
            _normalT = normalT;
            foreach (var item in quickRetryT)
            {
                if (item < 0)
                    throw new ArgumentException($"{item} is not a valid value for {nameof(quickRetryT)}");
            }
            foreach (var item in retryT)
            {
                if (item < 0)
                    throw new ArgumentException($"{item} is not a valid value for {nameof(retryT)}");
            }
            _quickRetryT = quickRetryT;
            _retryT = retryT;
            _firstRun = true;
            _lastState = true;
            _currentT = normalT;
            _quickEvent = false;
            _nErr = 0;
        }

        public void Reset()
        {
            _firstRun = true;
            _lastState = true;
            _currentT = _normalT;
            _quickEvent = false;
            _nErr = 0;
        }

        public bool QuickEvent
        {
            get { return _quickEvent; }
            set
            {
                if (_quickEvent == value)
                    return;

                _quickEvent = value;
            }
        }

        public bool LastState
        {
            get { return _lastState; }
            set
            {
                if (_lastState == value)
                    return;

                // Only a change to success clears the failure count and any pending quick request,
                // so the next failure starts again at the head of a retry table.
                if (value)
                {
                    _nErr = 0;
                    _quickEvent = false;
                }

                _lastState = value;
            }
        }

        public int NextInterval()
        {
            if (_firstRun)
            {
                _firstRun = false;
                return _firstT;
            }
            if (_lastState)
            {
                // A success consumes the quick request, so QuickEvent must be set again before the
                // next quick interval is returned.
                _currentT = _quickEvent ? _quickT : _normalT;
                _quickEvent = false;
                _nErr = 0;
                return _currentT;
            }
            int interval;
            if (_quickEvent)
            {
                // Example: with quickRetryT {1000, 5000}, the first two failures return 1000 and
                // then 5000; each later failure returns the normal interval and leaves _nErr at 2.
                if (_nErr >= _quickRetryT.Length)
                {
                    return _normalT;
                }

                interval = _quickRetryT[_nErr];
            }
            else
            {
                if (_nErr >= _retryT.Length)
                {
                    return _normalT;
                }

                interval = _retryT[_nErr];
            }

            _nErr++;
            return interval;
        }
    }


}
