using System;
using System.IO;
using System.Text;

namespace JALRIVIO.JPEGMini.Common
{
    /// <summary>
    /// Appends time-stamped, levelled lines to the file given to SetPath. Every level is written.
    /// The file is opened for each line with shared access, so several tool processes can write
    /// it at once; a line that cannot be written is dropped.
    /// </summary>
    public class LoggerService
    {
        private static readonly int ProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
        private static string _path;

        public static LoggerService Current { get; } = new LoggerService();

        public bool IsAtDebugLevel => true;

        public static void SetPath(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            _path = path;
        }

        public void LogDebug(string message) => Write("DEBUG", message);

        public void LogInfo(string message) => Write("INFO", message);

        public void LogError(string message) => Write("ERROR", message);

        public void LogFatal(string message) => Write("FATAL", message);

        private static void Write(string level, string message)
        {
            if (_path == null) return;
            var line = Encoding.UTF8.GetBytes($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] ({ProcessId}) {message}{Environment.NewLine}");
            try
            {
                using (var file = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                {
                    file.Write(line, 0, line.Length);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
