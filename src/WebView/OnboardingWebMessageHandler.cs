/*
 * Handles messages from the onboarding page. It uses the same subscribe whitelist pattern as the
 * notification handler, without the mouse and readiness actions, and injects no listeners.
 */
using System.Collections.Generic;
using Brirelor.Common.Abstractions;

namespace Brirelor.WebView
{
    public class OnboardingWebMessageHandler : BaseWebViewMessageHandler
    {
        private ILogger _logger = Brirelor.AppHelper.LogWrapper.GetLogger(nameof(OnboardingWebMessageHandler));

        private static List<string> SupportedActions = new List<string>
        {
            SubscribeCloseEvent,
            SubscribeMicNCState,
            SubscribeSpeakerNCState,
            SubscribeMicCallStart,
            SubscribeSpeakerCallStart,
            SubscribeMicCallEnd,
            SubscribeSpeakerCallEnd,
            DoCloseWindow,
            DoHideWindow,
            DoOpenTestNC,
            DoShowWidget,
            DoOpenPreferences,
            DoOpenBrirelorApp,
            DoSetData,
            GetData
        };

        /// <summary>
        /// Empty, so nothing calls internal.readyStateComplete unless the page does so itself, and
        /// ReadyStateCompleted is not raised otherwise.
        /// </summary>
        private static List<string> EventListeners = new List<string>
        {
        };

        public OnboardingWebMessageHandler(Microsoft.Web.WebView2.Wpf.WebView2 webView, string dataToInject) : base(webView, dataToInject, SupportedActions, EventListeners)
        {
        }

        /// <summary>
        /// An action outside the list, such as mouseenter or ready_state_complete, is logged and
        /// dropped before the base dispatcher sees it.
        /// </summary>
        [WebViewFunction]
        public void subscribe(string action, string callback, string data)
        {
            if (!SupportedActions.Contains(action))
            {
                _logger.LogWarning($"Unsupported action: {action}");

                return;
            }

            base.subscribe(action, callback, data);
        }
    }
}
