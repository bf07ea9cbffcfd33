using Brirelor.Models;
using DryIoc;
using System;
using System.IO;
using Xunit;

namespace Brirelor.Tests.WebView
{
    /// <summary>
    /// The values that the web pages keep (get_data / do_set_data), from the composition root with
    /// the database in a temp folder. (The page bridge itself cannot be built here: its handlers
    /// hold the WPF WebView2 control, whose assembly needs WPF to load.)
    /// </summary>
    public class WebViewStorageTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-webview-" + Guid.NewGuid().ToString("N"));

        public WebViewStorageTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private IContainer Open() => ProgramContainer.Open(_folder);

        [Fact]
        public void ValuesThePageSets_AreReadInTheNextRun_TheLatestOnly()
        {
            using (var run = Open())
            {
                var storage = run.Resolve<IWebViewStorage>();
                storage.Set("intro_seen", "no");
                storage.Set("intro_seen", "yes");
            }

            using (var run = Open())
            {
                var storage = run.Resolve<IWebViewStorage>();
                Assert.Equal("yes", storage.Get("intro_seen"));
                Assert.Null(storage.Get("step"));
            }
        }
    }
}
