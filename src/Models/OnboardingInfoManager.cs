/*
 * Keeps onboarding content that arrives through the account manager's OnboardingInfoReceived event
 * and raises InfoReceived each time a response comes in. AttachHandlers must run before any
 * content can arrive. Both it and DeAttachHandlers check _handlersAttached, so repeated calls
 * neither subscribe twice nor unsubscribe twice. Detaching also clears the stored content and
 * IsInfoReceived. Content falls back to a resource string when the network is down, when the
 * account manager reports no internet, or when nothing has been stored.
 */
using System;
using DryIoc;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Properties;
using Brirelor.Services;

namespace Brirelor.Models
{
    public class OnboardingInfoManager : IOnboardingInfoManager
    {
        private IAccountManager _accountManager;

        private string _content;

        private ILogger _logger = LogWrapper.GetLogger("OnboardingInfoManager");

        private bool _handlersAttached;

        public event EventHandler InfoReceived;


        public bool IsInfoReceived { get; private set; }

        public string Content
        {
            get
            {
                if (NetworkHelper.NetworkAvailability &&
                    _accountManager.State != AccountManagerState.NoInternetConnection &&
                    _content != null)
                {
                    return _content;
                }

                return Resources.OnboardingNoInternetContent;
            }
        }

        /// <summary>
        /// The account manager is resolved once, here, so IAccountManager must already be
        /// registered in the container when this is constructed.
        /// </summary>
        public OnboardingInfoManager()
        {
            _accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
        }

        public void AttachHandlers()
        {
            if (_handlersAttached)
            {
                return;
            }

            _accountManager.OnboardingInfoReceived += OnboardingInfoReceived;
            _handlersAttached = true;
        }

        public void DeAttachHandlers()
        {
            if (!_handlersAttached)
            {
                return;
            }

            _accountManager.OnboardingInfoReceived -= OnboardingInfoReceived;

            _content = null;
            IsInfoReceived = false;

            _handlersAttached = false;
        }

        private void OnboardingInfoReceived(object sender, OnboardingInfoEventArgs args)
        {
            // A failed response still raises InfoReceived but leaves _content and IsInfoReceived
            // as they were, so a failure after an earlier success keeps the old content.
            if (!args.Success)
            {
                InfoReceived?.Invoke(this, EventArgs.Empty);
                _logger.LogWarning("Onboarding info response data is empty.");
                return;
            }
             
            _content = args.Content;
            IsInfoReceived = true;

            InfoReceived?.Invoke(this, EventArgs.Empty);
        }
    }
}
