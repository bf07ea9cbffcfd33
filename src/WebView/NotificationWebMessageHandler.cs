/*
 * Handles messages from the notification page. It puts a whitelist check in front of the base
 * subscribe and injects listeners that report mouse entry, mouse exit and paint readiness. These
 * reports reach the base mouse events and ReadyStateCompleted through the internal functions
 * below.
 */
using System;
using System.Collections.Generic;
using Brirelor.Common.Abstractions;

namespace Brirelor.WebView
{
    public class NotificationWebMessageHandler :  BaseWebViewMessageHandler
    {
        /// <summary>
        /// Listed as supported actions for the page; the mouse events themselves arrive through the
        /// internal functions, not through subscribe.
        /// </summary>
        private const string MouseEnter = "mouseenter";
        private const string MouseLeave = "mouseleave";

        private ILogger _logger = Brirelor.AppHelper.LogWrapper.GetLogger(nameof(NotificationWebMessageHandler));

        /// <summary>
        /// Whitelist checked before the base subscribe; it also becomes brirelorApp.actions in the
        /// page.
        /// </summary>
        private static List<string> SupportedActions = new List<string>
        {
            MouseEnter,
            MouseLeave,
            ReadyStateComplete,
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
        /// Screen coordinates are sent so that the page's call carries two arguments.
        /// </summary>
        private const string MouseEnterEventListener = @"
document.addEventListener('mouseenter', function (event)
{
    internal.mouseEnter(event.screenX, event.screenY);
});
";

        private const string MouseLeaveEventListener = @"
document.addEventListener('mouseleave', function (event)
{
    internal.mouseLeave(event.screenX, event.screenY);
});
";

        /// <summary>
        /// Appended to the page script in this order, after window.brirelorApp is defined.
        /// </summary>
        private static List<string> EventListeners = new List<string>
        {
            MouseEnterEventListener,
            MouseLeaveEventListener,
            ReadyStateEventListener
        };

		public NotificationWebMessageHandler(Microsoft.Web.WebView2.Wpf.WebView2 webView, string
            dataToInject) :base(webView, dataToInject, SupportedActions, EventListeners)
        {
        }

        /// <summary>
        /// Rejected actions are only logged, and the page receives no reply.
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

        /// <summary>
        /// x and y are unused, but both parameters must stay because ProcessWebMessage drops calls
        /// whose argument count differs from the parameter count.
        /// </summary>
        [WebViewInternalFunction]
        public void mouseEnter(double x, double y)
        {
            OnMouseEntered();
        }

        [WebViewInternalFunction]
        public void mouseLeave(double x, double y)
        {
            OnMouseLeft();
        }
    }
}
