using System;
using Microsoft.Win32;
using TaldeNo.Helpers;
using Windows.System.UserProfile;

namespace TaldeNo.Managers
{
    /// <summary>
    /// WW and CN are compared by name with GlobalVariable.currentWebApiRegion.
    /// </summary>
    public enum RegionResult
    {
        Initial,
        WW,
        CN,
    }

    public class RegionManager
    {
        // Start 3 (manual start) is what Windows writes when "Set time zone automatically" is on.
        private static readonly string TZ_AUTO_UPDATE_KEY = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\tzautoupdate";

        public static bool IsAutoTimeZoneEnable()
        {
            return ReadAutoTimeZone() == true;
        }

        public static bool IsTimeZoneCN()
        {
            return TimeZoneInfo.Local.Id == "China Standard Time";
        }

        public static bool IsSystemRegionCN()
        {
            return ReadHomeRegion() == "CN";
        }

        public static bool IsSystemRegionTW()
        {
            return ReadHomeRegion() == "TW";
        }

        /// <summary>
        /// Initial when either Windows setting cannot be read, else the same rule InitWebApiRegion
        /// uses.
        /// </summary>
        public static RegionResult CheckRegionFlow()
        {
            bool? isAutoTimeZone = ReadAutoTimeZone();
            string homeRegion = ReadHomeRegion();
            RegionResult result = RegionResult.Initial;
            if (isAutoTimeZone != null && homeRegion != null)
            {
                result = isAutoTimeZone.Value && IsTimeZoneCN() && homeRegion == "CN" ? RegionResult.CN : RegionResult.WW;
            }
            LogManager.Log($"CheckRegionFlow result = {result}", LogManager.LogLevel.Critical, "CheckRegionFlow");
            return result;
        }

        // null when the setting cannot be read
        private static bool? ReadAutoTimeZone()
        {
            try
            {
                return (int)Registry.GetValue(TZ_AUTO_UPDATE_KEY, "Start", null) == 3;
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "ReadAutoTimeZone");
                LogManager.Log(string.Format("[{0}][0x{1:x}]", ErrorHandler.ErrorCode.Main_RegionInfo_01, ErrorHandler.ErrorCode.Main_RegionInfo_01), LogManager.LogLevel.ErrorCode, "ReadAutoTimeZone");
                return null;
            }
        }

        // null when the region cannot be read (a Windows Runtime call)
        private static string ReadHomeRegion()
        {
            try
            {
                return GlobalizationPreferences.HomeGeographicRegion;
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "ReadHomeRegion");
                LogManager.Log(string.Format("[{0}][0x{1:x}]", ErrorHandler.ErrorCode.Main_RegionInfo_02, ErrorHandler.ErrorCode.Main_RegionInfo_02), LogManager.LogLevel.ErrorCode, "ReadHomeRegion");
                return null;
            }
        }
    }
}
