namespace Shared.Helpers
{
    /// <summary>
    /// How this build runs: a release build, or a debug build in internal mode.
    /// </summary>
    public static class BrirelorEnvironment
    {
        public enum RunMode
        {
            Release,
            Debug
        }

        public enum AppInternalMode
        {
            None,
            Internal
        }

#if DEBUG
        public static RunMode Mode => RunMode.Debug;
#else
        public static RunMode Mode => RunMode.Release;
#endif

        public static AppInternalMode InternalMode => Mode == RunMode.Debug ? AppInternalMode.Internal : AppInternalMode.None;
    }
}
