using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CaltaTo.Utils
{
    /// <summary>
    /// The machine's disk, CPU and memory figures for the hardware check (Windows).
    /// </summary>
    public static class DeviceInfoHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetSystemTimes(out long idleTime, out long kernelTime, out long userTime);

        private static readonly object cpuLock = new object();
        private static long lastIdle;
        private static long lastKernel;
        private static long lastUser;

        static DeviceInfoHelper()
        {
            GetSystemTimes(out lastIdle, out lastKernel, out lastUser);
        }

        /// <summary>Installed physical memory in bytes.</summary>
        public static long PhysicalMemory
        {
            get { return (long)MemoryStatus().ullTotalPhys; }
        }

        /// <summary>Free bytes on the system drive.</summary>
        public static long GetHardDiskSpace()
        {
            return new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory)).AvailableFreeSpace;
        }

        /// <summary>
        /// System-wide CPU use in percent since the previous call (the first call: since the
        /// class was first used), so the UI thread never waits for a sample.
        /// </summary>
        public static double GetSystemCpuRate()
        {
            lock (cpuLock)
            {
                GetSystemTimes(out long idle, out long kernel, out long user);
                // Kernel time includes idle time.
                long total = (kernel - lastKernel) + (user - lastUser);
                long busy = total - (idle - lastIdle);
                lastIdle = idle;
                lastKernel = kernel;
                lastUser = user;
                return total <= 0 ? 0 : busy * 100.0 / total;
            }
        }

        /// <summary>Physical memory in use, in bytes.</summary>
        public static long GetMemoryUsed()
        {
            var status = MemoryStatus();
            return (long)(status.ullTotalPhys - status.ullAvailPhys);
        }

        private static MEMORYSTATUSEX MemoryStatus()
        {
            var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
            GlobalMemoryStatusEx(ref status);
            return status;
        }
    }
}
