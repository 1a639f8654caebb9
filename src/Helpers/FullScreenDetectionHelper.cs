/*
 * Decides whether the current foreground window covers the monitor that holds the wallpaper
 * window, and returns that window's title with a result code. IsWallpaperOverLay reads the
 * foreground handle and title. It returns 0 early for the shell and widget classes in
 * classWhiteList, or for a window titled "DestructibleWindow". Otherwise it compares the window's
 * rectangle with the wallpaper monitor's bounds.
 */
using Microsoft.Win32;
using TaldeNo.Managers;
using System;
using System.Linq;
using System.Text;
using Windows.UI.Popups;

namespace TaldeNo.Helpers;

internal class FullScreenDetectionHelper
{
    public static (string WindowTitle, int Result) IsWallpaperOverLay(IntPtr WallpaperWindowHandle)
    {
        int result = -1;


        IntPtr foregroundWindow = WindowsApi.GetForegroundWindow();
        StringBuilder builder = new StringBuilder(512);
        WindowsApi.GetWindowText(foregroundWindow, builder, builder.Capacity);
        string windowTitle = builder.ToString();

        // Excluded windows skip the size test entirely and report 0 instead of a FullScreenType
        // value.
        if (IsWhitelistedClass(foregroundWindow) || windowTitle == "DestructibleWindow")
            return (windowTitle, 0);


        // 取得全螢幕應用程式的視窗大小
        WindowsApi.GetWindowRect(foregroundWindow, out var windowRect);

        // 取得目前螢幕的解析度
        var screenBounds = System.Windows.Forms.Screen.FromHandle(foregroundWindow).Bounds;


        // 取得Wallpaper的視窗大小
        var wallpaperRect = System.Windows.Forms.Screen.FromHandle(WallpaperWindowHandle).Bounds;


        // 檢查是否為螢幕解析度的全螢幕狀態
        if (screenBounds == wallpaperRect &&

            (windowRect.Bottom - windowRect.Top) >= wallpaperRect.Height * 0.95f
            &&
            (windowRect.Right - windowRect.Left) >= wallpaperRect.Width * 0.95f)
        {
            // Full screen needs the foreground window on the wallpaper's monitor and covering at
            // least 95% of each dimension. For example, on a 1920x1080 monitor a 1824x1026 window
            // qualifies, while one 1823 pixels wide does not.
            result = (int)Enums.FullScreenType.Activate;
        }
        else
        {
            result = (int)Enums.FullScreenType.Deactivate;
        }


        return (windowTitle, result);
    }


    private static readonly string[] classWhiteList = new string[] { 
        "CEF-OSC-WIDGET", 
        "Windows.UI.Core.CoreWindow", 
        "MultitaskingViewFrame", 
        "XamlExplorerHostIslandWindow", 
        "WindowsDashboard", 
        "Shell_TrayWnd", 
        "Shell_SecondaryTrayWnd", 
        "NotifyIconOverflowWindow", 
        "RainmeterMeterWindow" 
    };

    private static bool IsWhitelistedClass(IntPtr hwnd)
    {
        var className = new StringBuilder(256);
        // GetClassName returns the number of characters copied, and 0 means it failed, so that
        // window counts as not whitelisted. Matching against the list is exact and case-sensitive.
        var length = WindowsApi.GetClassName((int)hwnd, className, 256);
        if (length > 0 && classWhiteList.Any(x => x.Equals(className.ToString())))
            return true;

        return false;
    }
}
