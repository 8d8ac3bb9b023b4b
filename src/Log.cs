/*
 * Collects installer log lines in a process-wide in-memory buffer and writes them to disk on
 * demand. Instance creates the single Log lazily under a lock, LogMessage adds a local timestamp
 * to each non-empty line, and WriteLogToFile appends the buffered text to a file in the temp
 * folder, clears the buffer, and copies that file into a recovery logs folder on the system drive.
 */
using System;
using System.IO;
using System.Text;

namespace HPSAInstallerUWP
{
    class Log
    {
        private static Log _instance = null;
        private static object _locker = new object();
        /// <summary>
        /// Static buffer shared through the single instance; the constructor creates it, and
        /// WriteLogToFile empties it after each flush.
        /// </summary>
        private static StringBuilder sbInstall;

        // Properties
        public static Log Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        // The second null check inside the lock stops two threads that both saw
                        // null from each creating an instance, which would replace the buffer.
                        if (_instance == null)
                        {
                            _instance = new Log();
                        }
                    }
                }
                return _instance;
            }
        }

        // Ctor
        private Log()
        {
            sbInstall = new StringBuilder();
        }


        internal void LogMessage(string message)
        {
            // Null or empty messages are dropped, so an empty call records nothing.
            if (!string.IsNullOrEmpty(message))
            {
                message = DateTime.Now.ToString() + ": " + message;
                sbInstall.AppendLine(message);
            }
        }

        internal void WriteLogToFile(string logFile)
        {
            try
            {
                // The default name is HPSA_Setup_ followed by the local time in yyyyMMdd-HHmmss
                // form and .txt.
                string fileName = @"HPSA_Setup_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt";
                if (logFile != "")
                {
                    fileName = Path.GetFileName(logFile);
                }

                // Log text accumulates in memory until the next call appends it to the temp file. A
                // non-empty logFile is treated as a name relative to the temp folder.
                File.AppendAllText(logFile == "" ? (Path.GetTempPath() + fileName) : (Path.GetTempPath() + logFile), sbInstall.ToString());
                sbInstall.Clear();

                //copy it to the recovery logs directory
                string finalFilePath = string.Empty;
                // The recovery copy goes to system.sav\logs if that folder exists, otherwise to
                // Recovery\OEM\LOGS\SYSTEM.SAV\logs, keeps the same file name and overwrites any
                // earlier copy. Any error, including a copy attempted with no target folder, is
                // swallowed.
                if (System.IO.Directory.Exists(Path.Combine(Path.GetPathRoot(Environment.SystemDirectory) + @"system.sav\logs")))
                {
                    finalFilePath = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), @"system.sav\logs" + @"\" + fileName);
                }
                else if (System.IO.Directory.Exists(Path.Combine(Path.GetPathRoot(Environment.SystemDirectory) + @"Recovery\OEM\LOGS\SYSTEM.SAV\logs")))
                {
                    finalFilePath = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), @"Recovery\OEM\LOGS\SYSTEM.SAV\logs" + @"\" + fileName);
                }
                if (logFile == "") 
                    File.Copy(Path.GetTempPath() + fileName, finalFilePath, true);
                else if (!string.IsNullOrEmpty(fileName))
                    File.Copy(Path.GetTempPath() + logFile, finalFilePath, true);
            }
            catch (Exception) { /*swallow */ }
        }
    }
}
