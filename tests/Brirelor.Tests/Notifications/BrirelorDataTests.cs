/*
 * Checks that a BrirelorData message keeps its fields through protobuf bytes. It also checks that
 * the data helper resolved from the composition root fills in the general sections from the
 * registered account. The result is then formatted as JSON with the proto field names and
 * lowercase enum names.
 */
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
    /// program resolves.
    /// </summary>
    public class BrirelorDataTests
    {
        [Fact]
        public void PageData_RoundTripsThroughBytes_AndFormatsAsProtoFieldNameJson()
        {
            // The container is disposed when the test ends.
            using var container = ServiceContainer.CreateContainer();
            var account = new FakeAccountManager(7);
            account.UserProfileInfo.email = "ann@example.com";
            account.UserProfileInfo.team = new Brirelor.BackEnd.UserProfileInfo.TeamInfo { id = 3, name = "Team" };
            // Plan type 1 is expected to be formatted as "trial" at 486.
            account.UserProfileInfo.mode = new Brirelor.BackEnd.UserProfileInfo.PlanMode { plan_type = 1 };
            container.RegisterInstance<IAccountManager>(account);
            var helper = container.Resolve<IBrirelorDataHelper>();
            var data = new BrirelorData
            {
                BrirelorIsOn = new BrirelorIsOn
                {
                    HvcInfo = new HvcInfo { DeviceName = "Headset", DeviceType = HvcDeviceType.Allowed },
                    DeviceInfoList = { new DeviceInfo { Name = "Mic", HvcDeviceType = HvcDeviceType.Blocked } },
                },
            };
            // Fills the sys_info, app_info and account sections that the JSON checks below read.
            helper.CollectGeneralInfo(data);

            var parsed = BrirelorData.Parser.ParseFrom(data.ToByteArray());
            // Generated protobuf messages compare by value, so this checks every field after the
            // round trip.
            Assert.Equal(data, parsed);
            // The oneof case survives serialization.
            Assert.Equal(BrirelorData.EventOneofCase.BrirelorIsOn, parsed.EventCase);

            var json = JObject.Parse(helper.SerializeAsJson(parsed));
            Assert.Equal("win", (string)json["sys_info"]["platform"]);
            Assert.Equal(Shared.Helpers.InstallationID.ID, (string)json["app_info"]["installation_id"]);
            Assert.False(string.IsNullOrEmpty((string)json["app_info"]["version"]));
            Assert.Equal(7, (int)json["account"]["user_id"]);
            Assert.Equal("Team", (string)json["account"]["team_name"]);
            Assert.Equal("trial", (string)json["account"]["plan"]["mode"]);
            // Enum values come out as lowercase names, not numbers.
            Assert.Equal("allowed", (string)json["brirelor_is_on"]["hvc_info"]["device_type"]);
            Assert.Equal("blocked", (string)json["brirelor_is_on"]["device_info_list"][0]["hvc_device_type"]);
            // An unset oneof member is left out of the JSON rather than written as null.
            Assert.Null(json["call_stats"]);
        }
    }
}
