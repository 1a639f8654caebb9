/*
 * Drives a forced Microsoft Store update and the concurrent loading of nested plugins.
 * CheckUWPForceUpdate asks the Store for updates and, at the first mandatory one, calls
 * DownloadAndUpdateUWP. That method uses a version kept in local settings to tell a first forced
 * prompt from a repeat, then queues the dialog, install and status display on the WPF dispatcher.
 * LoadChildPlugins loads each path on its own thread and waits up to a minute. Each thread runs
 * PluginLoaded, which registers the plugin in dictionaries shared under _lock and then loads that
 * plugin's children the same way. A value converter fills a name placeholder in bound text.
 */
using BRIVERIAPluginInterface;
using Microsoft.Toolkit.Uwp.Notifications;
using TaldeNo.Helpers;
using TaldeNo.MainPage.Elements;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Windows.ApplicationModel;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using IO = System.IO;
using System.Globalization;
using TaldeNo.MainPage;
using System.ServiceProcess;
using Windows.Services.Store;
using WinRT;

namespace TaldeNo
{
    public partial class MainWindow : Window
    {
        private enum HamburgerMenuStatus
        {
            Normal,
            Freeze
        }

        private enum PromotionStatus
        {
            NotSupport,
            NotUsed,
            SharedCam,
            Adobe,
        }

        /// <summary>
        /// States passed to ShowUpdatingStatus: Updating once the user confirms the dialog, then
        /// Success or Fail depending on the install result.
        /// </summary>
        private enum UpdateStatus
        {
            Updating,
            Success,
            Fail
        }

        /// <summary>
        /// COM interface fetched from the StoreContext so Store dialogs get an owner window; the
        /// GUID and IUnknown-based layout must match the system interface or the As cast fails.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        public interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }

        /// <summary>
        /// Returns true only when the Store lists a mandatory update and DownloadAndUpdateUWP
        /// reports that the user confirmed it. No updates, only optional ones, or any exception
        /// give false. Example: updates [optional, mandatory] logs the first, acts on the second
        /// and stops.
        /// </summary>
        private async Task<bool> CheckUWPForceUpdate()
        {
            LogManager.Log("Start", LogManager.LogLevel.Critical, "CheckUWPForceUpdate");

            bool isDownloadAndUpdateUWP = false;

            try
            {
                StoreContext context = StoreContext.GetDefault();

                // A desktop process has no CoreWindow, so the Store context must be bound to a
                // window handle before any Store UI can appear; if the cast fails this
                // throws and the catch resets the loading page.
                IInitializeWithWindow initializeWithWindow = context.As<IInitializeWithWindow>();
                initializeWithWindow.Initialize(Process.GetCurrentProcess().MainWindowHandle);

                IReadOnlyList<StorePackageUpdate> updates = await context.GetAppAndOptionalStorePackageUpdatesAsync();

                if (updates.Count > 0)
                {
                    foreach (StorePackageUpdate update in updates)
                    {
                        // Only the first mandatory entry starts the flow and the break ends the
                        // loop; DownloadAndUpdateUWP fetches the list again itself and installs
                        // all of it, optional entries included.
                        if (update.Mandatory)
                        {
                            isDownloadAndUpdateUWP = await DownloadAndUpdateUWP(false);

                            // Once the update flow has been handed off, the loading page is reset
                            // through the dispatcher.
                            await System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                ShowLoadingPage(0, "", false, "CheckUWPForceUpdate");
                            }));

                            break;
                        }
                        else
                        {
                            LogManager.Log("update.Mandatory == false", LogManager.LogLevel.Critical, "CheckUWPForceUpdate");
                        }
                    }
                }
                else
                {
                    LogManager.Log("No update in store", LogManager.LogLevel.Critical, "CheckUWPForceUpdate");
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "CheckUWPForceUpdate");

