using System;

namespace CaltaTo.BLL
{
    /// <summary>
    /// Watches the machine's load that the SDK reports during the lesson and raises the
    /// resource warning: shown when the CPU or memory use reaches WarningPercent, hidden when
    /// both fall below it again. The warning is raised only when that state changes.
    /// </summary>
    public static class ResourceMonitor
    {
        /// <summary>Use, in percent, at which the warning is shown.</summary>
        public const double WarningPercent = 90;

        private static readonly object locker = new object();
        private static Action<bool, string> warning;
        private static bool isWarning;

        /// <summary>
        /// Sets the handler of the warning: (true, message) to show it, (false, "") to hide it.
        /// </summary>
        public static void RegistWarning(Action<bool, string> onWarning)
        {
            lock (locker)
            {
                warning = onWarning;
            }
        }

        /// <summary>
        /// Takes the latest system CPU and memory use, in percent (0 for one not measured).
        /// </summary>
        public static void UpdateResourceInfo(double cpu, double memory)
        {
            string message = "";
            if (cpu >= WarningPercent)
            {
                message = $"CPU占用过高（{cpu:0}%）";
            }
            else if (memory >= WarningPercent)
            {
                message = $"内存占用过高（{memory:0}%）";
            }
            bool show = message != "";
            Action<bool, string> handler;
            lock (locker)
            {
                if (show == isWarning)
                {
                    return;
                }
                isWarning = show;
                handler = warning;
            }
            handler?.Invoke(show, show ? message + "，课堂可能卡顿，请关闭其他程序" : "");
        }
    }
}
