/*
 * Runs the installer's startup steps and returns the process exit code. It logs the version, then
 * stops with 1 when admin rights are missing, showing a message unless silent. Otherwise it caches
 * InstallUtils.IsHPMachine, sets OOBE mode from the silent flag and sets the ASL language. Both
 * paths flush the log to file before returning.
 */
using System;
using System.Windows.Forms;

namespace HPSAInstallerUWP
{
    /// <summary>
    /// Entry point of the installer
    /// </summary>
    static class Program
    {
        internal static bool isHPMachine = false;

        // Summary:
        //     Runs the install steps; "/s" runs silently. Returns 1 without admin rights.
        [STAThread]
        static int Main(string[] args)
        {
            // The compare ignores case, so "/S" counts as silent too; ProgramTests relies on that.
            bool isSilent = Array.Exists(args, arg => String.Compare(arg, "/s", true) == 0);
            LogMessage("Installer version: " + InstallUtils.GetCurrentInstallerVersion());
            if (!InstallUtils.HasAdminRights())
            {
                LogMessage("User does not have admin rights, exiting");
                if (!isSilent)
                {
                    MessageBox.Show(InstallUtils.GetResourceTranslation("AdminRightsRequired"));
                }
                // Flushed before the early return so the refusal reaches the log file.
                Log.Instance.WriteLogToFile("");
                return 1;
            }
            isHPMachine = InstallUtils.IsHPMachine;
            InstallUtils.SetOOBEMode(isSilent);
            InstallUtils.setAslLanguage();
            Log.Instance.WriteLogToFile("");
            return 0;
        }

        internal static void LogMessage(string message)
        {
            Log.Instance.LogMessage(message);
        }
    }
}
