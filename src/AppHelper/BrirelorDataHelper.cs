/*
 * Fills a protobuf BrirelorData message with system, app and account details and formats it as
 * JSON. CollectGeneralInfo replaces SysInfo, AppInfo and Account on each call. With no loaded
 * profile, Account stays present but empty, and otherwise only the profile parts that exist are
 * copied.
 */
using Google.Protobuf;
using Brirelor.Notifications;
using Brirelor.Models;
using Shared.Helpers;

namespace Brirelor.AppHelper
{
	public class BrirelorDataHelper : IBrirelorDataHelper
	{
		private IAccountManager _accountManager;

		public BrirelorDataHelper(
			IAccountManager accountManager)
		{
			_accountManager = accountManager;
		}

		public void CollectGeneralInfo(BrirelorData brirelorData)
		{
			// A theme value above zero maps to Dark; zero or any negative value maps to Light.
			brirelorData.SysInfo = new SysInfo
			{
				Platform = SysInfo.Types.Platform.Win,
				Version = SystemInfo.WinVersion,
				Appearance = SystemInfo.Theme > 0
					? SysInfo.Types.Appearance.Dark
					: SysInfo.Types.Appearance.Light,
			};

			brirelorData.AppInfo = new AppInfo
			{
				InstallationId = InstallationID.ID,
				Version = EnvHelper.BrirelorInformationalVersion
			};

			brirelorData.Account = new Account();

			var userProfileInfo = _accountManager.UserProfileInfo;

			if (userProfileInfo != null)
			{
				brirelorData.Account.UserId = (int)userProfileInfo.id;
				brirelorData.Account.Email = userProfileInfo.email;

				if (userProfileInfo.team != null)
				{
					brirelorData.Account.TeamId = (int)userProfileInfo.team.id;
					brirelorData.Account.TeamName = userProfileInfo.team.name;
				}

				if (userProfileInfo.mode != null)
				{
					var planTypeMode = userProfileInfo.mode.GetPlanType();
					if (planTypeMode != null)
						brirelorData.Account.Plan = new Plan { Mode = (Plan.Types.Mode)planTypeMode };
				}
			}
		}

		public string SerializeAsJson(BrirelorData brirelorData)
		{
			// Settings(true) also writes fields that hold default values, and the original proto
			// field names are kept instead of camelCase.
			var jsonFormater = new JsonFormatter(new JsonFormatter.Settings(true)
				.WithPreserveProtoFieldNames(true));

			return jsonFormater.Format(brirelorData);
		}
	}
}
