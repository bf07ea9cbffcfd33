using AlveLia;
using System;

namespace Brirelor.TestBrirelor
{
    /// <summary>
    /// A peak meter: collects samples and, after every <see cref="NotificationCount"/> of them,
    /// raises <see cref="MaximumCalculated"/> with the lowest and highest sample of that block, then
    /// starts a new block.
    /// </summary>
    public class SampleAggregator
    {
        private float _maxValue;
        private float _minValue;
        private int _count;

        public event EventHandler<MaxSampleEventArgs> MaximumCalculated;

        /// <summary>
        /// Samples per notification; 0 (the default) raises nothing.
        /// </summary>
        public int NotificationCount { get; set; }

        public void Add(float value)
        {
            _maxValue = Math.Max(_maxValue, value);
            _minValue = Math.Min(_minValue, value);
            _count++;
            if (NotificationCount > 0 && _count >= NotificationCount)
            {
                MaximumCalculated?.Invoke(this, new MaxSampleEventArgs(_minValue, _maxValue));
                Reset();
            }
        }

        private void Reset()
        {
            _count = 0;
            _maxValue = _minValue = 0;
        }
    }
}
