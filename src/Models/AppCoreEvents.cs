/*
 * Defines two kinds of event argument: an onboarding result with a success flag and content text,
 * and an app core error that carries only its error code.
 */
using System;

namespace Brirelor.Models
{
    public class OnboardingInfoEventArgs : EventArgs
    {
        public OnboardingInfoEventArgs(bool success, string content)
        {
            Success = success;
            Content = content;
        }

        public bool Success { get; private set; }

        public string Content { get; private set; }
    }

    public class AppCoreErrorEventArgs : ActionResultArgs
    {
        public AppCoreErrorCode ErrorCode { get; private set; }

        public AppCoreErrorEventArgs(AppCoreErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }
    }
}