                // Only reset loading page to here. User can't update window, if we don't reset page and user can't give up.
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    ShowLoadingPage(0, "", false, "CheckUWPForceUpdate");
                }));
            }

            LogManager.Log($"End, isDownloadAndUpdateUWP = {isDownloadAndUpdateUWP}", LogManager.LogLevel.Critical, "CheckUWPForceUpdate");

            return isDownloadAndUpdateUWP;
        }

        /// <summary>
        /// isUserRetry only changes which dialog style the non-silent path shows. The result is the
        /// captured flag that the queued lambda sets when the user confirms. Any exception before
        /// queuing leaves it false and resets the loading page so the user is not stuck.
        /// </summary>
        private async Task<bool> DownloadAndUpdateUWP(bool isUserRetry)
        {
            LogManager.Log("Start", LogManager.LogLevel.Critical, "DownloadAndUpdateUWP");

            bool isUserConfirmDownloadAndUpdate = false;

            try
            {
                StoreContext context = StoreContext.GetDefault();

                IInitializeWithWindow initializeWithWindow = context.As<IInitializeWithWindow>();
                initializeWithWindow.Initialize(Process.GetCurrentProcess().MainWindowHandle);

                IReadOnlyList<StorePackageUpdate> updates = await context.GetAppAndOptionalStorePackageUpdatesAsync();

                StorePackageUpdateResult result = null;

                bool isFirstForceUpdate = false;

                var lastForceUpdateVersion = ApplicationData.Current.LocalSettings.Values["TaldeNoLastForceUpdateVersion"];
                if (lastForceUpdateVersion == null)
                {
                    isFirstForceUpdate = true;

                    ApplicationData.Current.LocalSettings.Values["TaldeNoLastForceUpdateVersion"] = Package.Current.Id.Version.ToString();
                }
                else
                {
                    // The stored value is compared as text, so any difference counts as a first
                    // prompt, not only a newer version.
                    if ((string)lastForceUpdateVersion != Package.Current.Id.Version.ToString())
                    {
                        isFirstForceUpdate = true;

                        ApplicationData.Current.LocalSettings.Values["TaldeNoLastForceUpdateVersion"] = Package.Current.Id.Version.ToString();
                    }
                }

                // The lambda is async void, so this await only covers queuing the delegate; the
                // dialog, the install and the result handling all run after this method has
                // already returned; the lambda's own catch logs their failures.
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(async () =>
                {
                    try
                    {
                        ShowLoadingPage(2, "", false, "DownloadAndUpdateUWP");

                        ForceUpdateWindow forceUpdateWindow = new ForceUpdateWindow();

                        // The two branches differ only in dialog style and Store call. The silent
                        // install is used when the Store allows it; otherwise the Store's request
                        // call is used, which can show its own UI.
                        if (context.CanSilentlyDownloadStorePackageUpdates)
                        {
                            LogManager.Log("CanSilentlyDownloadStorePackageUpdates = true", LogManager.LogLevel.Critical, "DownloadAndUpdateUWP");

                            // In the silent path, the first forced prompt for this version gets
                            // its own style; isUserRetry is not consulted here.
                            if (isFirstForceUpdate)
                            {
                                forceUpdateWindow.SetCustomWindowStyle(ForceUpdateWindow.CustomWindowStyle.UwpForceUpdateFirstSilent);
                            }
                            else
                            {
                                forceUpdateWindow.SetCustomWindowStyle(ForceUpdateWindow.CustomWindowStyle.UwpForceUpdate);
                            }

                            // Owner keeps the dialog modal over the main window, and ShowDialog
                            // blocks this dispatcher callback until it closes.
                            forceUpdateWindow.Owner = System.Windows.Application.Current.MainWindow;

                            var dialogResult = forceUpdateWindow.ShowDialog();

                            // When user click yes button, dialogResult = true.
                            if (dialogResult.Value == true)
                            {
                                isUserConfirmDownloadAndUpdate = true;

                                LogManager.Log("Run TrySilentDownloadAndInstallStorePackageUpdatesAsync", LogManager.LogLevel.Critical, "DownloadAndUpdateUWP");

                                ShowUpdatingStatus(UpdateStatus.Updating);

                                // AsTask turns the Store's asynchronous operation into a Task so
                                // it can be awaited here; progress is not observed.
                                result = await context.TrySilentDownloadAndInstallStorePackageUpdatesAsync(updates).AsTask();
                            }
                            else
                            {
                                LogManager.Log("User close.", LogManager.LogLevel.Critical, "DownloadAndUpdateUWP");

                                // Declining a mandatory update ends the application; the return
                                // skips the result handling, where result would still be null.
                                System.Windows.Application.Current.Shutdown();
                                return;
                            }
                        }
                        else
                        {
                            LogManager.Log("CanSilentlyDownloadStorePackageUpdates = false", LogManager.LogLevel.Critical, "DownloadAndUpdateUWP");

                            // Only this branch uses isUserRetry, so a re-prompt after a cancel
                            // shows the retry style when silent install is unavailable.
                            if(isUserRetry)
                            {
                                forceUpdateWindow.SetCustomWindowStyle(ForceUpdateWindow.CustomWindowStyle.UwpForceUpdateRetry);
                            }
                            else
                            {
                                forceUpdateWindow.SetCustomWindowStyle(ForceUpdateWindow.CustomWindowStyle.UwpForceUpdate);
                            }

                            forceUpdateWindow.Owner = System.Windows.Application.Current.MainWindow;

                            var dialogResult = forceUpdateWindow.ShowDialog();

                            // When user click yes button, dialogResult = true.
                            if (dialogResult.Value == true)
                            {
                                isUserConfirmDownloadAndUpdate = true;

                                LogManager.Log("Run RequestDownloadAndInstallStorePackageUpdatesAsync", LogManager.LogLevel.Critical, "DownloadAndUpdateUWP");

                                ShowUpdatingStatus(UpdateStatus.Updating);

                                result = await context.RequestDownloadAndInstallStorePackageUpdatesAsync(updates).AsTask();
                            }
                            else
                            {
                                LogManager.Log("User close.", LogManager.LogLevel.Critical, "DownloadAndUpdateUWP");

                                System.Windows.Application.Current.Shutdown();
                                return;
                            }
                        }

                        // Only the first entry of StorePackageUpdateStatuses is logged here and
                        // checked below.
                        LogManager.Log($"DownloadAndInstallStorePackageUpdatesAsync result, OverallState: {result.OverallState}, StorePackageUpdateStatuses[0].PackageUpdateState: {result.StorePackageUpdateStatuses[0].PackageUpdateState}", LogManager.LogLevel.Critical, "DownloadAndUpdateUWP");

                        if (result.OverallState == StorePackageUpdateState.Canceled)
                        {
                            LogManager.Log($"[{ErrorHandler.ErrorCode.Main_UwpUpdate_01}][0x{ErrorHandler.ErrorCode.Main_UwpUpdate_01:x}]", LogManager.LogLevel.ErrorCode, "DownloadAndUpdateUWP");

                            // If app update is the first time, don't ask again:
                            if (isFirstForceUpdate)
                            {
                                isUserConfirmDownloadAndUpdate = false;

                                ShowUpdatingStatus(UpdateStatus.Fail);
                            }
                            // If the update is not the first time, remind again:
                            else
                            {
                                LogManager.Log("User retry.", LogManager.LogLevel.Critical, "DownloadAndUpdateUWP");

                                // The recursive call is not awaited and fetches the updates again.
                                // It finds isFirstForceUpdate false because the version is already
                                // stored, so each further cancel loops back here until the user
                                // installs or closes the dialog.
                                _ = DownloadAndUpdateUWP(true);
                            }
                        }
                        else if (result.OverallState == StorePackageUpdateState.Completed && result.StorePackageUpdateStatuses[0].PackageUpdateState == StorePackageUpdateState.Completed)
                        {
                            ShowUpdatingStatus(UpdateStatus.Success);
                        }
                        else
                        {
                            ShowUpdatingStatus(UpdateStatus.Fail);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures from the dialog, the install or the result handling are caught
                        // here inside the dispatcher callback, since the outer catch only covers
                        // the steps up to queuing.
                        LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "DownloadAndUpdateUWP");
                        ShowLoadingPage(0, "", false, "DownloadAndUpdateUWP");
                    }
                }));
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception, "DownloadAndUpdateUWP");

                // Only reset loading page to here. User can't update window, if we don't reset page and user can't give up.
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    ShowLoadingPage(0, "", false, "DownloadAndUpdateUWP");
                }));
            }

            LogManager.Log("End", LogManager.LogLevel.Critical, "DownloadAndUpdateUWP");

            return isUserConfirmDownloadAndUpdate;
        }

        /// <summary>
        /// Returns null for a null or empty list; otherwise it returns the plugins registered for
        /// the given paths, in list order. Paths whose load threw, or that had not registered when
        /// the 60-second wait ended, are left out. Example: three paths where the second throws
        /// give a two-item list.
        /// </summary>
        private async Task<List<BRIVERIAPluginInterface.IASUSPlugin>> LoadChildPlugins(List<string> childPluginPaths, bool isExternalPlugin, string parentName)
        {
            if (childPluginPaths == null || childPluginPaths.Any() == false)
            {
                return null;
            }

            await Task.Run(() =>
            {
                // The initial count equals the number of paths, so Wait returns once every thread
                // has signaled or the timeout passes. After a timeout, the code continues with
                // whatever has registered so far.
                using (CountdownEvent countdownEvent = new CountdownEvent(childPluginPaths.Count))
                {
                    void LoadPlugin(string pluginPath)
                    {
                        Thread.CurrentThread.IsBackground = true;
                        try
                        {
                            var childPluginInfo = new PluginInfo() { PluginPath = pluginPath, IsTempPlugin = isExternalPlugin, ParentPluginName = parentName };
                            // PluginLoaded also loads this plugin's own children and blocks until
                            // they finish, so this thread signals only after its whole subtree is
                            // done or its own waits have timed out.
                            LoadPluginDll(childPluginInfo);
                            PluginLoaded(childPluginInfo);
                        }
                        catch (Exception ex)
                        {
                            LogManager.Log(String.Format("Error occurs when loading child plugin {0}, error message: {1}", pluginPath, ex.Message), LogManager.LogLevel.Exception, "LoadChildPlugins");
                        }
                        // Signal is reached even when loading throws, so the countdown cannot
                        // stall on a failed plugin. A plugin that finishes after the 60-second
                        // wait signals an event the using block has disposed, and that exception
                        // is logged here.
                        try
                        {
                            countdownEvent.Signal();
                        }
                        catch (Exception ex)
                        {
                            LogManager.Log("countdownEvent Signal exception = " + ex.Message, LogManager.LogLevel.Exception, "LoadChildPlugins");
                        }
                    }

                    foreach (var pluginPath in childPluginPaths)
                    {
                        // One thread per path. Background threads don't keep the process alive if
                        // the application exits during loading. Each foreach iteration has its own
                        // pluginPath, so every lambda gets its own path.
                        new Thread(() => LoadPlugin(pluginPath)) { IsBackground = true }.Start();
                    }
                    try
                    {
                        countdownEvent.Wait(60 * 1000);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log("countdownEvent Wait exception = " + ex.Message, LogManager.LogLevel.Exception, "LoadChildPlugins");
                    }
                }
            });

            var loadedPlugins = new List<BRIVERIAPluginInterface.IASUSPlugin>();

            // Only paths with an entry in pluginPathToIdDict count. For a path loaded more than
            // once, the latest registered ID is used, and a path repeated in the list adds that
            // plugin once per occurrence.
            foreach (var pluginPath in childPluginPaths)
            {
                if (pluginPathToIdDict.ContainsKey(pluginPath))
                {
                    loadedPlugins.Add(pluginInfoDict[pluginPathToIdDict[pluginPath].Last()].BriveriaPlugin);
                }
            }

            return loadedPlugins;
        }

        /// <summary>
        /// Whatever PluginManager throws for the path propagates to the caller; in LoadChildPlugins
        /// that is logged per path.
        /// </summary>
        private void LoadPluginDll(PluginInfo pluginInfo)
        {
            pluginInfo.BriveriaPlugin = TaldeNo.Managers.PluginManager.LoadBriveriaPlugin(pluginInfo.PluginPath);
        }

        /// <summary>
        /// Names, joins and registers a loaded plugin, then loads the children it names under its
        /// own path. Loading threads run this side by side, so the dictionaries change under _lock.
        /// </summary>
        private void PluginLoaded(PluginInfo pluginInfo)
        {
            BRIVERIAPluginInterface.IASUSPlugin plugin = pluginInfo.BriveriaPlugin;
            pluginInfo.PluginName = plugin.GetPluginName();
            // The parent is a path: "MainWindow" (or "BriveriaTutorial") for the loaders, the
            // parent plugin's path for a child, e.g. "MainWindow:Home:TaldeNo_Hello".
            pluginInfo.PluginCommunicationPath = pluginInfo.ParentPluginName + ":" + pluginInfo.PluginName;
            // Ids start at 1, since 0 (mainWindowUUID) is the main window.
            plugin.SetPluginHost(Interlocked.Increment(ref pluginCommunicationUUID), pluginInfo.PluginCommunicationPath, RequestPluginDataEvent, RequestPluginUIEvent, ShowLoadingPageForPlugin);
            // Keyed by what the plugin reports, so the menu item made from GetPluginID finds it.
            int pluginID = plugin.GetPluginID();
            // pluginInfoDict.Add throws when the reported ID is already in use; the path maps and
            // event subscriptions are then skipped for that plugin. The two path maps keep a list
            // per key, created on first use, so several plugins can share a path or communication
            // path.
            lock (_lock)
            {
                pluginInfoDict.Add(pluginID, pluginInfo);
                (pluginPathToIdDict.TryGetValue(pluginInfo.PluginPath, out List<int> pathIDs) ? pathIDs : pluginPathToIdDict[pluginInfo.PluginPath] = new List<int>()).Add(pluginID);
                (pluginCOMMPathToIdDict.TryGetValue(pluginInfo.PluginCommunicationPath, out List<int> commPathIDs) ? commPathIDs : pluginCOMMPathToIdDict[pluginInfo.PluginCommunicationPath] = new List<int>()).Add(pluginID);
                // Subscribes the plugin's callbacks to the main window's broadcast, language and
                // theme events, so later raises reach every registered plugin.
                EventBroadcastDataToPlugin += plugin.ReceivePluginDataCallback;
                EventPluginLanguageChange += plugin.ReceiveLanguageChange;
                EventPluginUIThemeChange += plugin.ReceiveUIThemeChange;
            }
            // A plugin loaded after jsonDeviceStatus is set gets the current value at once, sent
            // with the main window's ID.
            if (jsonDeviceStatus != null)
            {
                plugin.SetPluginData(mainWindowUUID, jsonDeviceStatus);
            }
            // Asks the plugin for its child paths with a GetChildPluginPath command. The children
            // inherit IsTempPlugin and take this plugin's communication path as their parent. Wait
            // blocks this thread until they finish loading. A null or empty path list returns at
            // once.
            var jsonRequest = new Newtonsoft.Json.Linq.JObject { { "Command", "GetChildPluginPath" }, { "Version", "1.0.0.0" } };
            LoadChildPlugins(RetrievePluginPathListFromJson(plugin.GetPluginData(mainWindowUUID, jsonRequest)), pluginInfo.IsTempPlugin, pluginInfo.PluginCommunicationPath).Wait();
        }

        /// <summary>
        /// Follows the field order of the Win32 COPYDATASTRUCT: a pointer-sized value, a byte count
        /// and the data.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// lpData is marshaled as a pointer to a null-terminated ANSI copy of the string rather
            /// than as a raw IntPtr.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
    }

    public class GreetingNameReplaceConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Replaces every "{name}" in the bound string with the converter parameter. Example:
        /// "Hello, {name}" with parameter "friend" gives "Hello, friend". A null parameter removes
        /// the placeholder, and a value that is not a string fails the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((string)value).Replace("{name}", (string)parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way use is supported; a binding that writes back gets
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
