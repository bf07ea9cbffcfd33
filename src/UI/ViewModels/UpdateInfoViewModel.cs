/*
 * Mirrors the account manager's update version info as a bindable property. The info is wrapped in
 * UpdateInfo only when its resultCode is positive, and is null otherwise. The constructor reads
 * the current value and then subscribes to later changes. Each change raises PropertyChanged and
 * broadcasts through the message hub.
 */
using DryIoc;
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.Common.Abstractions;
using Brirelor.Models;
using Brirelor.Services;
using Brirelor.UI.Models;

namespace Brirelor.UI.ViewModels
{
    public class UpdateInfoViewModel : BindableBase
    {
        private readonly ILogger _logger = LogWrapper.GetLogger("Update");

        private UpdateInfo _updateInfo = null;
        public UpdateInfo UpdateInfo
        {
            get { return _updateInfo; }
            private set
            {
                if (_updateInfo != value)
                {
                    _updateInfo = value;
                    RaisePropertyChanged(nameof(UpdateInfo));
                    // Subscribers never receive null: clearing the info broadcasts a new empty
                    // UpdateInfo instead.
                    Brirelor.Models.DataModelFactory.MessageHub.Send(_updateInfo == null ? new UpdateInfo() : _updateInfo);
                }
            }
        }

        public UpdateInfoViewModel()
        {
            IAccountManager accountManager = ServiceContainer.Instance.Resolve<IAccountManager>();
            UpdateInfo = accountManager.UpdateVersionInfo == null || accountManager.UpdateVersionInfo.resultCode <= 0
                ? null
                : new UpdateInfo(accountManager.UpdateVersionInfo);
            accountManager.UpdateVersionInfoChanged += AccountManager_UpdateVersionInfoChanged;
        }

        private void AccountManager_UpdateVersionInfoChanged(object sender, VersionInfo e)
        {
            // A null event or a resultCode of zero or less clears the info, the same rule the
            // constructor applies.
            if (e != null && e.resultCode > 0)
            {
                UpdateInfo = new UpdateInfo(e);
            }
            else
            {
                UpdateInfo = null;
            }
        }
    }
}
