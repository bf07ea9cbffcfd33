namespace Brirelor.BackEnd
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Brirelor.AppHelper;
    using Brirelor.Common.Abstractions;
    using Brirelor.Models;
    using Brirelor.Properties;

    using RestSharp;

    using Shared.Helpers;

    /// <summary>
    /// Sends the program's requests to the back end at <see cref="ServerInfoLoader.BrirelorSDKInfo"/>
    /// with the installation id and secret and the session token of the stored account
    /// (<see cref="Settings.InstallationId"/>, <see cref="Settings.InstallationSecret"/>,
    /// <see cref="Settings.SessionToken"/>). A reply with HTTP 407 asks
    /// <see cref="ProxyCredentialsPrompt"/> for the proxy credentials; on OK the request is sent once
    /// more with them, and they are kept for the later requests. One request asks at a time; a request
    /// refused before the answer that it waited for uses that answer.
    /// </summary>
    public class BrirelorWebClient : IBrirelorWebClient
    {
        private readonly ILogger _logger = LogWrapper.GetLogger(nameof(BrirelorWebClient));

        private NetworkCredential _proxyCredentials;
        private readonly object _proxyPromptLock = new object();
        private int _proxyAnswers;
        private bool _proxyAnswerOK;

        /// <summary>
        /// Null leaves a 407 reply as the result.
        /// </summary>
        public ICredentialsPrompt ProxyCredentialsPrompt { get; set; }

        /// <summary>
        /// Runs on a pool thread. The callback gets (reply, null) on success and (reply or null, the
        /// IRestResponse) on failure.
        /// </summary>
        public void DoAsyncRequest<T>(RequestInfo requestInfo, Action<BrirelorWebClientResponse<T>, object> callback, CancellationToken cancellationToken = default)
        {
            Task.Run(() =>
            {
                var response = Send<T>(requestInfo, cancellationToken);
                callback(response.Data, response.IsSuccessful ? null : response);
            });
        }

        public IRestResponse<BrirelorWebClientResponse<T>> DoRequest<T>(RequestInfo requestInfo)
        {
            return Send<T>(requestInfo, CancellationToken.None);
        }

        private IRestResponse<BrirelorWebClientResponse<T>> Send<T>(RequestInfo requestInfo, CancellationToken cancellationToken)
        {
            var answers = _proxyAnswers;
            var response = Execute<T>(requestInfo, cancellationToken);
            if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired && AskProxyCredentials(answers))
            {
                response = Execute<T>(requestInfo, cancellationToken);
            }

            if (!response.IsSuccessful)
            {
                _logger.LogWarning("{0} {1} failed: {2} {3}", requestInfo.http_method, requestInfo.endpoint,
                    (int)response.StatusCode, response.ErrorMessage ?? response.Data?.error_code);
            }

            return response;
        }

        private IRestResponse<BrirelorWebClientResponse<T>> Execute<T>(RequestInfo requestInfo, CancellationToken cancellationToken)
        {
            var client = new RestClient(ServerInfoLoader.Instance.BrirelorSDKInfo.url)
            {
                Timeout = BackEndHelper.REQUEST_TIMEOUT,
                UserAgent = BackEndHelper.GetHTTPUserAgent()
            };
            if (_proxyCredentials != null)
            {
                client.Proxy = WebRequest.DefaultWebProxy;
                client.Proxy.Credentials = _proxyCredentials;
            }

            var request = new RestRequest(requestInfo.endpoint, requestInfo.http_method);
            if (!string.IsNullOrEmpty(Settings.Default.InstallationId))
            {
                request.AddHeader("X-Installation-Id", Settings.Default.InstallationId);
                request.AddHeader("X-Installation-Secret", Settings.Default.InstallationSecret);
            }
            if (!string.IsNullOrEmpty(Settings.Default.SessionToken))
            {
                request.AddHeader("Authorization", $"Bearer {Settings.Default.SessionToken}");
            }
            if (requestInfo.body != null)
            {
                request.AddJsonBody(requestInfo.body);
            }

            return client.ExecuteAsync<BrirelorWebClientResponse<T>>(request, cancellationToken).GetAwaiter().GetResult();
        }

        /// <param name="answers">The number of answers given when the request was sent: if another
        /// answer was given since, that answer serves, else this request asks.</param>
        private bool AskProxyCredentials(int answers)
        {
            lock (_proxyPromptLock)
            {
                if (answers == _proxyAnswers)
                {
                    _proxyAnswerOK = AskProxyCredentials();
                    _proxyAnswers++;
                }
                return _proxyAnswerOK;
            }
        }

        private bool AskProxyCredentials()
        {
            if (ProxyCredentialsPrompt == null)
            {
                return false;
            }

            var data = new CredentialPromptData(_proxyCredentials ?? new NetworkCredential())
            {
                Title = "Proxy authentication",
                Message = "The proxy server asks for a user name and password to reach the Brirelor server."
            };
            if (ProxyCredentialsPrompt.Prompt(data) != PromptResult.OK)
            {
                _logger.LogInfo("Proxy credentials were not given.");
                return false;
            }

            _proxyCredentials = data.Credentials;
            return true;
        }
    }
}
