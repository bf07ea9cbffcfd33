using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Navigation;
using Brirelor.App;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using Brirelor.UI.Converters;
using Brirelor.UI.ViewModels;
using Brirelor.UI.Views.Pages;
using DryIoc;

using static Shared.Interops.SafeNativeMethods;

namespace Brirelor.UI.Views.Windows
{
    /// <summary>
    /// The main window and the tray icon. Closing the window hides it; the program keeps running in
    /// the tray until Quit. The window receives the links that a second start hands over.
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int TrayIconId = 1;
        private const int WM_TRAYICON = 0x8000 + 1; // WM_APP + 1
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_RBUTTONUP = 0x0205;

        private readonly ILogger _logger = LogWrapper.GetLogger(nameof(MainWindow));
        private readonly Dictionary<PageViews, Page> _pages = new Dictionary<PageViews, Page>();
        private IntPtr _hwnd;
        private System.Drawing.Icon _trayIcon;
        private readonly IWidgetInfo _widgetInfo = ServiceContainer.Instance.Resolve<IWidgetInfo>();
        private PreferencesWindow _preferencesWindow;
        private BrirelorWidget _widget;

        public MainWindowViewModel ViewModel { get; }

        public MainWindow()
        {
            InitializeComponent();

            ViewModel = new MainWindowViewModel(new BrirelorDispatcher(Dispatcher));
            DataContext = ViewModel;
            MainMenu.DataContext = ViewModel;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ShowPage();

            // Sent from the notification and onboarding pages (on their threads).
            DataModelFactory.MessageHub.Register<MainWindow, OpenBrirelorAppRequestedMessage>(this, (r, e) => r.Dispatcher.InvokeAsync(r.ShowMainWindow));
            // Sent from the menu and from the notification and onboarding pages.
            DataModelFactory.MessageHub.Register<MainWindow, OpenPreferencesRequestedMessage>(this, (r, e) => r.Dispatcher.InvokeAsync(r.ShowPreferences));
            // A page (notification or onboarding) asks for the widget, not the header's button.
            DataModelFactory.MessageHub.Register<MainWindow, ShowWidgetRequestedMessage>(this, (r, e) => r.Dispatcher.InvokeAsync(() => r.ShowWidget(BrirelorWidget.OriginOfOpen.Auto)));
            // A microphone call opens the widget while it is to open on each call (the call monitor's thread).
            DataModelFactory.MessageHub.Register<MainWindow, CallStartedMessage>(this, (r, e) =>
            {
                if (e.Kind == AudioDeviceKind.Microphone && r._widgetInfo.ShowOnCallStart && r._widgetInfo.FeatureAvailable)
                {
                    r.Dispatcher.InvokeAsync(() => r.ShowWidget(BrirelorWidget.OriginOfOpen.Auto));
                }
            });
            ViewModel.PostSignInPageViewModel.HeaderViewModel.ShowHideWidgetRequested += HeaderViewModel_ShowHideWidgetRequested;
        }

