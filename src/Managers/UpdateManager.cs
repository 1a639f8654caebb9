using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TaldeNo.Helpers;
using Windows.Storage;

namespace TaldeNo.Managers
{
    /// <summary>
    /// One driver update, read from UpdateConfig.json or UpdateConfigV1.json.
    /// </summary>
    public class UpdateConfigJsonObject
    {
        public string update_version { get; set; }
        // INF of the driver package, relative to the folder the config is read from
        public string package_inf { get; set; }
        [JsonIgnore]
        public string folder { get; set; }
        // Set by IsAsciNeedToUpdate, so the started update can later be checked on that device
        [JsonIgnore]
        public string hardware_id { get; set; }
    }

    public class UpdateManager
    {
        public enum CheckUpdateStatus
        {
            FinishDoNothing,
            FinishRestart,
            TimeoutFail,
        }

        public enum UpdateState
        {
            Available,
            Updating,
            Timeout,
        }

        // The started update is kept in LocalSettings, so the next start can still report on it.
        // The version key is also read by CheckAsciUpdateFlow.
        private static readonly string UPDATE_VERSION_KEY = "PackageDriverUpdateVersion";
        private static readonly string UPDATE_HARDWARE_ID_KEY = "PackageDriverUpdateHardwareID";
        private static readonly string UPDATE_START_TIME_KEY = "PackageDriverUpdateStartTime";
        private static readonly string UPDATE_RESULT_KEY = "PackageDriverUpdateResult";
        // Counted from the start, across restarts; covers the elevation prompt and the install.
        private static readonly TimeSpan UPDATE_TIMEOUT = TimeSpan.FromMinutes(5);

        /// <summary>
        /// null when the file is missing or unreadable.
        /// </summary>
        public static UpdateConfigJsonObject ReadUpdateConfigJsonFile(string folder, string fileName)
        {
            try
            {
                if (folder == "")
                {
                    // Same module folder as InstallAsciPackage
                    var path = Process.GetCurrentProcess().MainModule.FileName;
                    folder = Path.Combine(path.Substring(0, path.LastIndexOf("\\") + 1), @"..\ModuleDll\SCI\");
                }
                var config = JsonConvert.DeserializeObject<UpdateConfigJsonObject>(File.ReadAllText(Path.Combine(folder, fileName)));
                if (config != null)
                {
                    config.folder = folder;
                    LogManager.Log($"update_version = {config.update_version}", LogManager.LogLevel.Critical, "ReadUpdateConfigJsonFile");
                    return config;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "ReadUpdateConfigJsonFile");
            }
            LogErrorCode(ErrorHandler.ErrorCode.Main_InfUpdate_01);
            return null;
        }

        public static bool IsAsciNeedToUpdate(UpdateConfigJsonObject updateConfigObject, string hardwareID)
        {
            bool result = false;
            try
            {
                updateConfigObject.hardware_id = hardwareID;
                string driverVersion = GetDriverVersion(hardwareID);
                // No driver found means the device is not there to be updated.
                if (driverVersion == "")
                {
                    LogErrorCode(ErrorHandler.ErrorCode.Main_InfUpdate_02);
                }
                else
                {
                    result = IsPar1VersionLessThanPar2Version(driverVersion, updateConfigObject.update_version);
                }
                LogManager.Log($"DriverVersion = {driverVersion}, update_version = {updateConfigObject.update_version}, result = {result}", LogManager.LogLevel.Critical, "IsAsciNeedToUpdate");
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "IsAsciNeedToUpdate");
            }
            return result;
        }

        /// <summary>
        /// Installs the config's INF on the device with pnputil, elevated, and records the update.
        /// False when it could not be started, e.g. the elevation was declined.
        /// </summary>
        public static bool SendRPCUpdate(UpdateConfigJsonObject updateConfigObject)
        {
            try
            {
                var process = new Process
                {
                    StartInfo =
                        {
                            FileName = "pnputil.exe",
                            Arguments = $"/add-driver \"{Path.GetFullPath(Path.Combine(updateConfigObject.folder, updateConfigObject.package_inf))}\" /install",
                            Verb = "runas",
                            UseShellExecute = true
                        },
                    EnableRaisingEvents = true
                };
                // 3010 is success with a reboot needed; any other non-zero code is the update's
                // error, kept for GetAsciUpdatingResult.
                process.Exited += (sender, e) =>
                {
                    LogManager.Log($"pnputil ExitCode = {process.ExitCode}", LogManager.LogLevel.Critical, "SendRPCUpdate");
                    if (process.ExitCode != 0 && process.ExitCode != 3010)
                    {
                        LogErrorCode(ErrorHandler.ErrorCode.Main_InfUpdate_04, "SendRPCUpdate");
                        SetVersionInLocalSetting(UPDATE_RESULT_KEY, process.ExitCode.ToString());
                    }
                };
                SetVersionInLocalSetting(UPDATE_RESULT_KEY, "");
                process.Start();
                SetVersionInLocalSetting(UPDATE_VERSION_KEY, updateConfigObject.update_version);
                SetVersionInLocalSetting(UPDATE_HARDWARE_ID_KEY, updateConfigObject.hardware_id);
                ApplicationData.Current.LocalSettings.Values[UPDATE_START_TIME_KEY] = DateTimeOffset.Now;
                LogManager.Log("Start pnputil success", LogManager.LogLevel.Critical, "SendRPCUpdate");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "SendRPCUpdate");
                LogErrorCode(ErrorHandler.ErrorCode.Main_InfUpdate_03);
                return false;
            }
        }

