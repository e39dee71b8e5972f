using Dornenor.Loggers;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Dornenor.Services
{
    /// <summary>
    /// Provides detection and upgrade services for the Web View WebView2 runtime component
    /// </summary>
    public class WebView2RuntimeService
    {
        /// <summary>
        /// This is the claim added to the user principal when elevated 
        /// </summary>
        private const string ADMIN_CLAIM = "S-1-5-32-544";

        /// <summary>
        /// The logger used by the WebView2 runtime service
        /// </summary>
        private Logger Logger { get; }

        /// <summary>
        /// Constructs a new instance of the <see cref="WebView2RuntimeService"/> class
        /// </summary>
        /// <param name="logger">The logger used by the WebView2 runtime service</param>
        public WebView2RuntimeService(Logger logger)
        {
            this.Logger = logger;
        }

        /// <summary>
        /// Checks the installed version of the WebView2 runtime and will update if the version is older than the version specified
        /// </summary>
        /// <param name="pathToInstaller">The path to the WebView2 runtime installer</param>
        /// <param name="minVersion">The minimum version of the runtime required</param>
        public async Task EnsureWebView2RuntimeVersion(string pathToInstaller, string minVersion)
        {
            // Returns early when the runtime already meets the minimum, or when a per-machine
            // install cannot be changed by a non-admin user, so the installer is never started in
            // either case.
            if (this.IsWebView2RuntimeInstalled(minVersion))
            {
                return;
            }

            // ConfigureAwait(false) lets the rest of the method continue off the caller's context,
            // so the UI thread is not held while the installer runs.
            await this.InstallWebView2Runtime(pathToInstaller).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks the installed version of the WebView2 runtime and will update if the version is older than the version specified
        /// </summary>
        /// <param name="pathToInstaller">The path to the WebView2 runtime installer</param>
        /// <param name="minVersion">The minimum version of the runtime required</param>
        public async Task EnsureWebView2RuntimeVersion(string pathToInstaller, Version minVersion)
        {
            if (IsWebView2RuntimeInstalled(minVersion))
            {
                return;
            }

            await this.InstallWebView2Runtime(pathToInstaller).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks whether the installed WebView2 runtime version is above the provided minimum
        /// </summary>
        /// <param name="minVersion">The minimum version of the WebView2 runtime required</param>
        /// <returns>Whether the installed WebView2 runtime meets or exceeds the minimum version</returns>
        public bool IsWebView2RuntimeInstalled(string minVersion)
        {
            // A version string that does not parse is only logged, and the parse leaves
            // minVersionObj null, so the static overload returns false and the caller goes on to
            // run the installer.
            if (!Version.TryParse(minVersion, out Version minVersionObj))
            {
                this.Logger.Log("Requested WebView2 runtime minimum version is not a valid version number");
            }

            return IsWebView2RuntimeInstalled(minVersionObj);
        } // IsWebView2RuntimeInstalled

        /// <summary>
        /// Checks whether the installed WebView2 runtime version is above the provided minimum
        /// </summary>
        /// <param name="minVersion">The minimum version of the WebView2 runtime required</param>
        /// <returns>Whether the installed WebView2 runtime meets or exceeds the minimum version</returns>
        public static bool IsWebView2RuntimeInstalled(Version minVersion)
        {
            // Treats a missing minimum as "not installed" rather than throwing.
            if (minVersion == null)
            {
                return false;
            }

            (Version currentVersion, bool isPerMachineInstall) = GetCurrentVersion();

            if (currentVersion == null)
            {
                // No runtime installed or unable to determine the version
                return false;
            }

            bool isAboveMinVersion = currentVersion >= minVersion;

            // Reports an outdated per-machine runtime as installed for non-admin users. Without
            // this, InstallWebView2Runtime would only log and return, and the check would fail
            // again on every start.
            if (!isAboveMinVersion && isPerMachineInstall && !IsCurrentUserAdmin())
            {
                // Current version is less current than the min but we can't do anything about it because this is a per machine installation
                // and the current user does not have admin rights
                // Don't prompt the user to install because it would fail and would not be able to install for the current user, only elevated users
                return true;
            }

            return isAboveMinVersion;
        } // IsWebView2RuntimeInstalled

        /// <summary>
        /// Runs a WebView2 runtime installer with the given path
        /// </summary>
        /// <param name="pathToInstaller">The path to the WebView2 runtime installer</param>
        /// <remarks>Logs and returns without installing if the runtime requires elevation to install but the current user is not elevated</remarks>
        public async Task InstallWebView2Runtime(string pathToInstaller)
        {
            // "/install" is passed to the installer unchanged; no silent flag is added here.
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = pathToInstaller,
                Arguments = "/install"
            };

            // Only a per-machine install needs elevation. A per-user install, or no install at
            // all, runs the installer under the current user.
            if (!string.IsNullOrEmpty(ScanPerMachineInstall()))
            {
                if (!IsCurrentUserAdmin())
                {
                    Logger.Log("Unable to update WebView2 runtime, user does not have permissions");
                    return;
                }

                // The "runas" verb asks for elevation through the shell when the process starts.
                startInfo.Verb = "runas";
                startInfo.UseShellExecute = true;
            }

            // Waiting for the installer to exit blocks a thread, so the wait runs on the thread
            // pool instead of the caller's thread.
            await Task.Run(() =>
            {
                // Process.Start can return null when no new process is started; there is then
                // nothing to wait for.
                using (Process process = Process.Start(startInfo))
                {
                    process?.WaitForExit();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks the machine and user installations of the then runtime and get the current version, if installed
        /// </summary>
        /// <returns>The currently installed version and whether or not it is for a machine installation</returns>
        public static (Version currentVersion, bool isPerMachineInstall) GetCurrentVersion()
        {
            // Both locations are read because the runtime can be installed for the machine, for
            // the user, or for both.
            string perUserInstallVersion = ScanPerUserInstall();
            string perMachineInstallVersion = ScanPerMachineInstall();

            bool isPerMachineInstall = !string.IsNullOrEmpty(perMachineInstallVersion);
            // A per-machine version takes precedence over a per-user one.
            // ReadWebView2RuntimeVersionFromRegistry returns null rather than an empty string, so
            // ?? falls back as intended.
            string versionString = perMachineInstallVersion ?? perUserInstallVersion;

            if (string.IsNullOrEmpty(versionString))
            {
                // Unable to get a version from either the per user or machine registry
                return (null, isPerMachineInstall);
            }

            // A registry value that does not parse as a version is treated the same as having no
            // version.
            if (!Version.TryParse(versionString, out Version currentVersion))
            {
                return (null, isPerMachineInstall);
            }

            return (currentVersion, isPerMachineInstall);
        }

        /// <summary>
        /// Reads the WebView2 runtime version from the user configuration registry key
        /// </summary>
        /// <returns>The per user installation version or null if unable to determine the version</returns>
        private static string ScanPerUserInstall()
        {
            return ReadWebView2RuntimeVersionFromRegistry(new[] { @"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}" }, "pv");
        } // ScanPerUserInstall

        /// <summary>
        /// Reads the WebView2 runtime version from the per machine installation registry key
        /// </summary>
        /// <returns>The per machine installation version or null if unable to determine the version</returns>
        private static string ScanPerMachineInstall()
        {
            return ReadWebView2RuntimeVersionFromRegistry(new[] { @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}" }, "pv");
        } // ScanPerMachineInstall

        /// <summary>
        /// Gets the WebView2 runtime version from the registry value(s) provided
        /// </summary>
        /// <param name="keyNames">The key to query the registry at</param>
        /// <param name="valueName">The name of the value to read</param>
        /// <returns>The version of the WebView2 runtime or null if not installed</returns>
        private static string ReadWebView2RuntimeVersionFromRegistry(string[] keyNames, string valueName = "pv")
        {
            foreach (var keyName in keyNames)
            {
                // Registry.GetValue returns null when the value is missing and also when the key
                // does not exist, so absent keys need no separate handling.
                object value = Registry.GetValue(keyName, valueName, null);

                if (value != null)
                {
                    string versionString = Convert.ToString(value, CultureInfo.InvariantCulture);


                    if (!string.IsNullOrEmpty(versionString) && versionString != "0.0.0.0")
                    {
                        return versionString;
                    }
                }
            }

            return null;
        } // ReadWebView2RuntimeVersionFromRegistry

        /// <summary>
        /// Checks whether the current user is an administrative user
        /// </summary>
        /// <returns>Whether the current user is an administrator</returns>
        private static bool IsCurrentUserAdmin()
        {
            using (WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'WindowsPrincipal' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                // IsInRole reflects the current token, so a filtered token that is not elevated
                // normally fails this check.
                if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                {
                    return true;
                }

                // Will need to check if the user logged in using the local Admin account and if so consider it elevated
                // The user will have the claim elevated and the SID of the administrators group.
                return principal.Claims.FirstOrDefault(claim => claim.Value == ADMIN_CLAIM) != null;
#pragma warning restore CA1416
            }
        } // IsCurrentUserAdmin
    } // WebView2RuntimeService
} // Dornenor.Services
