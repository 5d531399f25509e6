using CaltaTo.Utils.Logger;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace CaltaTo.Utils
{
    /// <summary>
    /// Starts, finds and ends processes, and tells the launcher the client is leaving.
    /// </summary>
    public static class ProcessManager
    {
        /// <summary>
        /// Starts fileName from the program's folder; true if it started.
        /// </summary>
        /// <param name="runAsAdmin">Start it elevated (the "runas" verb).</param>
        /// <param name="hidden">Start it without a window.</param>
        public static bool StartProcess(string fileName, string arguments, bool runAsAdmin, bool hidden)
        {
            try
            {
                var info = new ProcessStartInfo(Path.Combine(EnvironmentHelper.GetRootDir(), fileName), arguments)
                {
                    UseShellExecute = runAsAdmin,
                    Verb = runAsAdmin ? "runas" : "",
                    CreateNoWindow = hidden,
                    WindowStyle = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal,
                    WorkingDirectory = EnvironmentHelper.GetRootDir()
                };
                return Process.Start(info) != null;
            }
            catch (Exception ex)
            {
                LogHelper.Error($"启动进程失败：{fileName} {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Ends every process named name, this one last if it is one of them.
        /// </summary>
        public static void KillAllProcess(string name)
        {
            KillOtherProgress(name);
            var current = Process.GetCurrentProcess();
            if (current.ProcessName == name)
            {
                current.Kill();
            }
        }

        /// <summary>
        /// Ends every process named name, as KillAllProcess does.
        /// </summary>
        public static void KillProgress(string name)
        {
            KillAllProcess(name);
        }

        /// <summary>
        /// Ends every process named name except this one.
        /// </summary>
        public static void KillOtherProgress(string name)
        {
            int currentId = Process.GetCurrentProcess().Id;
            foreach (var process in Process.GetProcessesByName(name).Where(p => p.Id != currentId))
            {
                process.Kill();
            }
        }

        /// <summary>
        /// Another running instance of this program, or null if there is none.
        /// </summary>
        public static Process GetExistProcess()
        {
            var current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id);
        }

        /// <summary>
        /// Asks the launcher to show its window again and drop its loading cover, as this client is
        /// closing.
        /// </summary>
        public static void SendLauncherMsg()
        {
            PipeInfo.LivingRoomClient.SendMessage(JsonConverter.Serialize(new PipeMessage { Moudle = "MainWindow", Action = "ShowWindow" }));
            PipeInfo.LivingRoomClient.SendMessage(JsonConverter.Serialize(new PipeMessage { Moudle = "MainWindow", Action = "HideCover" }));
        }
    }
}
