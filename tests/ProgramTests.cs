/*
 * Starts the built installer under mono with its own temp folder and registry and without admin
 * rights. The test expects exit code 1 and exactly one HPSA_Setup_*.txt log holding the version
 * and the refusal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace HPSAInstallerUWP.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void SilentStartWithoutAdminRightsExitsWithOneAndLeavesItsLog()
        {
            string folder = TestSupport.NewTempFolder();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HPSAInstallerUWP.exe");
            // TMPDIR points the log at the test folder, and MONO_REGISTRY_PATH keeps registry
            // writes out of the shared store.
            Dictionary<string, string> environment = new Dictionary<string, string>
            {
                { "TMPDIR", folder },
                { "MONO_REGISTRY_PATH", Path.Combine(folder, "registry") }
            };
            string output;

            // Running silent skips the message box, which would otherwise block the child process.
            Assert.Equal(1, TestSupport.Run("mono", "\"" + exe + "\" /S", folder, environment, out output));
            string[] logs = Directory.GetFiles(folder, "HPSA_Setup_*.txt");
            Assert.Single(logs);
            string log = File.ReadAllText(logs[0]);
            Assert.Contains("Installer version: 1.0.0.0", log);
            Assert.Contains("User does not have admin rights", log);
            Directory.Delete(folder, true);
        }
    }
}
