/*
 * Converts app enums into the string labels sent with analytics events, and tells whether a mute
 * or noise-cancellation switch came from one of a few listed sources. Each mapper builds a fresh
 * dictionary on every call and looks the value up with TryGetValue, so any enum value left out of
 * its table yields null rather than an exception. The methods hold no state and do not depend on
 * each other, so they can be called in any order.
 */
using System.Collections.Generic;
using Brirelor.Common;
using Brirelor.Models;
using Brirelor.Models.Notification;
using Brirelor.TestBrirelor;

namespace Brirelor.Analytics
{
    /// <summary>
    /// Callers of every mapper here must handle a null label, since no table is guaranteed to cover
    /// its whole enum.
    /// </summary>
    public static class AnalyticsHelper
    {
        /// <summary>
        /// Only the five listed error types get a label; any other TestNCErrorType value returns
        /// null until it gets an entry here.
        /// </summary>
        public static string? TestNCErrorToAnalyticsLabel(TestNCErrorType errorType)
        {
            return new Dictionary<TestNCErrorType, string>
            {
                {TestNCErrorType.Unknown, "unknown"},
                {TestNCErrorType.SPError, "sp_error"},
                {TestNCErrorType.MicInUse, "mic_in_use"},
                {TestNCErrorType.FailedToPlay, "failed_to_play"},
                {TestNCErrorType.Disconnected, "disconnected"},
            }.TryGetValue(errorType, out var val)
                   ?  val
                   : null;
        }

        /// <summary>
        /// True for the three sources Window, Widget and System; every other MuteSource value gives
        /// false.
        /// </summary>
        public static bool IsNCMuteSource(MuteSource muteSource)
        {
            return muteSource == MuteSource.Window || 
                   muteSource == MuteSource.Widget ||
                   muteSource == MuteSource.System;
        }
        
        /// <summary>
        /// Only Window and Widget give true; unlike the mute check, no third source is accepted.
        /// </summary>
        public static bool IsNCSwitchSource(NCSwitchSource switchSource)
        {
            return switchSource == NCSwitchSource.Window || 
                   switchSource == NCSwitchSource.Widget;
        }

        /// <summary>
        /// BrirelorIsOn and BrirelorIsOff are reported as call_started_with_mic_nc_on and
        /// call_started_with_mic_nc_off rather than by their enum names; HeadsetDeviceTypeChanged
        /// has a label here but no entry in the family table below.
        /// </summary>
        public static string? NotificationsTypeToAnalyticsLabel(NotificationType type)
        {
            return new Dictionary<NotificationType, string>
            {
                {NotificationType.Undefined, "undefined"},
                {NotificationType.BrirelorIsOn, "call_started_with_mic_nc_on"},
                {NotificationType.HeadsetDeviceTypeChanged, "headset_device_type_changed"},
                {NotificationType.BrirelorIsOff, "call_started_with_mic_nc_off"},
                {NotificationType.CallSummary, "call_summary"},
                {NotificationType.FreeMinutesExpired, "free_minutes_expired"},
                {NotificationType.FreeMinutesRenewed, "free_minutes_renewed"},
                {NotificationType.MicUsedOutsideBrirelor, "mic_used_outside_brirelor"},
                {NotificationType.MicUsedWithoutSpeaker, "mic_used_without_speaker"},
                {NotificationType.LatestCallSummary, "latest_call_summary"}
            }.TryGetValue(type, out var val)
                   ? val
                   : null;
        }
        
        /// <summary>
        /// BrirelorIsOn and BrirelorIsOff map to the same call_started labels as the
        /// NotificationType mapper; keep both tables in step when renaming a label.
        /// </summary>
        public static string? NotificationsFamilyTypeToAnalyticsLabel(NotificationsFamilyType familyType)
        {
            return new Dictionary<NotificationsFamilyType, string>
            {
                {NotificationsFamilyType.Undefined, "undefined"},
                {NotificationsFamilyType.BrirelorIsOn, "call_started_with_mic_nc_on"},
                {NotificationsFamilyType.BrirelorIsOff, "call_started_with_mic_nc_off"},
                {NotificationsFamilyType.CallSummary, "call_summary"},
                {NotificationsFamilyType.FreeMinutesExpired, "free_minutes_expired"},
                {NotificationsFamilyType.FreeMinutesRenewed, "free_minutes_renewed"},
                {NotificationsFamilyType.MicUsedOutsideBrirelor, "mic_used_outside_brirelor"},
                {NotificationsFamilyType.MicUsedWithoutSpeaker, "mic_used_without_speaker"},
                {NotificationsFamilyType.LatestCallSummary, "latest_call_summary"}
            }.TryGetValue(familyType, out var val)
                   ? val
                   : null;
        }

        /// <summary>
        /// OtherNotification becomes other_notification and the rest follow the same snake_case
        /// pattern; origins without an entry give null.
        /// </summary>
        public static string? FinishNotificationOriginToAnalyticsLabel(FinishedNotificationOrigin origin)
        {
            return new Dictionary<FinishedNotificationOrigin, string>
            {
                {FinishedNotificationOrigin.Error, "error"},
                {FinishedNotificationOrigin.Window, "window"},
                {FinishedNotificationOrigin.Timeout, "timeout"},
                {FinishedNotificationOrigin.DontShow, "dont_show"},
                {FinishedNotificationOrigin.AppOpen, "app_open"},
                {FinishedNotificationOrigin.Skipped, "skipped"},
                {FinishedNotificationOrigin.Logout, "logout"},
                {FinishedNotificationOrigin.OtherNotification, "other_notification"}
            }.TryGetValue(origin, out var val)
                   ? val
                   : null;
        }

