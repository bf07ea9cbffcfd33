using System;
using System.Timers;

namespace Brirelor.AppHelper
{
    public class TimerHelperElapsedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A timer that knows the time left to its next elapse. Setting <see cref="Interval"/> arms it
    /// again, also after a one-shot (AutoReset false) run has elapsed.
    /// </summary>
    public class TimerHelper : IDisposable
    {
        private readonly Timer _timer;
        private DateTime _dueTime;
        private bool _started;

        public event EventHandler<TimerHelperElapsedEventArgs> Elapsed;

        public TimerHelper()
        {
            _timer = new Timer();
            _timer.Elapsed += OnElapsed;
        }

        public TimerHelper(int intervalMs) : this()
        {
            _timer.Interval = intervalMs;
        }

        /// <summary>
        /// Interval in milliseconds.
        /// </summary>
        public double Interval
        {
            get => _timer.Interval;
            set
            {
                _timer.Stop();
                _timer.Interval = value;
                if (_started)
                {
                    Start();
                }
            }
        }

        public bool AutoReset
        {
            get => _timer.AutoReset;
            set => _timer.AutoReset = value;
        }

        /// <summary>
        /// Milliseconds left to the next elapse; 0 when the timer does not run.
        /// </summary>
        public double Remaining => _started && _timer.Enabled ? Math.Max(0, (_dueTime - DateTime.UtcNow).TotalMilliseconds) : 0;

        public void Start()
        {
            _started = true;
            _dueTime = DateTime.UtcNow.AddMilliseconds(_timer.Interval);
            _timer.Start();
        }

        public void Stop()
        {
            _started = false;
            _timer.Stop();
        }

        private void OnElapsed(object sender, ElapsedEventArgs e)
        {
            if (_timer.AutoReset)
            {
                _dueTime = DateTime.UtcNow.AddMilliseconds(_timer.Interval);
            }
            Elapsed?.Invoke(this, new TimerHelperElapsedEventArgs());
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
