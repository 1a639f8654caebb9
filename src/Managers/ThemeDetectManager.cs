using System;
using Microsoft.Win32;

namespace TaldeNo.Managers
{
    /// <summary>
    /// The numbers are stored in LocalSettings "ThemeStatus" and sent to plugins, so they must not
    /// change.
    /// </summary>
    public enum DeviceTheme
    {
        Light = 0,
        Dark = 1,
        DefaultWindowMode = 2,
    }

    public class ThemeDetectManager
    {
        private static readonly string PERSONALIZE_KEY = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private DeviceTheme currentTheme;

        public event EventHandler<int> ThemeChanged;

        /// <summary>
        /// Light when the value is missing or cannot be read, as Windows itself defaults to the
        /// light app theme.
        /// </summary>
        public static DeviceTheme GetWindowsTheme()
        {
            DeviceTheme theme = DeviceTheme.Light;
            try
            {
                if (Registry.GetValue(PERSONALIZE_KEY, "AppsUseLightTheme", 1) is int useLightTheme && useLightTheme == 0)
                {
                    theme = DeviceTheme.Dark;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "GetWindowsTheme");
            }
            LogManager.Log($"GetWindowsTheme result = {theme}", LogManager.LogLevel.Critical, "GetWindowsTheme");
            return theme;
        }

        public void StartDetectThemeChanged()
        {
            currentTheme = GetWindowsTheme();
            // Switching the app theme broadcasts WM_SETTINGCHANGE, which arrives here as a General
            // preference change.
            SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
        }

        private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (e.Category != UserPreferenceCategory.General)
            {
                return;
            }
            // Many other settings also raise General, so the event is raised only when the theme
            // really differs from the last one seen.
            DeviceTheme theme = GetWindowsTheme();
            if (theme != currentTheme)
            {
                currentTheme = theme;
                ThemeChanged?.Invoke(this, (int)theme);
            }
        }
    }
}
