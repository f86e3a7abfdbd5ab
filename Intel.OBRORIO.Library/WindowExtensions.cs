/*
 * Removes the minimize and maximize buttons from a WPF window by clearing their bits in its native
 * window style.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Intel.OBRORIO.Library
{
    internal static class WindowExtensions
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000; // maximize button
        private const int WS_MINIMIZEBOX = 0x20000; // minimize button

        /// <summary>
        /// Disable minimize/maximize button of dialog window
        /// </summary>
        /// <param name="window"></param>
        internal static void HideMinimizeAndMaximizeButtons(this Window window)
        {
            // The handle is zero until the window's native source exists, so call this from
            // SourceInitialized or later.
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);

            // Only the two button bits are cleared, and every other style bit is written back as
            // it was read.
            SetWindowLong(hwnd, GWL_STYLE, (currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);
    }
}
