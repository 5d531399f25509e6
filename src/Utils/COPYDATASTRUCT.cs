using System;
using System.Runtime.InteropServices;

namespace CaltaTo.Utils
{
    /// <summary>
    /// The payload of WM_COPYDATA: another launch hands its arguments as JSON text in lpData.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }
}
