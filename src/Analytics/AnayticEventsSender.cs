/*
 * Posts batches of analytic events as JSON to the server's store endpoint through RestSharp and
 * tells the caller whether the batch can be let go. The constructor sets the timeout and the
 * Authorization and User-Agent default headers from the ServerInfo it is given. Send returns true
 * on success or on an HTTP failure that is not worth retrying. It returns false on retryable
 * statuses or on any exception. When rememberStateForTest is set and the mode is not Release, the
 * last request and response are kept in ResultsDict.
 */
namespace Brirelor.Analytics
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Threading;

	using AppHelper;

	using Common.Abstractions;

	using RestSharp;

	using Shared.Analytics.Models;
	using Shared.Helpers;

	public class AnayticEventsSender : RestClient, IAnayticEventsSender, IAnalyticEventsSender
	{
		private readonly bool _rememberStateForTest;

		private readonly string store_endpoint = "/store";

		private ILogger _logger = LogWrapper.GetLogger("AnalyticsBackendSender");

		public AnayticEventsSender(ServerInfo serverInfo, bool rememberStateForTest = false) : base(serverInfo.url)
		{
			Timeout = BackEndHelper.ANALYTIC_REQUEST_TIMEOUT;

			this.AddDefaultHeader("Authorization", serverInfo.stoken);
			this.AddDefaultHeader("User-Agent", BackEndHelper.GetHTTPUserAgent());

			_rememberStateForTest = rememberStateForTest;
		}

		public bool Send(IEnumerable<AnalyticEvent2> entries, CancellationTokenSource cancellationTokenSource)
		{
			try
			{
				var request = new RestRequest(store_endpoint, Method.POST);
				request.AddJsonBody(entries);
				// With a token source, the asynchronous call is blocked on through Result. Any
				// exception it raises lands in the catch below, so Send returns false.
				var response = (cancellationTokenSource == null)
							? this.Execute(request)
							: this.ExecuteAsync(request, cancellationTokenSource.Token).Result;

				if (_rememberStateForTest)
				{
					WriteResultsToDict(request, response);
				}

				if (!response.IsSuccessful)
				{
					// Retryable means 429, any 5xx, or a code below 100, such as 0. For example,
					// 503 makes Send return false, while 400 makes it return true.
					var retryAble = ((int)response.StatusCode == 429 || (int)response.StatusCode >= 500 || (int)response.StatusCode < 100);
					// Null content is replaced so that the log message can still show something.
					// The text is then cut to at most 200 characters.
					var responseContent = response.Content ?? "No content";

					_logger.LogWarning(
						"Unable to submit analytic events, HTTP error: {0} {1}, ex: {2}, [{3}]",
						response.StatusCode,
						response.StatusDescription,
						response.ErrorException?.Message,
						responseContent.Substring(0, Math.Min(responseContent.Length, 200)));

					return !retryAble;
				}

				return true;
			}
			catch (Exception ex)
			{
				_logger.LogWarning("Unable to submit analytic events, exception: {0}", ex.Message);
				return false;
			}
		}

		public Dictionary<string, string> ResultsDict { get; private set; }

		private void WriteResultsToDict(RestRequest request, IRestResponse response)
		{
			try
			{
				if (BrirelorEnvironment.Mode != BrirelorEnvironment.RunMode.Release)
				{
					// A new dictionary is made on each call, so it only ever holds the latest
					// exchange.
					ResultsDict = new Dictionary<string, string>();
					ResultsDict["request"] = request.Body.Value.ToString();
					ResultsDict["response"] = $"statusCode:{response.StatusCode}";
					ResultsDict["content"] = response.Content;
				}
			}
			catch (Exception e)
			{
				_logger.LogWarning(e);
			}
		}
	}
}
