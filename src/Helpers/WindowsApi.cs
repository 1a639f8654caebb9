using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TaldeNo.Helpers
{
    /// <summary>
    /// The user32 and dwmapi calls the windows and the full-screen check make.
    /// </summary>
    internal static class WindowsApi
    {
        // DWM window attributes: the dark frame from Windows 10 20H1, the caption colour from
        // Windows 11 only, so SetTitleBarColor fails on Windows 10.
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
        private const int DWMWA_CAPTION_COLOR = 35;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(int hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int pvAttribute, int cbAttribute);

        /// <summary>
        /// bgColor is a COLORREF (0x00BBGGRR). False when Windows cannot colour the caption.
        /// </summary>
        public static bool SetTitleBarColor(IntPtr hWnd, int bgColor)
        {
            return DwmSetWindowAttribute(hWnd, DWMWA_CAPTION_COLOR, ref bgColor, sizeof(int)) == 0;
        }

        /// <summary>
        /// Dark frame for the Dark theme, the light frame for any other.
        /// </summary>
        public static bool SetTitleBarWithTheme(IntPtr hWnd, int theme)
        {
            int useDarkMode = theme == (int)Managers.DeviceTheme.Dark ? 1 : 0;
            return DwmSetWindowAttribute(hWnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref useDarkMode, sizeof(int)) == 0;
        }
    }
}
