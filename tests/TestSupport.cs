using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

// The installer keeps its state in statics, the registry and the environment: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HPSAInstallerUWP.Tests
{
    static class TestSupport
    {
        internal static string NewTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "HPSAInstallerUWP.Tests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            return folder;
        }

        // Runs a program to its end and returns its exit code with what it printed.
        internal static int Run(string fileName, string arguments, string workingDirectory, IDictionary<string, string> environment, out string output)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workingDirectory
            };
            foreach (KeyValuePair<string, string> variable in environment)
                startInfo.Environment[variable.Key] = variable.Value;
            using (Process process = Process.Start(startInfo))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // The messages logged since the last write, read back through Log.WriteLogToFile.
        internal static string[] LogLines()
        {
            string name = "HPSAInstallerUWP.Tests-" + Guid.NewGuid() + ".txt";
            Log.Instance.WriteLogToFile(name);
            string path = Path.GetTempPath() + name;
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            return lines;
        }

        // Sets this thread's cultures and clears the language that InstallUtils cached.
        internal static void UseCulture(string uiCulture, string culture)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            typeof(InstallUtils).GetField("_aslLanguage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
        }
    }
}
