using System;
using System.Runtime.InteropServices;

namespace CaltaTo.BLL
{
    /// <summary>
    /// The primary screen's display settings.
    /// </summary>
    public static class PrimaryScreen
    {
        private const int LOGPIXELSX = 88;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// The system's DPI scale: 1 at 96 DPI, 1.5 at 144 DPI.
        /// </summary>
        public static double GetScale()
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            int dpi = GetDeviceCaps(hdc, LOGPIXELSX);
            ReleaseDC(IntPtr.Zero, hdc);
            return dpi / 96.0;
        }
    }
}
