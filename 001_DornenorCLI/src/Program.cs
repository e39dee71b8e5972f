/*
 * Parses the arguments as launch or open options. If they parse, it starts the packaged Dornenor
 * executable with the same arguments; if not, it prints generated help and returns 1, or 0 when
 * help or version was asked for. Before starting the executable it probes a named mutex to learn
 * whether an instance is already running. If one is, it waits for the started process to exit; if
 * not, it polls until the new process shows a main window.
 */
#pragma warning disable IDE0060

using Dornenor.Activations.CommandLine.CLIConfig;

using CommandLine;

using System;
using System.Diagnostics;
using System.Threading;

using Windows.ApplicationModel;
using Windows.Storage;

using static Dornenor.Config.AppConfiguration;

namespace Dornenor.CLI
{
    internal sealed class Program
    {
        private static bool IsDornenorRunning
        {
            get
            {
                using var mutex = new Mutex(false, AppId);
                try
                {
                    // A zero timeout probes without blocking, and failing to get the mutex named
                    // by AppId means another process holds it.
                    return mutex.WaitOne(0, exitContext: false) is false;
                }
                catch (AbandonedMutexException)
                {
                    return mutex.WaitOne(0, exitContext: false) is false;
                }
            }
        }

        private static IStorageFolder InstalledFolder => Package.Current.InstalledLocation;

        private static string DornenorExe => $@"{InstalledFolder.Path}\Dornenor\Dornenor.exe";

        public static int Main(string[] args)
        {
            using var parser = new Parser(settings =>
            {
                // With a null writer the parser prints nothing itself, so DisplayHelp is the only
                // place help text is written.
                settings.HelpWriter = null;
                settings.AutoHelp = true;
                settings.AutoVersion = true;
                settings.GetoptMode = true;
            });

            var result = parser.ParseArguments<LaunchOptions, OpenOptions>(args);

            return result.MapResult((object _) =>
            {
                LaunchDornenor(args);
                return 0;
            }, (errs) =>
            {
                DisplayHelp(result);
                // Asking for help or version is not a failure, so only real parse errors give exit
                // code 1.
                return errs.IsHelp() || errs.IsVersion() ? 0 : 1;
            });
        }

        private static void LaunchDornenor(string[] args = null)
        {
            // Each argument is handed on as it is, whatever quotes or backslashes it holds.
            var startInfo = new ProcessStartInfo(DornenorExe, args ?? Array.Empty<string>());

            // Read before the start, since the new instance takes the mutex itself.
            var isDornenorRunning = IsDornenorRunning;

            using var process = Process.Start(startInfo);

            // Directly wait for exit when Dornenor is already running
            if (isDornenorRunning)
            {
                process.WaitForExit();
                return;
            }

            var retries = 0;

            // Wait up to 10s for MainWindowHandle to become non-zero or process to exit
            try
            {
                while (process.MainWindowHandle == IntPtr.Zero && retries < 100)
                {
                    // Refresh is needed because Process caches MainWindowHandle, so without it the
                    // loop would keep seeing zero.
                    process.Refresh();
                    retries++;

                    Thread.Sleep(100);
                }
            }
            catch (InvalidOperationException) // Thrown if the process terminates
            {
                return;
            }
        }

        /// <summary>
        /// Help lines wrap at 80 columns.
        /// </summary>
        private static void DisplayHelp<T>(ParserResult<T> result) => Console.WriteLine(CommandLine.Text.HelpText.AutoBuild(result, (h) =>
        {
            h.AutoHelp = true;
            h.AutoVersion = false;

            return h;
        }, 80));
    }
}
