using System.Threading;

namespace Shared.Helpers
{
    /// <summary>
    /// The named event that the installer sets to ask the running program to exit.
    /// </summary>
    public static class AppEventHelper
    {
        private const string AppEventName = @"Local\Brirelor.AppExit";

        public static EventWaitHandle CreateAppEvent(bool initialState)
        {
            return new EventWaitHandle(initialState, EventResetMode.ManualReset, AppEventName);
        }
    }
}
