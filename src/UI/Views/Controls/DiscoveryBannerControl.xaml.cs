/*
 * Hosts the discovery banner view and passes each change of its visibility to the banner view
 * model held in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Brirelor.UI.ViewModels;

/// <summary>
/// Interaction logic for DiscoveryBannerControl.xaml
/// </summary>
namespace Brirelor.UI.Views.Controls
{
    public partial class DiscoveryBannerControl : UserControl
    {
        ILogger _logger = LogWrapper.GetLogger(nameof(DiscoveryBannerControl));

        public DiscoveryBannerControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles IsVisibleChanged, where e.NewValue is the new visibility as a bool; nothing is
        /// forwarded while DataContext is null, so changes before binding are dropped.
        /// </summary>
        void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                bool newState = (bool)e.NewValue;
                (this.DataContext as BvcDiscoveryBannerViewModel).VisibilityChanged(newState);
            }           
        }
    }
}
