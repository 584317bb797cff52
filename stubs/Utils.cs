// Stand-in for the maker's core library (Eonevpn.Core.Utils), which is not in the repo.
using System;
using System.IO;

namespace Eonevpn.Core.Utils
{
    public class LogManager
    {
        private readonly object _lock = new object();

        public static LogManager Instance { get; } = new LogManager();

        /// <summary>
        /// Appends a timestamped line to Log.txt in the program's folder.
        /// </summary>
        public void Log(string message)
        {
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
        }
    }
}
