/*
 * Records where a request for debug logs came from: the report window or the menu.
 */
namespace Brirelor.Models
{
    public enum GetDebugLogsSource
    {
        ReportWindow,
        Menu
    }
}
