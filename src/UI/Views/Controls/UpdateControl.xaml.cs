/*
 * Releasing a mouse button over the control resolves the update manager from the container and
 * opens its update window with a manual origin.
 */
using DryIoc;
using Brirelor.Models;
using Brirelor.Models.Update;
using Brirelor.Services;
using System.Windows.Input;

namespace Brirelor.UI.Views.Controls {
    public partial class UpdateControl {
        public UpdateControl() {
            InitializeComponent();
        }

        private void UpdateControl_MouseUp(object sender, MouseButtonEventArgs e) {
            ServiceContainer.Instance.Resolve<IUpdateManager>().ShowUpdateWindow(OpenUpdateOrigin.Manual);
        }
    }
}
