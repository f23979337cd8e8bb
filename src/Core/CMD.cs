/*
 * Runs shell commands through cmd.exe without a window. It also builds InstallUtil calls that
 * install or uninstall a service executable, and waits for those to finish.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Core
{
    public static class CMD
    {
        /// <summary>
        /// Taken from the running runtime's directory, so InstallUtil matches the framework the
        /// process uses.
        /// </summary>
        private static string InstallUtilPath => Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "InstallUtil.exe");

        public static void Run(string command, bool waitForExit)
        {
            using (var process = Process.Start(new ProcessStartInfo("cmd.exe", $"/C {command}") { CreateNoWindow = true, UseShellExecute = false }))
            {
                // When not waiting, the Process object is disposed at once, which releases only
                // the handle while the command keeps running.
                if (waitForExit)
                    process.WaitForExit();
            }
        }

        public static void RunInstallService(string exePath)
            => Run($"\"{InstallUtilPath}\" \"{exePath}\"", true);

        public static void RunUninstallService(string exePath)
            => Run($"\"{InstallUtilPath}\" /u \"{exePath}\"", true);
    }
}
