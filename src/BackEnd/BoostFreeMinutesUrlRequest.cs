/*
 * Describes a GET request whose endpoint is the boost-free-minutes URL for the culture currently
 * selected in the translation source view model.
 */
namespace Brirelor.BackEnd
{
    using RestSharp;
    using Shared.Helpers;
    using Brirelor.UI.ViewModels;

    public class BoostFreeMinutesUrlRequest : RequestInfo
    {
        public BoostFreeMinutesUrlRequest()
        {
            http_method = Method.GET;
            endpoint = UrlProvider.GetBoostFreeMinutesUrl(TranslationSourceViewModel.Instance.SelectedCulture.Name);
        }
    }
}
