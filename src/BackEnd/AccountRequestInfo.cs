namespace Brirelor.BackEnd
{
    using RestSharp;

    /// <summary>
    /// Registers this installation; the reply holds its id and secret (<see cref="InstallationResponse"/>).
    /// </summary>
    public class CreateInstallationRequestInfo : RequestInfo
    {
        public CreateInstallationRequestInfo(object installation)
        {
            http_method = Method.POST;
            endpoint = "/installations";
            body = installation;
        }
    }

    public class InstallationResponse
    {
        public string id { get; set; }
        public string secret { get; set; }
    }

    public class FetchUserProfileInfoRequestInfo : RequestInfo
    {
        public FetchUserProfileInfoRequestInfo()
        {
            http_method = Method.GET;
            endpoint = "/profile";
        }
    }

    /// <summary>
    /// latest also asks for releases that are not offered to everyone yet (a check the user asked for).
    /// </summary>
    public class CheckForUpdateRequestInfo : RequestInfo
    {
        public CheckForUpdateRequestInfo(bool latest)
        {
            http_method = Method.GET;
            endpoint = $"/version?latest={(latest ? "true" : "false")}&os=win";
        }
    }

    public class AdminListsRequestInfo : RequestInfo
    {
        public AdminListsRequestInfo()
        {
            http_method = Method.GET;
            endpoint = "/admin-lists";
        }
    }

    /// <summary>
    /// The onboarding page in the given culture (<see cref="OnboardingInfoResponse"/>).
    /// </summary>
    public class OnboardingInfoRequestInfo : RequestInfo
    {
        public OnboardingInfoRequestInfo(string cultureName)
        {
            http_method = Method.GET;
            endpoint = $"/onboarding?culture={System.Uri.EscapeDataString(cultureName)}";
        }
    }

    public class OnboardingInfoResponse
    {
        public string content { get; set; }
    }

    /// <summary>
    /// Ends the session of the token sent with it.
    /// </summary>
    public class SignOutRequestInfo : RequestInfo
    {
        public SignOutRequestInfo()
        {
            http_method = Method.POST;
            endpoint = "/signout";
        }
    }
}
