/*
 * Names application lifecycle stages, from None through startup, running, exit and after run.
 */
namespace Brirelor.AppHelper
{
    public enum AppStage
    {
        None,
        AppStarted,
        OnStartup,
        Running,
        OnExit,
        AfterRun
    }
}
