using System;
using System.Diagnostics;
using System.IO;
using TordalorAppDeployInterfaces;

namespace TordalorAppDeploy
{
    /// <summary>Appends timestamped lines to its own file: the program's log or the install log.</summary>
    public class LogService : ILogService, IInstallLogService
    {
        private readonly string _fileName;
        private readonly object _lock = new object();

        public LogService(string fileName)
        {
            _fileName = fileName;
        }

        public void WriteEntry(string message)
        {
            WriteEntry(message, false);
        }

        public void WriteEntry(string message, bool newLog)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}";
            lock (_lock)
            {
                if (newLog)
                    File.WriteAllText(_fileName, line);
                else
                    File.AppendAllText(_fileName, line);
            }
        }

        /// <summary>Opens the log file with the system's viewer.</summary>
        public void DisplayLog()
        {
            Process.Start(_fileName);
        }
    }
}
