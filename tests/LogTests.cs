/*
 * Checks that WriteLogToFile appends the buffered messages to a file of the given name in the temp
 * folder. It also checks that a second write after only an empty message leaves that file
 * unchanged.
 */
using System;
using System.IO;
using Xunit;

namespace HPSAInstallerUWP.Tests
{
    public class LogTests
    {
        [Fact]
        public void EachWriteAppendsTheMessagesToTheNamedTempFileAndEmptyMessagesAreDropped()
        {
            string name = "HPSAInstallerUWP.Tests-" + Guid.NewGuid() + ".txt";
            // GetTempPath ends with a separator, so plain concatenation gives a valid path.
            string path = Path.GetTempPath() + name;

            Log.Instance.LogMessage("a message for the log test");
            Log.Instance.WriteLogToFile(name);
            string once = File.ReadAllText(path);
            Log.Instance.LogMessage("");
            Log.Instance.WriteLogToFile(name);

            Assert.Contains(": a message for the log test" + Environment.NewLine, once);
            Assert.Equal(once, File.ReadAllText(path));
            File.Delete(path);
        }
    }
}
