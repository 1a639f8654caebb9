/*
 * Queries the Windows lockdown mode through WldpQueryWindowsLockdownMode in Wldp.dll and reports
 * whether the system counts as S Mode. CheckIsSMode treats both trial and locked modes as S Mode.
 * Every other outcome, including an exception from the native call, counts as not S Mode.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using TaldeNo.Managers;

namespace TaldeNo.Helpers
{
    /// <summary>
    /// Use this tool for judging “S-Mode” or “S-Mode Locked” to evaluating UI showing behavior.
    /// </summary>
    internal class SModeHelper
    {
        /// <summary>
        /// Member order matters: the native call writes an integer that maps to these members by
        /// position, with 0 meaning unlocked.
        /// </summary>
        public enum WLDP_WINDOWS_LOCKDOWN_MODE
        {
            WLDP_WINDOWS_LOCKDOWN_MODE_UNLOCKED,
            WLDP_WINDOWS_LOCKDOWN_MODE_TRIAL,
            WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED,
            WLDP_WINDOWS_LOCKDOWN_MODE_MAX
        }

        [DllImport("Wldp.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int WldpQueryWindowsLockdownMode(ref WLDP_WINDOWS_LOCKDOWN_MODE mode);

        // 檢查是否為S Mode，用於判斷是否顯示繳費內容
        public static bool CheckIsSMode()
        {
            // Starts as unlocked, so a call that leaves mode unwritten reads as not S Mode.
            WLDP_WINDOWS_LOCKDOWN_MODE mode = WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_UNLOCKED;
            try
            {
                // The returned status code is discarded; only mode is inspected.
                WldpQueryWindowsLockdownMode(ref mode);
                if (mode == WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_TRIAL || mode == WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED)
                {
                    LogManager.Log($"[CheckIsSMode] true", LogManager.LogLevel.Critical);
                    return true;
                    
                }
                else
                {
                    LogManager.Log($"[CheckIsSMode] false", LogManager.LogLevel.Critical);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A missing Wldp.dll or entry point raises an exception here, and the method falls
                // through to return false.
                LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }
            LogManager.Log($"[CheckIsSMode] Out of try cath, false", LogManager.LogLevel.Critical);
            return false;
        }
    }

}
