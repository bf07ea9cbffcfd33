/*
 * Settings for DiagnoseRecorder: recordings go to a Diagnose folder under the app's local folder
 * in two-minute segments, keeping at most 10 folders and needing over 5 GB free.
 */
using System;
using System.IO;
using Brirelor.Models;
using Shared.Helpers;

namespace Brirelor.AppHelper
{
    public class DiagnoseRecorderConfig
    {
        private const string PATH = "Diagnose";

        public string Folder;

        public DiagnoseMode Mode;

        public TimeSpan Duration;

        public int MaxFolderCount = 10;

        public int MinDiskFreeSpaceInGB = 5;

        public DiagnoseRecorderConfig()
        {
            Folder = System.IO.Path.Combine(EnvHelper.BrirelorAppLocalFolder, PATH);
            Duration = TimeSpan.FromMinutes(2);

        }
    }
}
