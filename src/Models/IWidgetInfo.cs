/*
 * Holds the widget's feature flags and open state. Only FeatureAvailable and IsOpened have change
 * events declared here; the other two flags have none.
 */
using System;

namespace Brirelor.Models
{
    public interface IWidgetInfo
    {
        bool FeatureAvailable { get; set; }

        bool ShowSpeakerToggleAvailable { get; set; }

        bool ShowOnCallStart { get; set; }

        bool IsOpened { get; set; }

        event EventHandler FeatureAvailabilityChanged;

        event EventHandler IsOpenedChanged;
    }
}
