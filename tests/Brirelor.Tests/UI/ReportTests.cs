/*
 * Tests sending a problem report against the back-end fixture, whose URL is written into the
 * ReportsServiceUrl setting before each test. SendAsync is given a temp folder. The test then
 * opens the zip it wrote and checks report.txt for the source and the message. It also checks the
 * status text, and asks the fixture's /test/reports endpoint what was uploaded, matching the key
 * and the size.
 */
using Brirelor.Tests.BackEnd;
using Brirelor.UI.ViewModels;
using Shared.Analytics;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace Brirelor.Tests.UI
{
    /// <summary>
    /// Sending a problem report (the report window's Send): the zip written into the folder and
    /// uploaded to the reports bucket, here the back-end stand-in named by the setting
    /// ReportsServiceUrl.
    /// </summary>
    public class ReportTests : IClassFixture<BackendFixture>, IDisposable
    {
        private readonly BackendFixture _backend;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-reports-" + Guid.NewGuid().ToString("N"));

        public ReportTests(BackendFixture backend)
        {
            _backend = backend;
            // Settings.Default is shared by the whole process; it is set in the constructor, so it
            // is set again for each test.
            Properties.Settings.Default.ReportsServiceUrl = backend.Url;
        }

        public void Dispose()
        {
            // The constructor does not create the folder, so it exists only if a send wrote into
            // it.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public async Task Send_WritesTheReportZip_AndUploadsItUnderTheManualReportsPrefix()
        {
            var report = new ReportViewModel(ReportSource.InvalidCertification, null, "The update failed its signature check.");

            Assert.True(await report.SendAsync(_folder));

            Assert.Equal(_folder, Path.GetDirectoryName(report.ReportFilePath));
            using (var zip = ZipFile.OpenRead(report.ReportFilePath))
            using (var reader = new StreamReader(zip.GetEntry("report.txt").Open()))
            {
                var text = reader.ReadToEnd();
                Assert.Contains("Source: InvalidCertification", text);
                Assert.Contains("The update failed its signature check.", text);
            }
            // Compared with the translated text by key, so the test does not depend on the
            // wording.
            Assert.Equal(TranslationSourceViewModel.Instance["ReportSent"], report.StatusText);

            using var http = new HttpClient();
            var reports = JsonNode.Parse(await http.GetStringAsync(_backend.Url + "/test/reports"))["data"].AsArray();
            // The upload key is the manual-reports prefix plus the zip's file name. The size check
            // shows the whole local zip was uploaded.
            var key = "brirelor-app/win/reports/manual/" + Path.GetFileName(report.ReportFilePath);
            var uploaded = Assert.Single(reports, r => (string)r["key"] == key);
            Assert.Equal(new FileInfo(report.ReportFilePath).Length, (long)uploaded["size"]);
        }
    }
}