        /// <summary>
        /// Shows the window in front, also when it was hidden or minimized.
        /// </summary>
        public void ShowMainWindow()
        {
            Show();
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        #region Pages

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainWindowViewModel.CurrentPageViewModel))
            {
                ShowPage();
            }
        }

        /// <summary>
        /// One page per <see cref="PageViews"/>, made the first time it is shown.
        /// </summary>
        private void ShowPage()
        {
            if (!_pages.TryGetValue(ViewModel.CurrentPage, out var page))
            {
                page = CreatePage(ViewModel.CurrentPage);
                _pages[ViewModel.CurrentPage] = page;
            }

            page.DataContext = ViewModel.CurrentPageViewModel;
            PageFrame.Navigate(page);
        }

        private static Page CreatePage(PageViews page)
        {
            switch (page)
            {
                case PageViews.SignInPage:
                    return new SignInPage();
                case PageViews.NoInternetConnectionPage:
                case PageViews.GeneralErrorPage:
                    return new GenericPage();
                case PageViews.ProgressPage:
                    return new ProgressPage();
                case PageViews.WaitingForSignInPage:
                    return new WaitingForSignInPage();
                case PageViews.PostSignInPage:
                    return new PostSignInPage();
                case PageViews.DisabledAppPage:
                    return new DisabledAppPage();
                default:
                    return new FetchinDataPage();
            }
        }

        /// <summary>
        /// Pages are not a history: the frame keeps no way back.
        /// </summary>
        private void PageFrame_Navigated(object sender, NavigationEventArgs e)
        {
            while (PageFrame.CanGoBack)
            {
                PageFrame.RemoveBackEntry();
            }
        }

        #endregion

        #region Preferences and widget

        /// <summary>
        /// Opens the preferences, or brings the open window to the front.
        /// </summary>
        private void ShowPreferences()
        {
            if (_preferencesWindow == null)
            {
                _preferencesWindow = new PreferencesWindow();
                _preferencesWindow.Closed += (s, e) => _preferencesWindow = null;
                _preferencesWindow.Show();
            }
            _preferencesWindow.Activate();
        }

        /// <summary>
        /// Opens the widget (an open one stays as it is); the widget info follows it.
        /// </summary>
        private void ShowWidget(BrirelorWidget.OriginOfOpen origin)
        {
            if (_widget != null)
            {
                _widget.Activate();
                return;
            }

            _widget = new BrirelorWidget(origin);
            _widget.Closed += Widget_Closed;
            _widget.Show();
            _widgetInfo.IsOpened = true;
        }

        private void Widget_Closed(object sender, EventArgs e)
        {
            _widget = null;
            _widgetInfo.IsOpened = false;
        }

        /// <summary>
        /// The header's widget button opens the widget or closes the open one.
        /// </summary>
        private void HeaderViewModel_ShowHideWidgetRequested(object sender, EventArgs e)
        {
            if (_widget == null)
            {
                ShowWidget(BrirelorWidget.OriginOfOpen.Button);
            }
            else
            {
                _widget.Stats.OriginOfClose = BrirelorWidget.OriginOfClose.Button;
                _widget.Close();
            }
        }

        #endregion

        #region Menu and tray icon

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            OpenMenu(MenuButton);
        }

        private void MainMenu_Opened(object sender, RoutedEventArgs e)
        {
            ViewModel.UpdateMenuItemsVisibility();
        }

        /// <summary>
        /// Below the target, or at the mouse (the tray icon) when there is none.
        /// </summary>
        private void OpenMenu(UIElement target)
        {
            MainMenu.PlacementTarget = target;
            MainMenu.Placement = target == null ? PlacementMode.MousePoint : PlacementMode.Bottom;
            MainMenu.IsOpen = true;
            // Opened from the tray, the menu must be in the foreground to close on a click elsewhere.
            if (target == null && PresentationSource.FromVisual(MainMenu) is HwndSource menuSource)
            {
                User32.SetForegroundWindow(menuSource.Handle);
            }
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            _hwnd = new WindowInteropHelper(this).Handle;
            var hwndSource = HwndSource.FromHwnd(_hwnd);
            hwndSource.AddHook(BrirelorApp.UriMessageHook);
            hwndSource.AddHook(TrayIconHook);

            // The program's own icon (missing art: Windows gives the default one).
            _trayIcon = ExePathToIconConverter.ExtractAssociatedIcon(Environment.ProcessPath);
            var data = TrayIconData(Shell32.NIF_MESSAGE | Shell32.NIF_ICON | Shell32.NIF_TIP);
            if (!Shell32.Shell_NotifyIcon(Shell32.NIM_ADD, ref data))
            {
                _logger.LogWarning("The tray icon was not added.");
            }
            else
            {
                // Promotes the icon out of the tray overflow (HKCU\Control Panel\NotifyIconSettings).
                var result = ServiceContainer.Instance.Resolve<IRegistryEditorFacade>().SetBrirelorIsPromotedValue(true);
                _logger.LogInfo($"Tray icon promotion: {result}");
            }
        }

        private Shell32.NOTIFYICONDATA TrayIconData(int flags)
        {
            return new Shell32.NOTIFYICONDATA
            {
                cbSize = Marshal.SizeOf<Shell32.NOTIFYICONDATA>(),
                hWnd = _hwnd,
                uID = TrayIconId,
                uFlags = flags,
                uCallbackMessage = WM_TRAYICON,
                hIcon = _trayIcon.Handle,
                szTip = Title
            };
        }

        private IntPtr TrayIconHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_TRAYICON)
            {
                switch ((int)(long)lParam & 0xFFFF)
                {
                    case WM_LBUTTONUP:
                        ShowMainWindow();
                        handled = true;
                        break;
                    case WM_RBUTTONUP:
                        OpenMenu(null);
                        handled = true;
                        break;
                }
            }

            return IntPtr.Zero;
        }

        #endregion

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModel.OnVisibilityChange((bool)e.NewValue);
        }

        /// <summary>
        /// Hides in place of closing; on shutdown the window closes all the same.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            DataModelFactory.MessageHub.UnRegister<OpenBrirelorAppRequestedMessage>(this);
            DataModelFactory.MessageHub.UnRegister<OpenPreferencesRequestedMessage>(this);
            DataModelFactory.MessageHub.UnRegister<ShowWidgetRequestedMessage>(this);
            DataModelFactory.MessageHub.UnRegister<CallStartedMessage>(this);
            ViewModel.PostSignInPageViewModel.HeaderViewModel.ShowHideWidgetRequested -= HeaderViewModel_ShowHideWidgetRequested;
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.DeAttachHandlers();
            if (_trayIcon != null)
            {
                var data = TrayIconData(0);
                Shell32.Shell_NotifyIcon(Shell32.NIM_DELETE, ref data);
                _trayIcon.Dispose();
            }
        }
    }
}
