/*
 * Presents a required update with two choices, remind later or update, each recording its reason
 * in CloseOrigin before closing. OnClosing installs for Install, reschedules the popup for the
 * exit-style reasons, and asserts on anything else. It then sends analytics with the opening and
 * closing reasons and resets CloseOrigin to Exit.
 */
using System.ComponentModel;
using System.Windows;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using Brirelor.UI.ViewModels;
using DryIoc;
using Shared.Analytics;

namespace Brirelor.UI.Views.Windows
{
    public partial class ForceUpdateWindow
    {
        ForceUpdateViewModel _viewModel;
        private readonly ILogger _logger;
        OpenUpdateOrigin _openOrigin;
        /// <summary>
        /// Starts as Exit, so closing the window without either button reschedules the popup.
        /// </summary>
        public CloseUpdateOrigin CloseOrigin;

        public ForceUpdateWindow(ForceUpdateViewModel forceUpdateViewModel, OpenUpdateOrigin openOrigin)
        {
            InitializeComponent();
            DataContext = _viewModel = forceUpdateViewModel;
            _logger = LogWrapper.GetLogger("ForceUpdateWindow");
            _openOrigin = openOrigin;
            CloseOrigin = CloseUpdateOrigin.Exit;
        }

        private void RemindMeLater_Click(object sender, RoutedEventArgs e)
        {
            CloseOrigin = CloseUpdateOrigin.RemindMeLater;
            Close();
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            CloseOrigin = CloseUpdateOrigin.Install;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            switch (CloseOrigin)
            {
                case CloseUpdateOrigin.Exit:
                case CloseUpdateOrigin.RemindMeLater:
                case CloseUpdateOrigin.NewVersion:
                case CloseUpdateOrigin.SignOut:
                case CloseUpdateOrigin.UpdateFromApp:
                    _viewModel.ScheduleUpdatePopup();
                    break;
                case CloseUpdateOrigin.Install:
                    _viewModel.Update();
                    break;
                // SkipThisVersion has no case here, so it reaches this assert like any unknown
                // value; nothing is installed or rescheduled, but analytics are still sent.
                default:
                    ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(false, $"Unknown close update origin: {CloseOrigin}.");
                    break;
            }
            _viewModel.SendAnalytics(_openOrigin, CloseOrigin);
            CloseOrigin = CloseUpdateOrigin.Exit;

            base.OnClosing(e);
        }
    }
}
