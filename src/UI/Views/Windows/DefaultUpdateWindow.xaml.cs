/*
 * Presents an optional update offer and acts on the user's choice. The constructor binds the view
 * model and, when release notes exist, loads their URL into the embedded browser, which stays
 * hidden until loading completes. Each button records its reason in CloseOrigin and closes.
 * OnClosing maps that reason to rescheduling the popup, installing, or skipping this version, then
 * sends analytics with the opening and closing reasons and resets the reason to Exit.
 */
using System;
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
    public partial class DefaultUpdateWindow
    {
        DefaultUpdateViewModel _viewModel;
        private readonly ILogger _logger;
        OpenUpdateOrigin _openOrigin;
        /// <summary>
        /// Public, so code outside the window can set a reason such as NewVersion or SignOut before
        /// closing it; a close that sets nothing, such as the title bar, is handled as Exit.
        /// </summary>
        public CloseUpdateOrigin CloseOrigin;

        public DefaultUpdateWindow(DefaultUpdateViewModel defaultUpdateViewModel, OpenUpdateOrigin openOrigin)
        {
            InitializeComponent();
            DataContext = _viewModel = defaultUpdateViewModel;
            _logger = LogWrapper.GetLogger("DefaultUpdateWindow");
            _openOrigin = openOrigin;
            CloseOrigin = CloseUpdateOrigin .Exit;

            // With no release notes the constructor returns here, so the browser is never
            // navigated and stays hidden.
            if (string.IsNullOrWhiteSpace(_viewModel.UpdateInfo?.ReleaseNotes))
            {
                _logger.LogError("Missing ReleaseNotes in DefaultUpdateWindow");
                return;
            }

            try
            {
                wb.LoadCompleted += (s, e) => { wb.Visibility = Visibility.Visible; };
                // The timestamp query string makes the requested URL differ between openings of
                // the window.
                wb.Navigate(_viewModel.UpdateInfo.ReleaseNotes + "?" + DateTime.Now.ToString("yyyyddMHHmmss"));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message, "Error on retriving ReleaseNotes.");
            }
        }

        private void RemindMeLater_Click(object sender, RoutedEventArgs e)
        {
            CloseOrigin = CloseUpdateOrigin.RemindMeLater;
            Close();
        }

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            CloseOrigin = CloseUpdateOrigin.Install;
            Close();
        }

        private void SkipThisVersion_Click(object sender, RoutedEventArgs e)
        {
            CloseOrigin = CloseUpdateOrigin.SkipThisVersion;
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
                case CloseUpdateOrigin.SkipThisVersion:
                    _viewModel.SkipUpdatePopup();
                    break;
                default:
                    ServiceContainer.Instance.Resolve<IAssertHelper>().Assert(false, $"Unknown close update origin: {CloseOrigin}.");
                    break;
            }
            _viewModel.SendAnalytics(_openOrigin, CloseOrigin);
            // Reset so a later close with no button press is handled as Exit instead of repeating
            // the previous choice.
            CloseOrigin = CloseUpdateOrigin.Exit;

            base.OnClosing(e);
        }
    }
}
