/*
 * Appends timestamped, level-tagged lines to a file per logger name in the Logs folder under the
 * application base directory, creating that folder on construction.
 */
using Core.Helpers;
using System;
using System.IO;

namespace LogManager
{
    public class Logger : ILogger
    {
        /// <summary>
        /// Static, so every Logger instance serializes its writes, even those to different files.
        /// </summary>
        private static readonly object _writeLock = new object();

        private readonly string _filePath;

        public Logger(string name)
        {
            var folderPath = Path.Combine(PathHelper.RootFolderPath, "Logs");
            Directory.CreateDirectory(folderPath);
            _filePath = Path.Combine(folderPath, name + ".log");
        }

        public void Info(string message) => Write("INFO", message);

        public void Warning(string message) => Write("WARN", message);

        /// <summary>
        /// The exception text follows the message on the next lines, inside one entry.
        /// </summary>
        public void Error(Exception exception, string message) => Write("ERROR", $"{message}{Environment.NewLine}{exception}");

        private void Write(string level, string message)
        {
            // Each entry is the timestamp with milliseconds, then the level, then the message.
            // AppendAllText opens and closes the file on every call.
            lock (_writeLock)
                File.AppendAllText(_filePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss,fff} {level} {message}{Environment.NewLine}");
        }
    }
}
