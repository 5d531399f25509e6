using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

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

        /// <summary>System-wide CPU use in percent, measured over half a second.</summary>
        public static double GetSystemCpuRate()
        {
            GetSystemTimes(out long idle1, out long kernel1, out long user1);
            Thread.Sleep(500);
            GetSystemTimes(out long idle2, out long kernel2, out long user2);
            // Kernel time includes idle time.
            long total = (kernel2 - kernel1) + (user2 - user1);
            return total <= 0 ? 0 : (total - (idle2 - idle1)) * 100.0 / total;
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
