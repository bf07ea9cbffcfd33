/*
 * Declares a web client that runs a RequestInfo either asynchronously, with a callback and an
 * optional cancellation token, or synchronously, returning the RestSharp response. It also holds a
 * proxy credentials prompt.
 */
using System;
using System.Threading;
using Brirelor.Models;
using RestSharp;

namespace Brirelor.BackEnd
{
    public interface IBrirelorWebClient
    {
        ICredentialsPrompt ProxyCredentialsPrompt { get; set; }

        void DoAsyncRequest<T>(RequestInfo requestInfo, Action<BrirelorWebClientResponse<T>, object> callback, CancellationToken cancellationToken = default);

        IRestResponse<BrirelorWebClientResponse<T>> DoRequest<T>(RequestInfo requestInfo);
    }
}
