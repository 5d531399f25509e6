using System;
using System.IO;
using System.Text;

namespace CaltaTo.Utils.Logger
{
    /// <summary>
    /// The program's log: one file a day in the dated folder that App.SetCachePath makes,
    /// {LogFilePath}\yyyyMMdd, where LogFilePath is the ini LogFilePathConfig value or
    /// Documents\CaltaTo\.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object fileLock = new object();
        private static string globalInfo = "";
        private static string logFilePath;

        public static void Info(string msg)
        {
            Write("INFO", msg);
        }

        public static void Warn(string msg)
        {
            Write("WARN", msg);
        }

        public static void Error(string msg)
        {
            Write("ERROR", msg);
        }

        /// <summary>
        /// Sets the user, room and environment that every later line names.
        /// </summary>
        public static void UpdateGlobalInfo(string userId, long roomNo, string env)
        {
            globalInfo = $"[{env} user:{userId} room:{roomNo}] ";
        }

        /// <summary>
        /// Today's log folder; the base folder is read once, as a new one takes effect on restart.
        /// </summary>
        private static string GetLogFolder()
        {
            if (string.IsNullOrEmpty(logFilePath))
            {
                logFilePath = IniHelper.Ini_Read("LogFilePathConfig", "LogFilePath");
            }
            if (string.IsNullOrEmpty(logFilePath))
            {
                logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), "CaltaTo");
            }
            return Path.Combine(logFilePath, DateTime.Now.ToString("yyyyMMdd"));
        }

        private static void Write(string level, string msg)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {globalInfo}{msg}{Environment.NewLine}";
            lock (fileLock)
            {
                var folder = GetLogFolder();
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "CaltaTo.log"), line, Encoding.UTF8);
            }
        }
    }
}
