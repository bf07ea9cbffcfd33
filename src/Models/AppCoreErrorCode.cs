/*
 * Lists the application core's error outcomes, from no error to two critical cases.
 */
namespace Brirelor.Models
{
    public enum AppCoreErrorCode
    {
        /// <summary>
        /// NoError is 0, so an unset AppCoreErrorCode reads as NoError.
        /// </summary>
        NoError,
        CriticalDriverNotFound,
        CriticalUnspecified
    }
}
