/*
 * Each public method makes a new event with an object initializer, so every call returns its own
 * event with only the fields that method sets. Enum arguments go through Label, and booleans go
 * through OnOff for text fields or Flag for value fields. Both call summary builders start from
 * CallStats, which fills the shared duration, noise, talk-time and device-count fields; each
 * builder then adds fields of its own. The microphone-only builder also adds a JSON summary of
 * noise categories and SNR.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Shared.Analytics.Models;

namespace Shared.Analytics
{
    /// <summary>
    /// Builds the analytics events that the program reports. Each event has a snake_case name and
    /// carries its arguments in the label fields (text), the large label fields (JSON or long text)
    /// and the value fields (numbers; a flag is 1 or 0). The server stores events by name, so the
    /// names and the field of each argument stay as they are.
    /// </summary>
    public static class AnalyticEventComposer
    {
        #region Menu and pages

        /// <summary>
        /// Click events carry only their name; no label or value field is set.
        /// </summary>
        public static AnalyticEvent2 AboutEvent() => new AnalyticEvent2("about");

        public static AnalyticEvent2 ChatEvent() => new AnalyticEvent2("chat");

        public static AnalyticEvent2 TryAgainEvent() => new AnalyticEvent2("try_again");

        public static AnalyticEvent2 ShareBrirelorEvent() => new AnalyticEvent2("share_brirelor");

        /// <summary>
        /// The source goes through Label, so the enum member name is sent lowercased.
        /// </summary>
        public static AnalyticEvent2 LatestCallSummaryEvent(LatestCallSummarySource source) =>
            new AnalyticEvent2("latest_call_summary") { label1 = Label(source) };

        /// <summary>
        /// The origin is lowercased by Label, the same way as the other enum sources.
        /// </summary>
        public static AnalyticEvent2 SigninAttemptEvent(SigninOrigin origin) =>
            new AnalyticEvent2("signin_attempt") { label1 = Label(origin) };

        #endregion

        #region Updates

        public static AnalyticEvent2 UpdateFromAppEvent() => new AnalyticEvent2("update_from_app");

        /// <summary>
        /// version is null when the update has no version.
        /// </summary>
        public static AnalyticEvent2 UpdateClosedEvent(string version, string openLabel, string closeLabel, UpdateData data) =>
            new AnalyticEvent2("update_closed")
            {
                label1 = version,
                label2 = openLabel,
                label3 = closeLabel,
                label4 = data.strategy,
                value1 = Flag(data.popup_available),
                value2 = (int)data.remind_count,
                value3 = (int)data.reminded_count
            };

        /// <summary>
        /// stage names the step that failed, e.g. "Download" or "file_not_found".
        /// </summary>
        public static AnalyticEvent2 UpdateErrorEvent(string pkgFileName, string stage, string details) =>
            new AnalyticEvent2("update_error") { label1 = pkgFileName, label2 = stage, large_label1 = details };

        #endregion

        #region Headset voice cancellation

        /// <summary>
        /// The source is lowercased in label1, and showCount goes unchanged into value1.
        /// </summary>
        public static AnalyticEvent2 HeadsetVcDiscoveryBannerDismissedEvent(HeadsetVcDiscoveryBannerDismissedSource source, int showCount) =>
            new AnalyticEvent2("headset_vc_discovery_banner_dismissed") { label1 = Label(source), value1 = showCount };

        public static AnalyticEvent2 HeadsetVcLearnMoreClickEvent(HeadsetVcLearnMoreClickSource source) =>
            new AnalyticEvent2("headset_vc_learn_more_click") { label1 = Label(source) };

        /// <summary>
        /// The device name is sent as given, not lowercased; the switch state becomes "on" or "off"
        /// in label2.
        /// </summary>
        public static AnalyticEvent2 HeadsetVcActivateDevice(string deviceName, bool on) =>
            new AnalyticEvent2("headset_vc_activate_device") { label1 = deviceName, label2 = OnOff(on) };

        #endregion

        #region Preferences

        public static AnalyticEvent2 PerformanceModeLearnMoreClickEvent() => new AnalyticEvent2("performance_mode_learn_more_click");

        public static AnalyticEvent2 LockMicLearnMoreClickEvent() => new AnalyticEvent2("lock_mic_learn_more_click");

        /// <summary>
        /// Unlike the enum-based events, these put the caller's string unchanged into label1, so
        /// its exact spelling is what gets stored.
        /// </summary>
        public static AnalyticEvent2 PreferencesLockMicLevel(string label) =>
            new AnalyticEvent2("preferences_lock_mic_level") { label1 = label };

        public static AnalyticEvent2 PreferencesVcState(string label) =>
            new AnalyticEvent2("preferences_vc_state") { label1 = label };

        public static AnalyticEvent2 PreferencesNoiseRemovalMode(string mode) =>
            new AnalyticEvent2("preferences_noise_removal_mode") { label1 = mode };

        /// <summary>
        /// source is "user" or "admin".
        /// </summary>
        public static AnalyticEvent2 PreferencesUltrasound(bool on, string source) =>
            new AnalyticEvent2("preferences_ultrasound") { label1 = OnOff(on), label2 = source };

        /// <summary>
        /// Switch states are sent as the text "on" or "off" in a label, not as a 1 or 0 value.
        /// </summary>
        public static AnalyticEvent2 PreferencesWidgetAutoStart(bool on) =>
            new AnalyticEvent2("preferences_widget_auto_start") { label1 = OnOff(on) };

        public static AnalyticEvent2 PreferencesEchoCancellation(bool on) =>
            new AnalyticEvent2("preferences_echo_cancellation") { label1 = OnOff(on) };

        /// <summary>
        /// The family label is passed through unchanged, and the section's state follows in label2.
        /// </summary>
        public static AnalyticEvent2 PreferencesNotificationsSection(string familyLabel, bool on) =>
            new AnalyticEvent2("preferences_notifications_section") { label1 = familyLabel, label2 = OnOff(on) };

        #endregion

        #region Devices, streams and calls

        /// <summary>
        /// micJson and speakersJson are the serialized device descriptions.
        /// </summary>
        public static AnalyticEvent2 MicDeviceStats(string streamId, string micJson, string speakersJson, string detail) =>
            new AnalyticEvent2("mic_device_stats")
            {
                label1 = streamId,
                label2 = detail,
                large_label1 = micJson,
                large_label2 = speakersJson
            };

        /// <summary>
        /// Named <see cref="AnalyticEventTokens.ANALYTIC_EVENT_MIC_STREAM_INFO"/> or
        /// <see cref="AnalyticEventTokens.ANALYTIC_EVENT_SPEAKER_STREAM_INFO"/>; the analytics manager
        /// sends these sooner.
        /// </summary>
        public static AnalyticEvent2 StreamInfoEvent(bool isSpeaker, string deviceName, int durationSec, int clnDur, int samplesPerSec,
                                                     string wfex, string streamId, string modelSelStrategy, string lastStats, int dr, int diffSM) =>
            new AnalyticEvent2(isSpeaker
                                   ? AnalyticEventTokens.ANALYTIC_EVENT_SPEAKER_STREAM_INFO
                                   : AnalyticEventTokens.ANALYTIC_EVENT_MIC_STREAM_INFO)
            {
                label1 = deviceName,
                label2 = streamId,
                label3 = wfex,
                label4 = modelSelStrategy,
                large_label1 = lastStats,
                value1 = durationSec,
                value2 = clnDur,
                value3 = samplesPerSec,
                value4 = dr,
                value5 = diffSM
            };

        /// <summary>
        /// The microphone's call summary ("mic_call_stats").
        /// </summary>
        public static AnalyticEvent2 CallStatsEvent(bool keepStreamId, string exeName, string streamId, NoiseStats noiseStats,
                                                    List<DeviceInfo> deviceInfoList, List<ModelInfo> modelInfoList, TalkTimeData talkTimeData,
                                                    NoiseStats ncNoiseStats, int duration, int ncDuration, int muteDuration, bool sendFirstCall,
                                                    DeviceListInfo deviceCountInfo, List<NoiseCategoryData> noiseCategoryList, Dictionary<int, int> snrStats)
        {
            // Always named "mic_call_stats", whatever the other arguments are.
            var analyticEvent = CallStats("mic_call_stats", exeName, streamId, noiseStats, deviceInfoList, modelInfoList, talkTimeData,
                                          ncNoiseStats, duration, ncDuration, deviceCountInfo);
            // value3, value4 and value20 lie outside the fields CallStats fills, so nothing shared
            // is overwritten. A field added here must also stay clear of value1, value2 and value7
            // to value19.
            analyticEvent.value3 = muteDuration;
            // Flags go through Flag: true becomes 1 and false becomes 0.
            analyticEvent.value4 = Flag(sendFirstCall);
            analyticEvent.value20 = Flag(keepStreamId);
            // Json.NET writes the anonymous type as {"noise_categories":[...],"snr":{...}}.
            // Dictionary keys become strings, so snrStats {5: 12} is sent as "snr":{"5":12}, and a
            // null list or dictionary is written as null.
            analyticEvent.large_label2 = JsonConvert.SerializeObject(new { noise_categories = noiseCategoryList, snr = snrStats });
            return analyticEvent;
        }

        /// <summary>
        /// The call summary of one direction: "speaker_call_stats" or "mic_call_stats".
        /// </summary>
        public static AnalyticEvent2 CallStatsEvent(bool isSpeaker, string exeName, string streamId, NoiseStats noiseStats,
                                                    List<DeviceInfo> deviceInfoList, List<ModelInfo> modelInfoList, TalkTimeData talkTimeData,
                                                    NoiseStats ncNoiseStats, int callDurationSec, int ncDurationSeconds, int numOfSteps,
                                                    bool multiCollectors, DeviceListInfo deviceListInfo)
        {
            // isSpeaker picks the name, so this overload can report either direction.
            var analyticEvent = CallStats(isSpeaker ? "speaker_call_stats" : "mic_call_stats", exeName, streamId, noiseStats, deviceInfoList,
                                          modelInfoList, talkTimeData, ncNoiseStats, callDurationSec, ncDurationSeconds, deviceListInfo);
            // A "mic_call_stats" event built by this overload has value5 and value6 but no value3,
            // value4, value20 or large_label2, the reverse of the other overload. The server
            // therefore sees different fields under the same name depending on which overload was
            // called.
            analyticEvent.value5 = numOfSteps;
            analyticEvent.value6 = Flag(multiCollectors);
            return analyticEvent;
        }

        /// <summary>
        /// Fields common to both call summaries: value1/value2 durations, value7-value10 detected and
        /// value11-value14 removed noise (none, low, medium, high), value15/value16 talk time,
        /// value17-value19 device counts, large_label1 the devices and models used. A null part
        /// leaves its fields 0.
        /// </summary>
        private static AnalyticEventLarge CallStats(string name, string exeName, string streamId, NoiseStats noiseStats,
                                                    List<DeviceInfo> deviceInfoList, List<ModelInfo> modelInfoList, TalkTimeData talkTimeData,
                                                    NoiseStats ncNoiseStats, int duration, int ncDuration, DeviceListInfo deviceCountInfo)
        {
            // Each ?. with ?? 0 keeps a missing part from throwing: a null noiseStats gives 0 in
            // value7 to value10. value16 is 1 only when talkTimeData exists and its
            // tt_availability is true. large_label1 is always JSON, e.g.
            // {"devices":null,"models":[...]} when the device list is null.
            return new AnalyticEventLarge(name)
            {
                label1 = exeName,
                label2 = streamId,
                large_label1 = JsonConvert.SerializeObject(new { devices = deviceInfoList, models = modelInfoList }),
                value1 = duration,
                value2 = ncDuration,
                value7 = noiseStats?.none ?? 0,
                value8 = noiseStats?.low ?? 0,
                value9 = noiseStats?.medium ?? 0,
                value10 = noiseStats?.high ?? 0,
                value11 = ncNoiseStats?.none ?? 0,
                value12 = ncNoiseStats?.low ?? 0,
                value13 = ncNoiseStats?.medium ?? 0,
                value14 = ncNoiseStats?.high ?? 0,
                value15 = talkTimeData?.duration ?? 0,
                value16 = Flag(talkTimeData?.tt_availability == true),
                value17 = deviceCountInfo?.device_count ?? 0,
                value18 = deviceCountInfo?.bvc_compatible ?? 0,
                value19 = deviceCountInfo?.bvc_enabled ?? 0
            };
        }

        #endregion

        #region Analytics

        /// <summary>
        /// count events named eventName were dropped from the cache.
        /// </summary>
        public static AnalyticEvent2 DroppedEvent(string eventName, int count) =>
            new AnalyticEvent2("dropped_event") { label1 = eventName, value1 = count };

        #endregion

        /// <summary>
        /// ToString gives the member name, which is lowercased with no separators added, so a
        /// member FromMenu would be sent as "frommenu". Renaming a member changes the label the
        /// server stores.
        /// </summary>
        private static string Label<T>(T source) where T : struct => source.ToString().ToLowerInvariant();

        /// <summary>
        /// The text used for every switch state placed in a label field.
        /// </summary>
        private static string OnOff(bool on) => on ? "on" : "off";

        /// <summary>
        /// Turns a boolean into 1 or 0 for the numeric value fields.
        /// </summary>
        private static int Flag(bool value) => value ? 1 : 0;
    }
}
