/*
 * Exposes a diagnose toggle and two commands. When the app's diagnose mode includes Mic or
 * Speaker, the constructor builds a recorder that the toggle starts and stops. When the recorder
 * reports that it stopped, a diagnosis report is written into its folder and the open-folder
 * command becomes executable. Flagging an issue is possible only if the recorder's disk check
 * passed, and only once.
 */
using System.Diagnostics;

using System.Windows.Input;

using Brirelor.AppHelper;
using Brirelor.App;
using Brirelor.Models;

using Brirelor.Services;

namespace Brirelor.UI.ViewModels
{
    public class DiagnoseControlViewModel : BindableBase
    {
        private readonly DiagnoseRecorder _diagnoseRecorder;
        private RelayCommand _openDebugFolderCommand;
        private RelayCommand _flagAnIssueCommand;
        private bool _flagAnIssueAvailable;
        private bool _openDebugFolderAvailable;
        private bool _diagnoseModeAvailable;
        private string _diagnosePath;

        public bool DiagnoseModeAvailable
        {
            get => _diagnoseModeAvailable;
            set
            {
                // Starting or stopping happens only on a real change, and is skipped when no
                // recorder was created.
                if (value != _diagnoseModeAvailable)
                {
                    _diagnoseModeAvailable = value;
                    RaisePropertyChanged("DiagnoseModeAvailable");
                    if (_diagnoseModeAvailable)
                        _diagnoseRecorder?.StartProcessing();
                    else
                        _diagnoseRecorder?.StopProcessing();
                }
            }
        }

        public DiagnoseControlViewModel()
        {
            if (BrirelorApp.DiagnoseMode.HasFlag(DiagnoseMode.Mic) || BrirelorApp.DiagnoseMode.HasFlag(DiagnoseMode.Speaker))
            {
                var diagnoseRecorderConfig = new DiagnoseRecorderConfig();
                _diagnosePath = diagnoseRecorderConfig.Folder;

                diagnoseRecorderConfig.Mode = BrirelorApp.DiagnoseMode;

                _diagnoseRecorder = new DiagnoseRecorder(diagnoseRecorderConfig);
                if (_diagnoseRecorder.CheckDisk())
                    _flagAnIssueAvailable = true;

                _diagnoseRecorder.DiagnoseRecorderStopped += DiagnoseRecorderStopped;
            }

            // The field is already false here, so this set changes nothing and neither starts nor
            // stops the recorder.
            DiagnoseModeAvailable = false;
        }

        private void DiagnoseRecorderStopped(object sender, System.EventArgs e)
        {
            var reportViewModel = new ReportViewModel(Shared.Analytics.ReportSource.Diagnosis);
            reportViewModel.GenerateReportFile(_diagnosePath);
            // The report is written on the thread that raised the stop event. Only the flag update
            // goes through the application dispatcher, and it is skipped when there is no current
            // application.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                _openDebugFolderAvailable = true;
            });
        }

        /// <summary>
        /// Executable once a report has been generated. The path is null when no recorder was
        /// created.
        /// </summary>
        public ICommand OpenDebugFolderCommand => _openDebugFolderCommand ??
                                                (_openDebugFolderCommand = new RelayCommand(param =>
                                                    Process.Start("explorer.exe", _diagnosePath), param2 => _openDebugFolderAvailable));

        /// <summary>
        /// Enabled only when a recorder exists and its disk check passed, so _diagnoseRecorder is
        /// set whenever this runs. It disables itself after one use.
        /// </summary>
        public ICommand FlagAnIssueCommand => _flagAnIssueCommand ??
                                            (_flagAnIssueCommand = new RelayCommand(param1 =>
                                            {
                                                _diagnoseRecorder.FlagAnIssue();
                                                _flagAnIssueAvailable = false;
                                            },
                                                param2 => _flagAnIssueAvailable));
    }
}
