using Brirelor.AppHelper;
using Newtonsoft.Json.Linq;
using Shared.Helpers;
using System;
using System.IO;
using Xunit;

namespace Brirelor.Tests.Platform
{
    /// <summary>
    /// The install-id file, written into a temp app-local folder: on Linux the local app data folder
    /// is <c>$XDG_DATA_HOME</c>, which the test points at its own folder while the file is written.
    /// In the static-services collection because the variable is the whole process's.
    /// </summary>
    [Collection("Static services")]
    public class MigrationJsonTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-migration-" + Guid.NewGuid().ToString("N"));

        public MigrationJsonTests()
        {
            // GetFolderPath gives an empty path for a folder that does not exist.
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void CreateIfMissing_WritesTheInstallIdsOnce()
        {
            // Read before the folder is switched, so the random id stays where the other tests keep it.
            string randomId = InstallationID.KIID;
            string fileName;
            string first;
            string previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _folder);
            try
            {
                Directory.CreateDirectory(EnvHelper.BrirelorAppLocalFolder);
                fileName = Path.Combine(EnvHelper.BrirelorAppLocalFolder, "migration.json");
                Assert.StartsWith(_folder, fileName);

                MigrationJson.CreateIfMissing();
                first = File.ReadAllText(fileName);
                File.WriteAllText(fileName, "kept");
                MigrationJson.CreateIfMissing();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            }

            var ids = JObject.Parse(first)["install_id"];
            Assert.Equal(InstallationID.HWID, (string)ids["device_id"]);
            Assert.Equal(randomId, (string)ids["random_id"]);
            Assert.Equal("kept", File.ReadAllText(fileName));
        }
    }
}
