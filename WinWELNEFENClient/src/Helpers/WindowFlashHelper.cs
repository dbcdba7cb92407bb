using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace WinWELNEFENClient.Helpers
{
    /// <summary>
    /// Flashes a window's caption and taskbar button when a message comes in while it is
    /// minimized or behind other windows.
    /// </summary>
    public class WindowFlashHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        // Caption and taskbar button, until the window comes to the foreground.
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        public void FashWindow(Window window)
        {
            FLASHWINFO info = new FLASHWINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.hwnd = new WindowInteropHelper(window).Handle;
            info.dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG;
            info.uCount = uint.MaxValue;
            FlashWindowEx(ref info);
        }
    }
}
