/*
 * Resolves the analytics service from the shared DryIoc container on every read, and the traffic
 * events manager only when one is registered; also holds a settable stream activity threshold of
 * five seconds.
 */
#nullable enable

using System;
using Brirelor.AppHelper;
using Shared.Analytics;
using Shared.Helpers;
using DryIoc;
using Brirelor.BackEnd;
using Brirelor.Models;
using Brirelor.Services;
using LiteDB;
using static Shared.Helpers.EnvHelper;
using Brirelor.Common;
using Brirelor.Common.Abstractions;

namespace Brirelor.Analytics
{
    public sealed class AnalyticsFactory
    {
        public static IBrirelorAnalytics Instance => ServiceContainer.Instance.Resolve<IBrirelorAnalytics>();

        public static TimeSpan StreamActivityThreshold = TimeSpan.FromSeconds(5);
        
        /// <summary>
        /// Callers get null rather than a resolve error when nothing of this type is registered.
        /// </summary>
        public static TrafficEventsManager? TrafficEventsManager =>
            ServiceContainer.Instance.IsRegistered<TrafficEventsManager>()
                ? ServiceContainer.Instance.Resolve<TrafficEventsManager>()
                : null;
    }
}
