using Brirelor.BackEnd;
using Brirelor.UI.ViewModels;
using System.Collections.Generic;
using Xunit;

namespace Brirelor.Tests.UI
{
    /// <summary>
    /// The plan panel of the signed-in page: hidden until the profile's unlimited mode props enable
    /// it, its texts read from them and announced with UiInfo, which the panel binds.
    /// </summary>
    public class UnlimitedModeViewModelTests
    {
        [Fact]
        public void Enable_ShowsThePlansTexts_AndAnnouncesThemOncePerProps()
        {
            var mode = new UnlimitedModeViewModel();
            Assert.True(mode.Disabled);
            Assert.Equal("unlimited", mode.Mode);
            Assert.Equal("", mode.MainBoldText);

            var changed = new List<string>();
            mode.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var props = new UnlimitedMode_Props
            {
                ui_info = new UnlimitedMode_Props.UIInfo { text1 = "Unlimited", text2 = "No limit", button_name = "Manage", button_res_name = "manage_plan" }
            };

            mode.Enable(props);
            mode.Enable(props);

            Assert.False(mode.Disabled);
            Assert.Equal(new[] { "Disabled", "UiInfo", "MainBoldText", "SecondaryText", "ButtonName", "ButtonResource" }, changed);
            Assert.Equal("Unlimited", mode.UiInfo.text1);
            Assert.Equal(("Unlimited", "No limit", "Manage", "manage_plan"), (mode.MainBoldText, mode.SecondaryText, mode.ButtonName, mode.ButtonResource));
        }
    }
}