        /// <summary>
        /// Off is reported as always_off, not off; Auto maps to auto and any other state to null.
        /// </summary>
        public static string? HeadsetVcStateToAnalyticsLabel(HeadsetVcState headsetVcState)
        {
            return new Dictionary<HeadsetVcState, string>
            {
                {HeadsetVcState.Auto, "auto"},
                {HeadsetVcState.Off, "always_off"}
            }.TryGetValue(headsetVcState, out var val)
                   ? val
                   : null;
        }

        /// <summary>
        /// ThreeDotMenu maps to menu here and in MenuItemClickSourceToAnalyticsLabel, so both
        /// events share that label for the same menu.
        /// </summary>
        public static string? OpenPreferencesSourceToAnalyticsLabel(PreferencesOpenSource source)
        {
            return new Dictionary<PreferencesOpenSource, string>
            {
                {PreferencesOpenSource.ThreeDotMenu, "menu"},
                {PreferencesOpenSource.RightClickMenu, "right_click_menu"},
                {PreferencesOpenSource.EcoIcon, "eco_icon"},
                {PreferencesOpenSource.BvcDefaultIcon, "bvc_default_icon"},
                {PreferencesOpenSource.BvcSuccessIcon, "bvc_success_icon"},
                {PreferencesOpenSource.BvcQuestionmarkIcon, "bvc_questionmark_icon"},
                {PreferencesOpenSource.BvcWarningIcon, "bvc_warning_icon"},
                {PreferencesOpenSource.BrirelorIsOnNotification, "brirelor_is_on_notification"}
            }.TryGetValue(source, out var val)
                   ? val
                   : null;
        }

        /// <summary>
        /// Only the two menu sources are mapped; any other value gives null.
        /// </summary>
        public static string? MenuItemClickSourceToAnalyticsLabel(MenuItemClickSource source)
        {
            return new Dictionary<MenuItemClickSource, string>
            {
                {MenuItemClickSource.ThreeDotMenu, "menu"},
                {MenuItemClickSource.RightClickMenu, "right_click_menu"}
            }.TryGetValue(source, out var val)
                   ? val
                   : null;
        }

        /// <summary>
        /// Each of the four listed origins maps to its snake_case name, for example CheckForUpdate
        /// to check_for_update; others give null.
        /// </summary>
        public static string? OpenUpdateOriginToAnalyticsLabel(OpenUpdateOrigin origin)
        {
            return new Dictionary<OpenUpdateOrigin, string>
            {
                {OpenUpdateOrigin.Manual, "manual"},
                {OpenUpdateOrigin.CheckForUpdate, "check_for_update"},
                {OpenUpdateOrigin.CallEnd, "call_end"},
                {OpenUpdateOrigin.Scheduled, "scheduled"}
            }.TryGetValue(origin, out var val)
                   ? val
                   : null;
        }

        /// <summary>
        /// Seven closing origins are mapped, for example SkipThisVersion to skip_this_version; an
        /// unlisted origin gives null.
        /// </summary>
        public static string? CloseUpdateOriginToAnalyticsLabel(CloseUpdateOrigin origin)
        {
            return new Dictionary<CloseUpdateOrigin, string>
            {
                {CloseUpdateOrigin.Exit, "exit"},
                {CloseUpdateOrigin.RemindMeLater, "remind_me_later"},
                {CloseUpdateOrigin.Install, "install"},
                {CloseUpdateOrigin.SkipThisVersion, "skip_this_version"},
                {CloseUpdateOrigin.NewVersion, "new_version"},
                {CloseUpdateOrigin.SignOut, "sign_out"},
                {CloseUpdateOrigin.UpdateFromApp, "update_from_app"}
            }.TryGetValue(origin, out var val)
                   ? val
                   : null;
        }

        /// <summary>
        /// Two request sources are mapped; any other value gives null.
        /// </summary>
        public static string? GetDebugLogsSourceToAnalyticsLabel(GetDebugLogsSource source)
        {
            return new Dictionary<GetDebugLogsSource, string>
            {
                {GetDebugLogsSource.ReportWindow, "report_window"},
                {GetDebugLogsSource.Menu, "menu"}
            }.TryGetValue(source, out var val)
                   ? val
                   : null;
        }
        
        /// <summary>
        /// Takes a nullable type so callers can pass an unset mapping straight through and get null
        /// back.
        /// </summary>
        public static string? MicVolumeMappingTypeToAnalyticsLabel(MicVolumeMappingType? type)
        {
            // The dictionary below is keyed by the nullable type and Dictionary throws on a null
            // key, so an unset value has to return here before the lookup.
            if (!type.HasValue)
            {
                return null;
            }
                    
            // Unlike the other tables, these labels are capitalized: OptimalLevel is sent as
            // Enabled and Manual as Disabled.
            return new Dictionary<MicVolumeMappingType?, string>
                   {
                       {MicVolumeMappingType.OptimalLevel, "Enabled"},
                       {MicVolumeMappingType.Manual, "Disabled"}
                   }.TryGetValue(type, out var val)
                               ? val
                               : null;
        }
    }
}
