using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Brirelor.AppHelper;
using Brirelor.Aws;
using Brirelor.Common.Abstractions;
using Shared.Analytics;
using Shared.Helpers;

namespace Brirelor.UI.ViewModels
{
    /// <summary>
    /// A problem report: the user's text, the program's version and installation, and the
    /// program's logs, packed in one zip file. Sending uploads the file to the reports bucket
    /// (<see cref="S3Helper"/>); the file stays in the reports folder whether or not it was sent.
    /// </summary>
    public class ReportViewModel : BindableBase
    {
        private readonly ILogger _logger = LogWrapper.GetLogger(nameof(ReportViewModel));
        private readonly ReportSource? _source;
        private readonly object _attachment;
        private string _reportText;
        private string _statusText;
        private bool _isSending;
        private RelayCommand _sendCommand;

        /// <param name="source">What asks for the report; null for a report the user starts (the menu).</param>
        /// <param name="attachment">The path of a file to pack with the report, if any.</param>
        /// <param name="reportText">The text the report starts with.</param>
        public ReportViewModel(ReportSource? source, object attachment = null, string reportText = null)
        {
            _source = source;
            _attachment = attachment;
            _reportText = reportText;
        }

        #region Properties

        public string ReportText
        {
            get => _reportText;
            set
            {
                if (_reportText != value)
                {
                    _reportText = value;
                    RaisePropertyChanged(nameof(ReportText));
                }
            }
        }

        /// <summary>
        /// The outcome of the last send, for the window.
        /// </summary>
        public string StatusText
        {
            get => _statusText;
            private set
            {
                _statusText = value;
                RaisePropertyChanged(nameof(StatusText));
            }
        }

        public bool IsSending
        {
            get => _isSending;
            private set
            {
                _isSending = value;
                RaisePropertyChanged(nameof(IsSending));
            }
        }

        /// <summary>
        /// The zip file written last; null before the first one.
        /// </summary>
        public string ReportFilePath { get; private set; }

        /// <summary>
        /// The folder where sent reports are kept: Reports in the local app folder.
        /// </summary>
        public static string ReportsFolder => Path.Combine(EnvHelper.BrirelorAppLocalFolder, "Reports");

        #endregion

        #region Commands

        public ICommand SendCommand => _sendCommand ?? (_sendCommand = new RelayCommand(
            param => _ = SendAsync(ReportsFolder),
            param => !IsSending));

        #endregion

        #region Public methods

        /// <summary>
        /// Writes the report zip into the folder (created if missing): report.txt and the log files.
        /// </summary>
        public void GenerateReportFile(string folderPath)
        {
            Directory.CreateDirectory(folderPath);
            // A diagnose report ends in "Diagnose.zip": the diagnose recorder keeps the newest of those.
            var path = Path.Combine(folderPath, $"Brirelor_Report_{DateTime.Now:yyyyMMdd_HHmmss_fff}{(_source == ReportSource.Diagnosis ? "_Diagnose" : "")}.zip");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                var entry = zip.CreateEntry("report.txt");
                using (var writer = new StreamWriter(entry.Open(), Encoding.UTF8))
                {
                    writer.WriteLine($"Source: {(_source.HasValue ? _source.Value.ToString() : "User")}");
                    writer.WriteLine($"Time (UTC): {DateTime.UtcNow:o}");
                    writer.WriteLine($"Version: {EnvHelper.BrirelorInformationalVersion}");
                    writer.WriteLine($"Installation: {InstallationID.ID}");
                    writer.WriteLine($"OS: {SystemInfo.WinVersion}");
                    writer.WriteLine();
                    writer.WriteLine(ReportText);
                }

                if (Directory.Exists(EnvHelper.BrirelorAppLogFolder))
                {
                    foreach (var log in Directory.GetFiles(EnvHelper.BrirelorAppLogFolder, "*.log"))
                    {
                        AddFile(zip, log, "Logs/" + Path.GetFileName(log));
                    }
                }

                if (_attachment is string attachmentPath && File.Exists(attachmentPath))
                {
                    AddFile(zip, attachmentPath, Path.GetFileName(attachmentPath));
                }
            }

            ReportFilePath = path;
            _logger.LogInfo($"Report written: {path}");
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Writes the report into the folder and uploads it; true when the upload succeeded.
        /// </summary>
        internal async Task<bool> SendAsync(string folderPath)
        {
            IsSending = true;
            StatusText = TranslationSourceViewModel.Instance["ReportSending"];
            var sent = false;
            try
            {
                GenerateReportFile(folderPath);
                sent = await S3Helper.UploadReportedBugFile(ReportFilePath);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "The report could not be written.");
            }

            StatusText = sent
                ? TranslationSourceViewModel.Instance["ReportSent"]
                : string.Format(TranslationSourceViewModel.Instance["ReportKept"], ReportFilePath ?? folderPath);
            IsSending = false;
            return sent;
        }

        /// <summary>
        /// The log file is open for writing by the program itself, hence the shared read.
        /// </summary>
        private static void AddFile(ZipArchive zip, string path, string entryName)
        {
            using (var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var target = zip.CreateEntry(entryName).Open())
            {
                source.CopyTo(target);
            }
        }

        #endregion
    }
}
