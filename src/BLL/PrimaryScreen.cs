using System;
using System.Runtime.InteropServices;
using CaltaTo.Utils;

namespace CaltaTo.BLL
{
    /// <summary>
    /// The primary screen's display settings.
    /// </summary>
    public static class PrimaryScreen
    {
        private const int LOGPIXELSX = 88;

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// The system's DPI scale: 1 at 96 DPI, 1.5 at 144 DPI.
        /// </summary>
        public static double GetScale()
        {
            IntPtr hdc = SystemUser32.GetWindowDC(IntPtr.Zero);
            int dpi = GetDeviceCaps(hdc, LOGPIXELSX);
            SystemUser32.ReleaseDC(IntPtr.Zero, hdc);
            return dpi / 96.0;
        }
    }
}
