using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Helpers
{
    /// <summary>
    /// Identifiers of this installation: a random id kept in the local folder and a hardware id of the machine.
    /// </summary>
    public static class InstallationID
    {
        private const string FILE_NAME = "installation.id";
        private static readonly Lazy<string> _kiid = new Lazy<string>(LoadOrCreate);

        public static string ID => KIID;

        public static string KIID => _kiid.Value;

        public static string HWID =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.ProcessorCount))).Substring(0, 32);

        private static string LoadOrCreate()
        {
            var fileName = Path.Combine(EnvHelper.BrirelorAppLocalFolder, FILE_NAME);
            if (File.Exists(fileName))
            {
                var stored = File.ReadAllText(fileName).Trim();
                if (stored.Length > 0) { return stored; }
            }

            var id = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(EnvHelper.BrirelorAppLocalFolder);
            File.WriteAllText(fileName, id);
            return id;
        }
    }
}
