/*
 * Bridges the message hub to an onboarding web view. The constructor registers for NC-switched,
 * call-started and call-ended messages and re-raises each one on a microphone or speaker delegate,
 * chosen by the message's device kind. The Request methods send user requests back over the hub.
 * The hub registrations stay until Dispose(true) removes them all, while the finalizer path only
 * marks the object disposed.
 */
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using System;
using System.Timers;

namespace Brirelor.UI.ViewModels
{
    public class OnboardingWebViewViewModel : BindableBase, IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Stored for callers; no shown method here reads it.
        /// </summary>
        public IOnboardingInfoManager OnboardingInfoManager { get; }

        /// <summary>
        /// Public delegate fields that the web view attaches to; the bool passed is the message's
        /// Value.
        /// </summary>
        public EventHandler<bool> MicNCSwitched;
        public EventHandler<bool> SpeakerNCSwitched;

        /// <summary>
        /// Start handlers receive the display name and first-call flag; end handlers receive only
        /// the display name.
        /// </summary>
        public EventHandler<CallStartedArgs> MicCallStarted;
        public EventHandler<CallStartedArgs> SpeakerCallStarted;
        public EventHandler<string> MicCallEnded;
        public EventHandler<string> SpeakerCallEnded;

        public OnboardingWebViewViewModel(IOnboardingInfoManager onboardingInfoManager)
        {
            OnboardingInfoManager = onboardingInfoManager;

            // Register message hub to use our message system for informing webpage.
            DataModelFactory.MessageHub.Register<OnboardingWebViewViewModel, NCSwitchedMessage>(this, (vm, message) =>
            {
                HandleNCSwitchedMessage(message);
            });

            DataModelFactory.MessageHub.Register<OnboardingWebViewViewModel, CallStartedMessage>(this, (vm, message) =>
            {
                HandleCallStartedMessage(message);
            });

            DataModelFactory.MessageHub.Register<OnboardingWebViewViewModel, CallEndedMessage>(this, (vm, message) =>
            {
                HandleCallEndedMessage(message);
            });
        }

        /// <summary>
        /// Runs only if Dispose was never called; Dispose(false) skips the hub unregistration and
        /// only marks the object disposed.
        /// </summary>
        ~OnboardingWebViewViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose, the finalizer is suppressed so cleanup does not run
            // twice.
            GC.SuppressFinalize(this);
        }

        public void RequestToOpenTestNC()
        {
            DataModelFactory.MessageHub.Send(new OpenTestNCRequestedMessage());
        }

        public void RequestToShowWidget()
        {
            DataModelFactory.MessageHub.Send(new ShowWidgetRequestedMessage());
        }

        public void RequestToOpenPreferences()
        {
            DataModelFactory.MessageHub.Send(new OpenPreferencesRequestedMessage());
        }

        public void RequestToOpenBrirelorApp()
        {
            DataModelFactory.MessageHub.Send(new OpenBrirelorAppRequestedMessage());
        }

        public void RequestActiveCallsInfo(AudioDeviceKind audioDeviceKind)
        {
            // Device kinds other than Microphone and Speaker send nothing.
            switch (audioDeviceKind)
            {
                case AudioDeviceKind.Microphone:
                    DataModelFactory.MessageHub.Send(new ActiveMicCallsInfoRequestedMessage());
                    break;
                case AudioDeviceKind.Speaker:
                    DataModelFactory.MessageHub.Send(new ActiveSpeakerCallsInfoRequestedMessage());
                    break;
            }
        }

        private void HandleNCSwitchedMessage(NCSwitchedMessage e)
        {
            // Messages for any other device kind are dropped without raising a delegate.
            switch (e.Kind)
            {
                case AudioDeviceKind.Microphone:
                    MicNCSwitched?.Invoke(this, e.Value);
                    break;
                case AudioDeviceKind.Speaker:
                    SpeakerNCSwitched?.Invoke(this, e.Value);
                    break;
            }
        }

        private void HandleCallStartedMessage(CallStartedMessage e)
        {
            // Each raise builds a new CallStartedArgs from the message's display name and
            // first-call flag.
            switch (e.Kind)
            {
                case AudioDeviceKind.Microphone:
                    MicCallStarted?.Invoke(this, new CallStartedArgs(e.DisplayName, e.IsFirstCall));
                    break;
                case AudioDeviceKind.Speaker:
                    SpeakerCallStarted?.Invoke(this, new CallStartedArgs(e.DisplayName, e.IsFirstCall));
                    break;
            }
        }

        private void HandleCallEndedMessage(CallEndedMessage e)
        {
            switch (e.Kind)
            {
                case AudioDeviceKind.Microphone:
                    MicCallEnded?.Invoke(this, e.DisplayName);
                    break;
                case AudioDeviceKind.Speaker:
                    SpeakerCallEnded?.Invoke(this, e.DisplayName);
                    break;
            }
        }

        /// <summary>
        /// Virtual so a subclass can add its own cleanup; the _disposed guard makes repeated calls
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // UnRegisterAll removes all three hub registrations made in the constructor in one
            // call.
            if (disposing)
            {
                // Dispose Managed Resources properly.
                // Call Dispose() method on any managed objects(other objects this class has references to.
                // and having their own Dispose() methods
                DataModelFactory.MessageHub.UnRegisterAll(this);
            }

            // Set on both the explicit and the finalizer path, so a later Dispose call returns at
            // once.
            _disposed = true;
        }
    }
}
