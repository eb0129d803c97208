using System;
using System.IO;
using System.Threading;

namespace Utils
{
    /// <summary>
    /// The program's log writer: the older parts call it as LogUtil, the current ones through
    /// norlenex.Util.Log. Each entry is one line, with time, level and thread, appended to a file
    /// per day under the user's local application data, Norlenex/Logs. Logging never throws.
    /// </summary>
    public static class LogUtil
    {
        private static readonly object _writeLock = new object();

        public static readonly string LogDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Norlenex", "Logs");

        public static void Log(Exception ex)
        {
            Write("ERROR", ex?.ToString());
        }

        public static void Log(this Exception ex, string message)
        {
            Write("ERROR", message + Environment.NewLine + ex);
        }

        public static void Error(Exception ex)
        {
            Log(ex);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Warning(string message)
        {
            Write("WARN", message);
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void SystemInfo(string message)
        {
            Write("SYSTEM-INFO", message);
        }

        public static void SystemDebug(string message)
        {
            Write("SYSTEM-DEBUG", message);
        }

        private static void Write(string level, string message)
        {
            try
            {
                DateTime now = DateTime.Now;
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}{4}", now, level, Thread.CurrentThread.ManagedThreadId, message, Environment.NewLine);
                lock (_writeLock)
                {
                    Directory.CreateDirectory(LogDir);
                    File.AppendAllText(Path.Combine(LogDir, now.ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch
            {
            }
        }
    }
}
