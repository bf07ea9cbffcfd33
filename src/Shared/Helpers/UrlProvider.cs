using System;

namespace Shared.Helpers
{
    /// <summary>
    /// Addresses of the web pages that the program opens.
    /// </summary>
    public static class UrlProvider
    {
        private const string Site = "https://www.vendor.example";

        public static string GetPrivacyPolicyUrl => $"{Site}/privacy-policy/";

        public static string GetTermsOfUseUrl => $"{Site}/terms-of-use/";

        public static string GetHeadsetVcLearnMoreUrl => $"{Site}/headset-voice-cancellation/";

        public static string GetMicVolumeMappingLearnMoreUrl => $"{Site}/mic-volume-mapping/";

        public static string GetPNCLearnMoreUrl => $"{Site}/background-voice-removal/";

        public static string GetProPlanBannerUrl(string group, string resName, string jwt) =>
            $"{Site}/{Uri.EscapeDataString(group)}/{Uri.EscapeDataString(resName ?? string.Empty)}?token={Uri.EscapeDataString(jwt ?? string.Empty)}";

        public static string GetVoiceQualityLearnMoreUrl(string section, string cultureName) =>
            $"{Site}/{cultureName}/voice-quality/#{section}";

        /// <summary>
        /// An endpoint of the back-end API (relative to ServerInfoLoader.BrirelorSDKInfo.url), not a page.
        /// </summary>
        public static string GetBoostFreeMinutesUrl(string cultureName) =>
            $"/boost-free-minutes-url?culture={Uri.EscapeDataString(cultureName ?? string.Empty)}";
    }
}
