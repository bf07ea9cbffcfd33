namespace Brirelor.Models
{
    /// <summary>
    /// Which menu actions a page shows. By default About, Preferences, SetupBrirelor, Quit and
    /// GetDebugLogs are shown; the other actions are hidden until a page turns them on.
    /// </summary>
    public class MenuItemsVisibility
    {
        public bool About { get; set; } = true;

        public bool Preferences { get; set; } = true;

        public bool SetupBrirelor { get; set; } = true;

        public bool SignOut { get; set; }

        public bool Quit { get; set; } = true;

        public bool Relaunch { get; set; }

        public bool CheckForUpdate { get; set; }

        public bool ContactSupport { get; set; }

        public bool ReportProblem { get; set; }

        public bool GetDebugLogs { get; set; } = true;
    }
}
