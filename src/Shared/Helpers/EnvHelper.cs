using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Shared.Helpers
{
    /// <summary>
    /// The program's version and its folders.
    /// </summary>
    public static class EnvHelper
    {
        private static readonly Assembly _assembly = typeof(EnvHelper).Assembly;

        public static Version BrirelorVersion => _assembly.GetName().Version;

        public static string BrirelorInformationalVersion =>
            FileVersionInfo.GetVersionInfo(_assembly.Location).ProductVersion ?? BrirelorVersion.ToString();

        public static string BrirelorAppLocalFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Brirelor");

        public static string BrirelorAppLogFolder => Path.Combine(BrirelorAppLocalFolder, "Logs");

        public static string TestBrirelorRecordingsFolder => Path.Combine(BrirelorAppLocalFolder, "TestBrirelor");

        public static string WindowsIdentityName => $"{Environment.UserDomainName}\\{Environment.UserName}";
    }
}
