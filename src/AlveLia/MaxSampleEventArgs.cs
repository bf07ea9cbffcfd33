/*
 * Carries one pair of minimum and maximum sample values as event data; both are set once in the
 * constructor and are read-only to other code.
 */
using System;
using System.Diagnostics;

namespace AlveLia
{
    public class MaxSampleEventArgs : EventArgs
    {
        [DebuggerStepThrough]
        public MaxSampleEventArgs(float minValue, float maxValue)
        {
            MaxSample = maxValue;
            MinSample = minValue;
        }
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        public float MaxSample { get; private set; }
        public float MinSample { get; private set; }
        // ReSharper restore UnusedAutoPropertyAccessor.Global
    }
}
