namespace Brirelor.Models
{
    /// <summary>
    /// LoggedOut is 0, so an account manager that has not reported yet reads as logged out.
    /// </summary>
    public enum AccountManagerState
    {
        LoggedOut,
        LoggedIn,
        GeneralError,
        NoInternetConnection
    }
}