        /// <summary>
        /// Available when no update is pending or the driver reached its version; Timeout when it
        /// failed or overran.
        /// </summary>
        public static UpdateState GetAsciUpdatingState()
        {
            UpdateState state = UpdateState.Available;
            try
            {
                if (!IsRecordedUpdateInstalled())
                {
                    state = (GetAsciUpdatingResult() == "" && !IsRecordedUpdateOverrun()) ? UpdateState.Updating : UpdateState.Timeout;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "GetAsciUpdatingState");
            }
            return state;
        }

        public static async Task<bool> IsAsciUpdatingSuccess()
        {
            bool result = false;
            try
            {
                while (!(result = IsRecordedUpdateInstalled()) && GetAsciUpdatingResult() == "" && !IsRecordedUpdateOverrun())
                {
                    await Task.Delay(5000);
                }
                if (result)
                {
                    // Counted as installed here, so CheckAsciUpdateFlow does not count it again.
                    SetVersionInLocalSetting(UPDATE_VERSION_KEY, "");
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "IsAsciUpdatingSuccess");
            }
            if (!result)
            {
                LogErrorCode(ErrorHandler.ErrorCode.Main_InfUpdate_05);
            }
            return result;
        }

        /// <summary>
        /// The installer's error code, "" when it has none (yet).
        /// </summary>
        public static string GetAsciUpdatingResult()
        {
            return GetVersionInLocalSetting(UPDATE_RESULT_KEY);
        }

        public static string GetVersionInLocalSetting(string key)
        {
            string value = "";
            try
            {
                value = ApplicationData.Current.LocalSettings.Values[key] as string ?? "";
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "GetVersionInLocalSetting");
            }
            LogManager.Log($"Key = {key}, value = {value}", LogManager.LogLevel.Critical, "GetVersionInLocalSetting");
            return value;
        }

        public static void SetVersionInLocalSetting(string key, string value)
        {
            try
            {
                ApplicationData.Current.LocalSettings.Values[key] = value;
                LogManager.Log($"Key = {key}, value = {value}", LogManager.LogLevel.Critical, "SetVersionInLocalSetting");
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "SetVersionInLocalSetting");
            }
        }

        /// <summary>
        /// Compares part by part as numbers; a missing or non-numeric part counts as 0.
        /// </summary>
        public static bool IsPar1VersionLessThanPar2Version(string par1, string par2)
        {
            string[] parts1 = par1.Split('.');
            string[] parts2 = par2.Split('.');
            for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                long number1 = 0, number2 = 0;
                if (i < parts1.Length)
                {
                    long.TryParse(parts1[i], out number1);
                }
                if (i < parts2.Length)
                {
                    long.TryParse(parts2[i], out number2);
                }
                if (number1 != number2)
                {
                    return number1 < number2;
                }
            }
            return false;
        }

        // True also when no update is recorded.
        private static bool IsRecordedUpdateInstalled()
        {
            string version = GetVersionInLocalSetting(UPDATE_VERSION_KEY);
            return version == "" || !IsPar1VersionLessThanPar2Version(GetDriverVersion(GetVersionInLocalSetting(UPDATE_HARDWARE_ID_KEY)), version);
        }

        private static bool IsRecordedUpdateOverrun()
        {
            return DateTimeOffset.Now - (DateTimeOffset)ApplicationData.Current.LocalSettings.Values[UPDATE_START_TIME_KEY] >= UPDATE_TIMEOUT;
        }

        // "" when no device has this hardware ID or WMI fails, so the update counts as not installed
        private static string GetDriverVersion(string hardwareID)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher($"SELECT DriverVersion FROM Win32_PnPSignedDriver WHERE HardWareID = '{hardwareID.Replace("\\", "\\\\")}'"))
                {
                    foreach (ManagementObject driver in searcher.Get())
                    {
                        return (string)driver["DriverVersion"] ?? "";
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "GetDriverVersion");
            }
            return "";
        }

        private static void LogErrorCode(ErrorHandler.ErrorCode errorCode, [CallerMemberName] string memberName = "")
        {
            LogManager.Log(string.Format("[{0}][0x{1:x}]", errorCode, errorCode), LogManager.LogLevel.ErrorCode, memberName);
        }
    }
}
