using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using BRIVERIAPluginInterface;
using TaldeNo.Helpers;

namespace TaldeNo.Managers
{
    /// <summary>
    /// Loads plugin DLLs. MainWindow registers what is loaded, so this class keeps no plugin.
    /// </summary>
    public class PluginManager
    {
        /// <summary>
        /// Loads one after another and hands each created plugin back with a JSON that says where
        /// it came from, because MainWindow's PluginInfo is not visible here. A plugin that fails
        /// is logged and skipped.
        /// </summary>
        public static void CreateBriveriaPlugin(string parentName, List<string> pluginPaths, bool isExternalPlugin, Action<IASUSPlugin, JObject> callbackReceiveJsonResult)
        {
            foreach (string pluginPath in pluginPaths)
            {
                try
                {
                    IASUSPlugin plugin = LoadBriveriaPlugin(pluginPath);
                    callbackReceiveJsonResult(plugin, new JObject
                    {
                        { "PluginPath", pluginPath },
                        { "IsTempPlugin", isExternalPlugin },
                        { "ParentPluginName", parentName }
                    });
                }
                catch (Exception ex)
                {
                    LogManager.Log("pluginPath = " + pluginPath + ", Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
                }
            }
        }

        /// <summary>
        /// Creates the first public, non-abstract IASUSPlugin type of the DLL. Each step that fails
        /// logs its own error code and throws on, so the caller skips this plugin only.
        /// </summary>
        public static IASUSPlugin LoadBriveriaPlugin(string dllPath)
        {
            ErrorHandler.ErrorCode errorCode = ErrorHandler.ErrorCode.Main_DllLoading_01;
            try
            {
                // Resolved as OnGetPluginVersionJsonString does, so "..\ModuleDll\Home\BriveriaHome.dll"
                // is taken from the folder above the executable's.
                string dllAbsolutePath = dllPath;
                if (dllAbsolutePath.IndexOf(".\\") != 0 || dllAbsolutePath.IndexOf("\\") == -1)
                {
                    dllAbsolutePath = Path.GetFullPath(Path.Combine(ConfigManager.GetCurrentFolderPath(), dllAbsolutePath));
                }
                if (!File.Exists(dllAbsolutePath))
                {
                    throw new FileNotFoundException("File not found.", dllAbsolutePath);
                }
                errorCode = ErrorHandler.ErrorCode.Main_DllLoading_02;
                Assembly assembly = Assembly.LoadFrom(dllAbsolutePath);
                errorCode = ErrorHandler.ErrorCode.Main_DllLoading_03;
                Type pluginType = assembly.GetExportedTypes().First(t => !t.IsAbstract && typeof(IASUSPlugin).IsAssignableFrom(t));
                errorCode = ErrorHandler.ErrorCode.Main_DllLoading_04;
                return (IASUSPlugin)Activator.CreateInstance(pluginType);
            }
            catch (Exception)
            {
                LogManager.Log(string.Format("[{0}][0x{1:x}]", errorCode, errorCode), LogManager.LogLevel.ErrorCode);
                throw;
            }
        }
    }
}
