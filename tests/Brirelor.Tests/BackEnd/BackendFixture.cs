using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Brirelor.Models;
using Xunit;

namespace Brirelor.Tests.BackEnd
{
    /// <summary>
    /// Runs the back-end stand-in (stubs/Backend, built with the tests) on a free loopback port.
    /// </summary>
    public sealed class BackendFixture : IDisposable
    {
        private readonly Process _server;

        /// <summary>
        /// The port is picked once per fixture, so the server's `--urls` argument and every request
        /// use the same address.
        /// </summary>
        public string Url { get; } = $"http://127.0.0.1:{FreePort()}";

        public BackendFixture()
        {
            // The back-end's assembly path comes from the test assembly's `AssemblyMetadata` entry
            // keyed `BackendDll`; `Single` throws if there is none or more than one.
            var dll = typeof(BackendFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "BackendDll").Value;
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false };
            start.ArgumentList.Add(dll);
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add(Url);
            // ASP.NET Core reads the double underscore as the `Logging:LogLevel:Default` setting,
            // which limits the server's console output to warnings.
            start.Environment["Logging__LogLevel__Default"] = "Warning";
            _server = Process.Start(start);

            using var http = new HttpClient();
            // Polls every 100 ms. The exception filter stops catching from attempt 100 (about 10
            // s) or once the server has exited, so the constructor throws instead of waiting
            // forever.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    http.GetAsync(Url + "/test/events").Result.EnsureSuccessStatusCode();
                    return;
                }
                catch (Exception) when (attempt < 100 && !_server.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, which is read before the
            // listener is stopped.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public async Task PostAsync(string path, string json = null)
        {
            using var http = new HttpClient();
            (await http.PostAsync(Url + path, json == null ? null : new StringContent(json))).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Signs the account in as the program does: installation (if none), sign-in page, link.
        /// </summary>
        public static async Task SignInAsync(IAccountManager accountManager, string email)
        {
            string signInUrl = null;
            // The callback stores the URL, and the next line reads it, so the callback must run
            // before `RequestLogin` returns.
            accountManager.RequestLogin(url => signInUrl = url);
            await accountManager.HandleLinkAsync(await SignInInBrowser(signInUrl, email));
        }

        /// <summary>
        /// Waits (at most 10 s) for what the program does on a thread of its own.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            for (var waited = 0; !condition() && waited < 10000; waited += 50)
            {
                Thread.Sleep(50);
            }
            // Checks the condition once more, so a timeout fails the test.
            Assert.True(condition());
        }

        /// <summary>
        /// What the browser does on the sign-in page: opens it, sends the email and gets the link the
        /// server redirects to.
        /// </summary>
        public static async Task<string> SignInInBrowser(string signInUrl, string email)
        {
            // Redirects are not followed, so the reply keeps the `Location` header holding the
            // link.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            (await http.GetAsync(signInUrl)).EnsureSuccessStatusCode();
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["installation_id"] = HttpUtility.ParseQueryString(new Uri(signInUrl).Query)["installation_id"],
                ["email"] = email
            });
            // The absolute path `/signin` replaces the sign-in URL's path and query and keeps its
            // host and port.
            var reply = await http.PostAsync(new Uri(new Uri(signInUrl), "/signin"), form);
            Assert.Equal(HttpStatusCode.Redirect, reply.StatusCode);
            return reply.Headers.Location.OriginalString;
        }

        public void Dispose()
        {
            _server.Kill(true);
            _server.Dispose();
        }
    }
}
