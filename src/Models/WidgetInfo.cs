/*
 * Holds widget state: whether the feature is available, whether the speaker toggle may be shown,
 * whether to open when a call starts, and whether the widget is currently open. Every setter
 * ignores unchanged values. Availability and open state raise their own events, ShowOnCallStart is
 * stored in application settings instead, and ShowSpeakerToggleAvailable neither raises an event
 * nor persists.
 */
using Brirelor.AppHelper;
using Brirelor.Properties;
using System;

namespace Brirelor.Models
{
    public class WidgetInfo : IWidgetInfo
    {
        private bool _featureAvailable;
        private bool _showSpeakerToggleAvailable;
        private bool _showOnCallStart;
        private bool _isOpened;

        public event EventHandler FeatureAvailabilityChanged;
        public event EventHandler IsOpenedChanged;

        /// <summary>
        /// Only ShowOnCallStart comes from saved settings; the other values start fixed, with the
        /// feature available and the widget closed.
        /// </summary>
        public WidgetInfo()
        {
            _featureAvailable = true;
            _showSpeakerToggleAvailable = false;
            _showOnCallStart = Settings.Default.ShowWidgetOnCallStart;
            _isOpened = false;
        }

        public bool FeatureAvailable
        {
            get => _featureAvailable;
            set
            {
                if (_featureAvailable != value)
                {
                    _featureAvailable = value;
                    FeatureAvailabilityChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool ShowSpeakerToggleAvailable
        {
            get => _showSpeakerToggleAvailable;
            set
            {
                if (_showSpeakerToggleAvailable != value)
                {
                    _showSpeakerToggleAvailable = value;
                }
            }
        }

        public bool ShowOnCallStart
        {
            get => _showOnCallStart;
            set
            {
                if (_showOnCallStart != value)
                {
                    _showOnCallStart = value;
                    Settings.Default.ShowWidgetOnCallStart = value;
                    // Calls the settings save helper with this property's name right after
                    // Settings.Default is updated.
                    AppConfigHelper.SettingsDefaultSave("ShowOnCallStart");
                }
            }
        }

        public bool IsOpened
        {
            get => _isOpened;
            set
            {
                if (_isOpened != value)
                {
                    _isOpened = value;
                    IsOpenedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
