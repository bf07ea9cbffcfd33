/*
 * Checks the Authenticode signatures of assemblies loaded into the process and of any given file.
 * CheckPreloaded walks the assemblies already loaded and passes each file path to
 * DLLHelper.TrustModuleOrExit, keeping the result for the app's own assembly in
 * KHasValidSignature. RegisterCallBack hooks AssemblyLoad so that later loads go through the same
 * call, and UnregisterCallBack removes that hook. HasValidSignature and CheckSignature both build
 * an X509 chain for a file's signer certificate, ignoring time validity and skipping revocation.
 * Only HasValidSignature also checks the signer's subject.
 */
#nullable enable

using Brirelor.Common.Abstractions;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace Brirelor.AppHelper
{
    public class CertificateHelper
    {


        /// <summary>
        /// Set by CheckPreloaded only when the app's assembly (brirelor.*) is seen; stays null if
        /// none is loaded.
        /// </summary>
        public static bool? KHasValidSignature;

        /// <summary>
        /// Lets UnregisterCallBack skip the unsubscribe when RegisterCallBack was never called.
        /// </summary>
        private static bool s_CallBackSet;

        /// <summary>
        /// The AssemblyLoad handler uses this because it has no logger parameter. While it is null,
        /// that handler logs nothing.
        /// </summary>
        public static ILogger? Logger;

        public static void CheckPreloaded(ILogger? logger = null)
        {
            // Assemblies are visited in load order; dynamic assemblies are skipped, so every
            // assembly with a file is checked here.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic)
                {
                    // A dynamic assembly has no file Location, so only its name is logged and no
                    // signature check is made.
                    logger?.LogInfo($"{asm.GetName()}");
                    continue;
                }
                var r = DLLHelper.TrustModuleOrExit(asm.Location);
                // The comparison is case-insensitive only through ToLower, and uses the file name
                // alone without its extension: on .NET the app's assembly is Brirelor.dll beside the
                // Brirelor.exe host.
                if (Path.GetFileNameWithoutExtension(asm.Location).ToLower() == "brirelor")
                {
                    // If more than one loaded file has this name, the last one visited decides the
                    // value.
                    KHasValidSignature = r;
                }
            }
        }

        public static void RegisterCallBack()
        {
            s_CallBackSet = true;
            // Each call subscribes again. After two calls, every later load runs the handler
            // twice.
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
        }
        public static void UnregisterCallBack(ILogger? logger = null)
        {
            if (!s_CallBackSet)
            {
                return;
            }
            AppDomain.CurrentDomain.AssemblyLoad -= CurrentDomain_AssemblyLoad;
        }
        private static void CurrentDomain_AssemblyLoad(object? sender, AssemblyLoadEventArgs? args)
        {
            // args is assumed non-null. Only assemblies loaded after RegisterCallBack reach this
            // handler; earlier ones need CheckPreloaded.
            Logger?.LogInfo($"IsFullyTrusted:{args!.LoadedAssembly.IsFullyTrusted}");
            DLLHelper.TrustModuleOrExit(args.LoadedAssembly.Location);
        }

        /// <summary>
        /// If the System Validity check is needed, this method should be used
        /// </summary>
        public static bool HasValidSignature()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // If the assembly has no AssemblyProductAttribute, attr is null and attr.Product
                // below throws; the catch turns that into false.
                var attr = assembly.GetCustomAttribute<AssemblyProductAttribute>()!;
                // Reads the signer certificate embedded in the file. For an unsigned file this
                // throws, and the method returns false.
                var cert = X509Certificate.CreateFromSignedFile(assembly.Location);
                var c2 = new X509Certificate2(cert);
                // Expired or not-yet-valid certificates are accepted and revocation is not looked
                // up, so only the trust path to a root is checked.
                X509Chain chain = new()
                {
                    ChainPolicy =
                    {
                        VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid,
                        RevocationMode = X509RevocationMode.NoCheck
                    }
                };

                if (!chain.Build(c2))
                {
                    return false;
                }

                // The subject must contain the quoted CN form. With a Product value P, it looks
                // for CN="P Technologies, Inc" with the quotes included, so a subject written
                // without quotes fails.
                if (cert!.Subject.Contains($"CN=\"{attr.Product} Technologies, Inc\""))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }


        public static bool CheckSignature(string filePath, ILogger? logger, out string outMessage)
        {
            // Stays empty on success. On failure it holds either the chain statuses or the
            // exception message.
            outMessage = "";
            try
            {
                var cert = X509Certificate.CreateFromSignedFile(filePath);
                var c2 = new X509Certificate2(cert);
                X509Chain chain = new()
                {
                    ChainPolicy =
                    {
                        VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid,
                        RevocationMode = X509RevocationMode.NoCheck
                    }
                };

                if (!chain.Build(c2))
                {
                    outMessage = $"Certificate chain verification failed:";
                    logger?.LogError(outMessage);
                    foreach (var chainStatus in chain.ChainStatus)
                    {
                        // Each status adds an entry, for example "Certificate chain verification
                        // failed: | UntrustedRoot - <information>".
                        outMessage += $" | {chainStatus.Status} - {chainStatus.StatusInformation}";
                        logger?.LogInfo(chainStatus.StatusInformation);
                    }

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                logger?.LogError(ex);
                // This covers unsigned or unreadable files: CreateFromSignedFile throws and its
                // message is returned.
                outMessage = ex.Message;
                return false;
            }
        }
    }
}
