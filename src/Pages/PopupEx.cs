using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace CaltaTo.Pages
{
    /// <summary>
    /// A Popup that moves with its window and, unlike Popup, does not stay above the windows of
    /// other programs: it is only above its own window.
    /// </summary>
    public class PopupEx : Popup
    {
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        private Window window;

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            if (window == null)
            {
                window = Window.GetWindow(this);
                if (window != null)
                {
                    window.LocationChanged += (s, args) => Replace();
                }
            }
            var source = PresentationSource.FromVisual(Child) as HwndSource;
            if (source != null)
            {
                SetWindowPos(source.Handle, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
            }
        }

        /// <summary>
        /// A change of the offset makes an open popup place itself against its target again.
        /// </summary>
        private void Replace()
        {
            if (!IsOpen) return;
            HorizontalOffset += 1;
            HorizontalOffset -= 1;
        }
    }
}
