/*
 * Works out which kind of hardware the app runs on and caches that answer in the app's local
 * settings. GetDeviceStatusAsync returns the cached TaldeNoDeviceStatus when one exists and
 * refreshes it in the background; otherwise it runs GetDeviceStatusFromEnumerationAsync and stores
 * the result. Detection first checks the Windows lockdown mode through Wldp.dll, then searches
 * device hardware IDs, then calls native product checks, and finally looks at the manufacturer
 * name. The generic setting helpers store enums as their underlying integers and convert them back
 * on read. UnmanagedPointer frees a native buffer with the matching Marshal call when it is
 * disposed or finalized.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Windows.Devices.Enumeration;
using Windows.Storage;
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.Foundation.Collections;
using Windows.ApplicationModel;
using Windows.UI.Notifications;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Interop;
using System.Security.Cryptography;

using Newtonsoft.Json.Linq;
using TaldeNo.Managers;
using System.Windows.Forms;





namespace TaldeNo.Managers

{
    /// <summary>
    /// How an unmanaged buffer was allocated, so it is freed the same way.
    /// </summary>
    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    }

    /// <summary>
    /// Owns one native buffer and releases it once. After the first release the pointer is zeroed,
    /// so repeat Dispose calls and a later finalizer run do nothing.
    /// </summary>
    internal sealed class UnmanagedPointer : IDisposable
    {
        private IntPtr m_ptr;
        /// <summary>
        /// Selects the free function. A value other than the two AllocMethod members frees nothing
        /// but still zeroes the pointer.
        /// </summary>
        private AllocMethod m_meth;

        // Create the object and store the data to be managed  
        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            m_meth = method;
            m_ptr = ptr;
        }

        // Destructor ensures stored data is cleaned up properly  
        ~UnmanagedPointer()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// disposing is true only when called from the public Dispose. The finalizer passes false,
        /// and in that case GC.SuppressFinalize is skipped because finalization is already under
        /// way.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (m_ptr != IntPtr.Zero)
            {
                if (m_meth == AllocMethod.HGlobal)
                {
                    Marshal.FreeHGlobal(m_ptr);
                }
                else if (m_meth == AllocMethod.CoTaskMem)
                {
                    Marshal.FreeCoTaskMem(m_ptr);
                }

                // Zeroing the pointer here makes a second Dispose, or the finalizer after an
                // explicit Dispose, skip the free rather than free the same address again.
                m_ptr = IntPtr.Zero;
            }
            if (disposing)
            {
                // After an explicit Dispose the buffer is already released, so the finalizer has
                // nothing left to do and is taken off the finalization queue.
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        // Ensures that this object can be used just like an IntPtr unless the  
        // object has been destroyed  
        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            // After Dispose this yields IntPtr.Zero instead of the released address.
            return ptr.m_ptr;
        }

    }
    public class DeviceManager
    {
        //0: NoService
        //1: "BRIVERIA1000"
        //2: "BRIVERIA2018" notebook
        //3: MB
        //4: S Mode gathering 2.0
        //5: NonBRIVERIA
        //6: NUC
        public enum TaldeNoDeviceStatus
        {
            NoService = 0,
            BRIVERIA1000,
            BRIVERIA2018,
            MB,
            SMode,
            NonBRIVERIA,
            NUC,
        }
        /// <summary>
        /// The native call writes an integer into this enum by ref. CheckIsSMode treats TRIAL and
        /// LOCKED as S mode, and treats UNLOCKED, the initial value, as not S mode.
        /// </summary>
        public enum WLDP_WINDOWS_LOCKDOWN_MODE
        {
            WLDP_WINDOWS_LOCKDOWN_MODE_UNLOCKED = 0,
            WLDP_WINDOWS_LOCKDOWN_MODE_TRIAL = 1,
            WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED = 2,
            WLDP_WINDOWS_LOCKDOWN_MODE_MAX = 3,
        }
        /// <summary>
        /// CheckIsSMode does not read the int return value. Only the mode written through the ref
        /// argument is used.
        /// </summary>
        [DllImport("Wldp.dll", EntryPoint = "WldpQueryWindowsLockdownMode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int WldpQueryWindowsLockdownMode(ref WLDP_WINDOWS_LOCKDOWN_MODE mode);

        /// <summary>
        /// A missing DLL or entry point throws on first call. GetDeviceStatusFromEnumerationAsync
        /// catches that and falls back to BRIVERIA2018.
        /// </summary>
        [DllImport("SellaTraETWLib.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsMotherboardProduct();


        /// <summary>
        /// Comes from the same native library as IsMotherboardProduct. It is called only when that
        /// check returns false, inside the same try block, so a failure here also ends in
        /// BRIVERIA2018.
        /// </summary>
        [DllImport("SellaTraETWLib.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsNUCProduct();
        /// <summary>
        /// AQS filter that matches devices whose HardwareIds property contains the quoted ACPI ID.
        /// The ~~ operator is a contains match, so a longer ID string that includes this text also
        /// counts.
        /// </summary>
        private static readonly string BRIVERIA_SUPPORT_HARDWARE_ID_AQS = @"System.Devices.HardwareIds:~~""ACPI\BRIVERIA1000""";
        private static readonly string BRIVERIA_SUPPORT_HARDWARE_ID_2018_AQS = @"System.Devices.HardwareIds:~~""ACPI\BRIVERIA2018""";
        /// <summary>
        /// Only this property is requested. The detection code reads only the Count of the results,
        /// not the property values.
        /// </summary>
        private static readonly string REQUESTED_PROPERTIES = "System.Devices.HardwareIds";
        /// <summary>
        /// Local settings key under which the detected status is cached between runs.
        /// </summary>
        private static readonly string DEVICE_STATUS_KEY = "TaldeNoDeviceStatus";
        /// <summary>
        /// Returns the cached status at once when one exists and starts a background enumeration
        /// that is not awaited. If the fresh value differs, it is saved, so the caller sees a
        /// changed device only on a later call. Without a cached value, the call waits for
        /// enumeration and stores its result.
        /// </summary>
        public static async Task<TaldeNoDeviceStatus> GetDeviceStatusAsync()
        {
            LogManager.Log("Start", LogManager.LogLevel.Critical, "GetDeviceStatusAsync");
            TaldeNoDeviceStatus storedDeviceStatus;
            if (GetLocalSettingValue(DEVICE_STATUS_KEY, out storedDeviceStatus))
            {
                // The returned task is discarded, so this method returns without waiting for it.
                // The refresh only changes what the next read of the setting returns.
                Task.Run(async () => {
                    TaldeNoDeviceStatus currentDeviceStatus = await GetDeviceStatusFromEnumerationAsync();
                    if (currentDeviceStatus != storedDeviceStatus)
                    {
                        SaveLocalSettingValue(DEVICE_STATUS_KEY, currentDeviceStatus);
                        LogManager.Log($"Update device status in background, currentDeviceStatus = {currentDeviceStatus}", LogManager.LogLevel.Critical, "GetDeviceStatusAsync");
                    }
                });
                LogManager.Log($"GetDeviceStatusAsync result = {storedDeviceStatus}", LogManager.LogLevel.Critical, "GetDeviceStatusAsync");
                return storedDeviceStatus;
            }
            else
            {
                // First-run path: either no value is cached, or the cached value could not be read
                // back as the enum type.
                storedDeviceStatus = await GetDeviceStatusFromEnumerationAsync();
                SaveLocalSettingValue(DEVICE_STATUS_KEY, storedDeviceStatus);
                LogManager.Log($"[First Time] GetDeviceStatusAsync result = {storedDeviceStatus}", LogManager.LogLevel.Critical, "GetDeviceStatusAsync");
                return storedDeviceStatus;
            }
        }
        /// <summary>
        /// Picks one status in a fixed order: S mode first, then the 2018 hardware ID (refined to
        /// MB or NUC), then the 1000 ID, then the manufacturer name, with NonBRIVERIA as the
        /// fallback. Example: a device that is not in S mode and has only the 1000 ID returns
        /// BRIVERIA1000 without any native product call.
        /// </summary>
        public static async Task<TaldeNoDeviceStatus> GetDeviceStatusFromEnumerationAsync()
        {
            string[] requestedProperties = new string[] { REQUESTED_PROPERTIES };
            try
            {
                // S mode takes priority over every hardware check, so a device with a matching
                // hardware ID that is in S mode is still reported as SMode.
                if (CheckIsSMode())
                {
                    LogManager.Log($"DeviceStatus = {TaldeNoDeviceStatus.SMode}", LogManager.LogLevel.Critical, "GetDeviceStatusFromEnumerationAsync");
                    return TaldeNoDeviceStatus.SMode;
                }

                // The 2018 ID is checked before the 1000 ID. A device that has both is reported as
                // BRIVERIA2018.
                var getCount = (await DeviceInformation.FindAllAsync(BRIVERIA_SUPPORT_HARDWARE_ID_2018_AQS, requestedProperties, DeviceInformationKind.Device)).Count;
                if (getCount > 0)
                {
                    // MB and NUC are only told apart on 2018 hardware. If the native check fails,
                    // the result falls through to BRIVERIA2018.
                    try
                    {
                        if (IsMotherboardProduct())
                        {
                            LogManager.Log($"DeviceStatus = {TaldeNoDeviceStatus.MB}", LogManager.LogLevel.Critical, "GetDeviceStatusFromEnumerationAsync");
                            return TaldeNoDeviceStatus.MB;
                        }
                        else if (IsNUCProduct())
                        {
                            LogManager.Log($"DeviceStatus = {TaldeNoDeviceStatus.NUC}", LogManager.LogLevel.Critical, "GetDeviceStatusFromEnumerationAsync");
                            return TaldeNoDeviceStatus.NUC;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "GetDeviceStatusFromEnumerationAsync");
                    }
                    LogManager.Log($"DeviceStatus = {TaldeNoDeviceStatus.BRIVERIA2018}", LogManager.LogLevel.Critical, "GetDeviceStatusFromEnumerationAsync");
                    return TaldeNoDeviceStatus.BRIVERIA2018;
                }
                else
                {
                    // Runs only when no device matched the 2018 filter.
                    var getCount_1000 = (await DeviceInformation.FindAllAsync(BRIVERIA_SUPPORT_HARDWARE_ID_AQS, requestedProperties, DeviceInformationKind.Device)).Count;
                    if (getCount_1000 > 0)
                    {
                        LogManager.Log($"DeviceStatus = {TaldeNoDeviceStatus.BRIVERIA1000}", LogManager.LogLevel.Critical, "GetDeviceStatusFromEnumerationAsync");
                        return TaldeNoDeviceStatus.BRIVERIA1000;
                    }
                    else
                    {
                        // If no hardware ID matches but the manufacturer name has the vendor name,
                        // the result is NoService. Any other manufacturer gives NonBRIVERIA.
                        if (TaldeNo.Helpers.ManufacturerHelp.GetManufacturer().ToUpper().Contains("BRIVERIA"))
                        {
                            LogManager.Log($"DeviceStatus = {TaldeNoDeviceStatus.NoService}", LogManager.LogLevel.Critical, "GetDeviceStatusFromEnumerationAsync");
                            return TaldeNoDeviceStatus.NoService;
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "GetDeviceStatusFromEnumerationAsync");
            }
            // Also reached when any step above throws, so an enumeration failure is reported as
            // NonBRIVERIA.
            LogManager.Log($"DeviceStatus = {TaldeNoDeviceStatus.NonBRIVERIA}", LogManager.LogLevel.Critical, "GetDeviceStatusFromEnumerationAsync");
            return TaldeNoDeviceStatus.NonBRIVERIA;
        }
        /// <summary>
        /// Returns true for the TRIAL or LOCKED lockdown mode. If Wldp.dll or its entry point
        /// cannot be called, the exception is logged and the result stays false, so the device is
        /// treated as not in S mode.
        /// </summary>
        public static bool CheckIsSMode()
        {
            bool result = false;
            WLDP_WINDOWS_LOCKDOWN_MODE mode = WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_UNLOCKED;
            try
            {
                WldpQueryWindowsLockdownMode(ref mode);
                if (mode == WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_TRIAL || mode == WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "CheckIsSMode");
            }
            LogManager.Log($"CheckIsSMode result = {result}", LogManager.LogLevel.Critical, "CheckIsSMode");
            return result;
        }

        /// <summary>
        /// Reads a cached setting. Enum targets are rebuilt from the stored integer with
        /// Enum.ToObject, which is the form SaveLocalSettingValue writes; other types succeed only
        /// when the stored object already is a T. Returns false, with value left at default, when
        /// the key is missing, the type does not match or the conversion throws. Example: a stored
        /// 3 read as TaldeNoDeviceStatus gives MB.
        /// </summary>
        public static bool GetLocalSettingValue<T>(string key, out T value)
        {
            bool success = false;
            value = default;
            try
            {
                if (ApplicationData.Current.LocalSettings.Values.TryGetValue(key, out object obj))
                {
                    if (typeof(T).GetTypeInfo().IsEnum)
                    {
                        value = (T)Enum.ToObject(typeof(T), obj);
                        success = true;
                    }
                    else if (obj is T)
                    {
                        value = (T)obj;
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "GetLocalSettingValue");
            }
            LogManager.Log($"Key = {key}, value = {value}, get result = {success}", LogManager.LogLevel.Critical, "GetLocalSettingValue");
            return success;
        }

        /// <summary>
        /// Enums are written as their underlying integer type, which GetLocalSettingValue converts
        /// back; for example, TaldeNoDeviceStatus.NUC is stored as the int 6. Any exception from
        /// the settings store is logged and reported as false.
        /// </summary>
        public static bool SaveLocalSettingValue<T>(string key, T value)
        {
            bool success = false;
            try
            {
                ApplicationData.Current.LocalSettings.Values[key] =
                    typeof(T).GetTypeInfo().IsEnum ? Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(T))) : value;
                success = true;
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "SaveLocalSettingValue");
            }
            LogManager.Log($"Key = {key}, value = {value}, save result = {success}", LogManager.LogLevel.Critical, "SaveLocalSettingValue");
            return success;
        }
    }
}
