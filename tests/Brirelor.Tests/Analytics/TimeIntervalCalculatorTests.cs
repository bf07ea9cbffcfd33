/*
 * Checks the order of send intervals that TimeIntervalCalculator hands out. Each test calls
 * NextInterval in sequence and sets LastState or QuickEvent between calls, because each answer
 * depends on that state and on the calls before it.
 */
using Brirelor.Analytics;
using System;
using Xunit;

namespace Brirelor.Tests.Analytics
{
    /// <summary>
    /// The analytics send schedule: first, normal, quick and retry intervals.
    /// </summary>
    public class TimeIntervalCalculatorTests
    {
        /// <summary>
        /// The tests read the arguments in this order: first interval 1, normal 60, quick 10, retry
        /// table 5, 15, 30, and quick retry table 2, 4.
        /// </summary>
        private static TimeIntervalCalculator Create() =>
            new TimeIntervalCalculator(1, 60, 10, new[] { 5, 15, 30 }, new[] { 2, 4 });

        [Fact]
        public void Schedule_GoesFirstThenNormalThenQuickOnce()
        {
            var calculator = Create();

            Assert.Equal(1, calculator.NextInterval());
            Assert.Equal(60, calculator.NextInterval());
            // The quick interval comes once; the call after it gets the normal 60 again.
            calculator.QuickEvent = true;
            Assert.Equal(10, calculator.NextInterval());
            Assert.Equal(60, calculator.NextInterval());
        }

        [Fact]
        public void Failures_WalkTheRetryTableThenFallBackToNormal_AndSuccessStartsOver()
        {
            var calculator = Create();
            // The first interval is used up, so the failures below follow the normal schedule.
            calculator.NextInterval();

            calculator.LastState = false;
            // Three failures walk the retry table in order. Once it runs out, further failures get
            // the normal 60.
            Assert.Equal(new[] { 5, 15, 30, 60, 60 },
                new[] { calculator.NextInterval(), calculator.NextInterval(), calculator.NextInterval(), calculator.NextInterval(), calculator.NextInterval() });

            // One success gives 60 and restarts the table, so the next failure gets 5 again.
            calculator.LastState = true;
            Assert.Equal(60, calculator.NextInterval());
            calculator.LastState = false;
            Assert.Equal(5, calculator.NextInterval());
        }

        [Fact]
        public void QuickFailures_UseTheQuickRetryTable()
        {
            var calculator = Create();
            calculator.NextInterval();

            calculator.LastState = false;
            calculator.QuickEvent = true;
            // A failure after a quick event walks the quick retry table, 2 then 4, and then falls
            // back to 60.
            Assert.Equal(2, calculator.NextInterval());
            Assert.Equal(4, calculator.NextInterval());
            Assert.Equal(60, calculator.NextInterval());
        }

        [Fact]
        public void Reset_GivesTheFirstIntervalAgain()
        {
            var calculator = Create();
            calculator.NextInterval();
            calculator.LastState = false;
            calculator.NextInterval();

            // After a failure, Reset brings back the first interval of 1 and then the normal 60.
            calculator.Reset();

            Assert.Equal(1, calculator.NextInterval());
            Assert.Equal(60, calculator.NextInterval());
        }

        [Fact]
        public void InvalidIntervals_AreRejected()
        {
            // A zero first interval and a negative retry value both throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new TimeIntervalCalculator(0, 60, 10, new int[0], new int[0]));
            Assert.Throws<ArgumentException>(() => new TimeIntervalCalculator(1, 60, 10, new[] { -1 }, new int[0]));
        }
    }
}
