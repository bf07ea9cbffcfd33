/*
 * Code-behind for an onboarding control that loads its XAML layout and, when its finish handler
 * runs, closes whichever window hosts it.
 */
using System;
using System.Windows.Controls;
using Brirelor.UI;
using UserControl = System.Windows.Controls.UserControl;
using SystemWindow = System.Windows.Window;

namespace Brirelor.UI.Views.Controls
{
    public partial class OnboardingFinishView : UserControl
    {
        public OnboardingFinishView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Taking EventArgs lets this method serve as a Click handler.
        /// </summary>
        public void FinishClicked(object sender, EventArgs e)
        {
            SystemWindow.GetWindow(this).Close();
        }
    }
}
