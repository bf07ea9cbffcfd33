using Brirelor.AppHelper;
using System;
using System.Threading.Tasks;

namespace Brirelor.App
{
    /// <summary>
    /// Start-up pieces of the platform: the safe DLL search order, the module and signature checks
    /// (their results are only logged), the install-id file and the installer's exit signal.
    /// </summary>
    public partial class BrirelorApp
    {
        private AppSignalMonitor _appSignalMonitor;

        /// <summary>
        /// Runs once the database is open, so the app-local folder exists.
        /// </summary>
        private void StartPlatform()
        {
            try
            {
                DLLHelper.SetLoadOrder();
            }
            catch (Exception ex)
            {
                ex.SendWarning("Safe DLL search order not set", _logger);
            }

            // Verifying every loaded module takes a while: it runs beside the start.
            Task.Run(() =>
            {
                try
                {
                    DLLHelper.CheckPreloaded();
                    CertificateHelper.CheckPreloaded(_logger);
                    _logger.LogInfo($"Signature valid: {CertificateHelper.KHasValidSignature}. {DLLHelper.GetListWithDetails()}");
                }
                catch (Exception ex)
                {
                    ex.SendWarning("Module checks failed", _logger);
                }
            });

            MigrationJson.CreateIfMissing();

            // Shuts the program down when the installer signals.
            _appSignalMonitor = new AppSignalMonitor();
            _appSignalMonitor.Start();
        }
    }
}
