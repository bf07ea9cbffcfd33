namespace Brirelor.Models
{
    /// <summary>
    /// Pages of the main window, sent with the "SelectPageViewModel" mediator message.
    /// </summary>
    public enum PageViews
    {
        SignInPage,
        NoInternetConnectionPage,
        ProgressPage,
        FetchingDataPage,
        WaitingForSignInPage,
        GeneralErrorPage,
        PostSignInPage,
        DisabledAppPage
    }
}
