using Brirelor.AppHelper;
using Brirelor.Models;

namespace Brirelor.BackEnd
{
    /// <summary>
    /// Mapping from account settings to a forced-default decision: true forces the device as
    /// default, false never does, and null leaves the choice open.
    /// </summary>
    public static class UserProfileInfoExtensions
    {
        /// <summary>
        /// Gets the user's default device enforcement settings for either the speaker or microphone.
        /// </summary>
        /// <param name="userProfileInfo">The user profile information containing device enforcement settings.</param>
        /// <param name="kind">The type of audio device (Speaker or Microphone) to get settings for.</param>
        /// <returns>
        /// Returns true, false, or null if:
        /// - null: State is "none"
        /// - true: State is "always"
        /// - false: State is "never"
        /// 
        /// Default behavior when no settings exist or the state is not recognized:
        /// - For Speaker (kind == Speaker): Returns false
        /// - For any other kind: Returns null
        /// </returns>
        public static bool? GetDefaultDeviceEnforcement(this UserProfileInfo userProfileInfo, AudioDeviceKind kind)
        {
            string state = null;

            if (kind == AudioDeviceKind.Speaker)
            {
                // The speaker reads from nc_in and the microphone from nc_out. A missing link
                // anywhere on the path counts as no setting.
                state = userProfileInfo?.settings?.nc_in?.brirelor_speaker_as_default?.state;
                if (state == null)
                {
                    return false;
                }
            }
            else
            {
                state = userProfileInfo?.settings?.nc_out?.brirelor_mic_as_default?.state;
                if (state == null)
                {
                    return null;
                }
            }

            // The comparisons are exact and case-sensitive, so "Always" or " always" count as
            // unrecognised and fall through to the per-kind defaults.
            if (state == "always")
            {
                return true;
            }
            if (state == "never")
            {
                return false;
            }
            if (state == "none")
            {
                return null;
            }

            // Default values when the state is not recognized
            if (kind == AudioDeviceKind.Speaker)
            {
                // An unrecognised speaker state never forces the speaker on.
                return false;
            }
            if (kind == AudioDeviceKind.Microphone)
            {
                return null;
            }

            return null;
        }
    }
}
