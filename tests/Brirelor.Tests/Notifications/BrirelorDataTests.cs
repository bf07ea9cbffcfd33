using Brirelor.AppHelper;
using Brirelor.Models;
using Brirelor.Notifications;
using Brirelor.Services;
using Brirelor.Tests.Storage;
using DryIoc;
using Google.Protobuf;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brirelor.Tests.Notifications
{
    /// <summary>
    /// The page data of the notification and onboarding views, formatted by the helper that the
    /// program resolves. (The helper's CollectGeneralInfo reads the informational version from the
    /// program's assembly attributes, one of which is a WPF type: it runs on Windows only.)
    /// </summary>
    public class BrirelorDataTests
    {
        [Fact]
        public void PageData_RoundTripsThroughBytes_AndFormatsAsProtoFieldNameJson()
        {
            using var container = ServiceContainer.CreateContainer();
            container.RegisterInstance<IAccountManager>(new FakeAccountManager(7));
            var helper = container.Resolve<IBrirelorDataHelper>();
            var data = new BrirelorData
            {
                SysInfo = new SysInfo { Platform = SysInfo.Types.Platform.Win, Appearance = SysInfo.Types.Appearance.Light, Version = "10.0" },
                AppInfo = new AppInfo { InstallationId = "id", Version = "1.0.0" },
                Account = new Account { UserId = 7, TeamName = "Team", Plan = new Plan { Mode = Plan.Types.Mode.Trial } },
                BrirelorIsOn = new BrirelorIsOn
                {
                    HvcInfo = new HvcInfo { DeviceName = "Headset", DeviceType = HvcDeviceType.Allowed },
                    DeviceInfoList = { new DeviceInfo { Name = "Mic", HvcDeviceType = HvcDeviceType.Blocked } },
                },
            };

            var parsed = BrirelorData.Parser.ParseFrom(data.ToByteArray());
            Assert.Equal(data, parsed);
            Assert.Equal(BrirelorData.EventOneofCase.BrirelorIsOn, parsed.EventCase);

            var json = JObject.Parse(helper.SerializeAsJson(parsed));
            Assert.Equal("win", (string)json["sys_info"]["platform"]);
            Assert.Equal("light", (string)json["sys_info"]["appearance"]);
            Assert.Equal("10.0", (string)json["sys_info"]["version"]);
            Assert.Equal("id", (string)json["app_info"]["installation_id"]);
            Assert.Equal(7, (int)json["account"]["user_id"]);
            Assert.Equal("Team", (string)json["account"]["team_name"]);
            Assert.Equal("trial", (string)json["account"]["plan"]["mode"]);
            Assert.Equal("allowed", (string)json["brirelor_is_on"]["hvc_info"]["device_type"]);
            Assert.Equal("blocked", (string)json["brirelor_is_on"]["device_info_list"][0]["hvc_device_type"]);
            Assert.Null(json["call_stats"]);
        }
    }
}
