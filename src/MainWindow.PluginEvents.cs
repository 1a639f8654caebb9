/*
 * Connects the main window to its loaded plugins in both directions. Outgoing, it builds JSON
 * commands with Command, Version and optional Parameters and hands them to plugins in one of two
 * ways: through the window's events, one handler at a time with each failure logged, or through
 * BroadcastToPluginWithMultiThread, which calls every plugin in pluginInfoDict on its own thread
 * and reports whether all of them returned before a timeout. Incoming, RequestPluginDataEvent
 * queues a plugin request, runs it through AppReceiveRequestFromPlugin when the receiver is
 * "MainWindow", or fetches data from another plugin on a background thread and answers through the
 * supplied callback. A WM_COPYDATA hook turns launch-by-URI messages into a broadcast. Theme and
 * language changes notify plugins and then refresh the three hamburger-menu panels on the UI
 * dispatcher, which relies on pluginInfoDict holding every ID shown in the menu.
 */
using TaldeNo.MainPage.Elements;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BRIVERIAPluginInterface;
using TaldeNo.Helpers;
using TaldeNo.Managers;
using static TaldeNo.MainPage.Elements.HamburgerMenuItem;
using static TaldeNo.Managers.RestApiGateway;
using system = global::System;
using System.Windows.Controls;
using Microsoft.Toolkit.Uwp.Notifications;
using System.ServiceProcess;

namespace TaldeNo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector
    {
        #region Event handlers

        /// <summary>
        /// Stores the theme and tells plugins synchronously on the calling thread. It then queues
        /// the visual refresh at Background priority on the application dispatcher, so the UI work
        /// runs on the UI thread after plugins have been notified, whatever thread raised the
        /// event.
        /// </summary>
        private void OnThemeChanged(object sender, int theme)
        {
            // The queued lambda reads the field again, not a copy, so if another change lands
            // before the lambda runs, the refresh uses the newest value.
            themeStatus = theme;

            // Theme changes raised from here are always tagged with the GeneralUI style.
            InvokeEventPluginUIThemeChange((int)BRIVERIAPluginInterface.BRIVERIAPluginInterface.PluginUIStyle.GeneralUI, themeStatus);

            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                ChangeTitleBarColor();
                ChangeUIWithTheme(themeStatus);

                // Each item is rebuilt with the icon its owning plugin supplies for the new theme.
                // Every ItemID in these panels must be a key in pluginInfoDict, or the lookup
                // throws on the dispatcher thread, where nothing in this method catches it.
                foreach (HamburgerMenuItem hmItem in MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children)
                {
                    IASUSPlugin plugin = pluginInfoDict[hmItem.ItemID].BriveriaPlugin;
                    // The status is read before the refresh, and Select is applied again
                    // afterwards, so the item that was selected keeps its selected look once its
                    // text and icon are reset.
                    HamburgerMenuItem.ItemStatus itemStatus = hmItem.GetItemStatus();
                    HamburgerMenuItemHelper.UpdateHamburgerMenuItem(hmItem, themeStatus, hmItem.ItemID,
                        hmItem.TextContent,
                        plugin.GetPluginIcon((int)BRIVERIAPluginInterface.BRIVERIAPluginInterface.PluginIconType.HamburgerMenu,
                            themeStatus));
                    if (itemStatus == HamburgerMenuItem.ItemStatus.Select)
                    {
                        hmItem.SetItemStatus(ItemStatus.Select);
                    }
                }
                // Same refresh as the first panel, applied to the second panel's items.
                foreach (HamburgerMenuItem hmItem in MainHamburgerMenu.HamburgerMenuIndex1StackPanel.Children)
                {
                    IASUSPlugin plugin = pluginInfoDict[hmItem.ItemID].BriveriaPlugin;
                    HamburgerMenuItem.ItemStatus itemStatus = hmItem.GetItemStatus();
                    HamburgerMenuItemHelper.UpdateHamburgerMenuItem(hmItem, themeStatus, hmItem.ItemID,
                        hmItem.TextContent,
                        plugin.GetPluginIcon((int)BRIVERIAPluginInterface.BRIVERIAPluginInterface.PluginIconType.HamburgerMenu,
                            themeStatus));
                    if (itemStatus == HamburgerMenuItem.ItemStatus.Select)
                    {
                        hmItem.SetItemStatus(ItemStatus.Select);
                    }
                }
                // Same refresh for the third panel; the three loops differ only in the panel they
                // walk.
                foreach (HamburgerMenuItem hmItem in MainHamburgerMenu.HamburgerMenuIndex2StackPanel.Children)
                {
                    IASUSPlugin plugin = pluginInfoDict[hmItem.ItemID].BriveriaPlugin;
                    HamburgerMenuItem.ItemStatus itemStatus = hmItem.GetItemStatus();
                    HamburgerMenuItemHelper.UpdateHamburgerMenuItem(hmItem, themeStatus, hmItem.ItemID,
                        hmItem.TextContent,
                        plugin.GetPluginIcon((int)BRIVERIAPluginInterface.BRIVERIAPluginInterface.PluginIconType.HamburgerMenu,
                            themeStatus));
                    if (itemStatus == HamburgerMenuItem.ItemStatus.Select)
                    {
                        hmItem.SetItemStatus(ItemStatus.Select);
                    }
                }
            }));
        }
        #endregion
        #region methods

        /// <summary>
        /// Sends a SwitchUIContentByURI command carrying the raw URI to every plugin handler, with
        /// the main window as sender. It runs synchronously, so it returns only after every handler
        /// has been called.
        /// </summary>
        private void SwitchUIContentByURI(string uriString)
        {
            JObject jsonCommand = new JObject
            {
                {
                    "Command", "SwitchUIContentByURI"
                },
                {
                    "Version", "1.0.0.0"
                },
                {
                    "Parameters", new JArray
                    {
                        new JObject
                        {
                            {
                                "URIString", uriString
                            }
                        }
                    }
                }
            };

            InvokeEventBroadcastDataToPlugin(mainWindowUUID, jsonCommand);
        }

        /// <summary>
        /// Same shape as SwitchUIContentByURI, but the single parameter is PluginPath instead of
        /// URIString.
        /// </summary>
        private void SwitchUIContentByPath(string pluginPath)
        {
            JObject jsonCommand = new JObject
            {
                {
                    "Command", "SwitchUIContentByPath"
                },
                {
                    "Version", "1.0.0.0"
                },
                {
                    "Parameters", new JArray
                    {
                        new JObject
                        {
                            {
                                "PluginPath", pluginPath
                            }
                        }
                    }
                }
            };

            InvokeEventBroadcastDataToPlugin(mainWindowUUID, jsonCommand);
        }

        /// <summary>
        /// Broadcasts BackgroundInitial on a new background thread, so the caller is not held up by
        /// slow plugins and the thread does not keep the process alive at exit. isPrintLog makes
        /// each handler's duration appear in the log.
        /// </summary>
        private void RunPluginBackgroundInitial()
        {
            JObject jsonCommand = new JObject
            {
                {
                    "Command", "BackgroundInitial"
                },
                {
                    "Version", "1.0.0.0"
                }
            };

            new Thread(() =>
            {
                LogManager.Log("Start broadcast init2 to plugin", LogManager.LogLevel.Critical);
                InvokeEventBroadcastDataToPlugin(mainWindowUUID, jsonCommand, isPrintLog: true);
            })
            { IsBackground = true }.Start();
        }
        /// <summary>
        /// Calls each language-change handler separately instead of raising the event once, so a
        /// handler that throws is logged and the rest still run. The invocation list is taken once,
        /// so handlers added or removed during the loop do not affect this pass. A null event means
        /// there are no subscribers, and nothing happens.
        /// </summary>
        private void InvokeEventPluginLanguageChange(string languageCode)
        {
            Delegate[] delegates = EventPluginLanguageChange?.GetInvocationList();
            if (delegates != null)
            {
                foreach (Delegate del in delegates)
                {
                    try
                    {
                        // DynamicInvoke wraps a handler's exception in TargetInvocationException.
                        // The logged message and stack trace therefore belong to the wrapper, and
                        // the handler's own error is its InnerException.
                        del?.DynamicInvoke(this, languageCode);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log($"{del.Target} excption, Message = {ex.Message}, StackTrace = {ex.StackTrace}",
                            LogManager.LogLevel.Exception);
                        // {0} prints the error code's name and {1:x} prints the same value as
                        // lowercase hex, so the log line carries both.
                        LogManager.Log(string.Format("[{0}][0x{1:x}]", ErrorHandler.ErrorCode.Main_PluginPackage_02, ErrorHandler.ErrorCode.Main_PluginPackage_02), LogManager.LogLevel.ErrorCode);
                    }
                }
            }
        }

        /// <summary>
        /// Delivers a JSON command to each handler of EventBroadcastDataToPlugin in turn on the
        /// calling thread; a handler that fails is logged and does not stop the others. Because
        /// handlers run one after another, a slow plugin delays every later one.
        /// </summary>
        private void InvokeEventBroadcastDataToPlugin(int senderID, JObject jsonRequest, bool isPrintLog = false)
        {
            Delegate[] delegates = EventBroadcastDataToPlugin?.GetInvocationList();
            if (delegates != null)
            {
                foreach (Delegate del in delegates)
                {
                    try
                    {
                        // With isPrintLog set, each handler is timed with wall-clock DateTime.Now
                        // and the elapsed milliseconds are logged at Critical level. For example,
                        // a handler that takes 120 ms logs "time = 120 ms".
                        if (isPrintLog)
                        {
                            DateTime start = DateTime.Now;
                            del?.DynamicInvoke(senderID, jsonRequest);
                            TimeSpan timeSpan = DateTime.Now - start;
                            LogManager.Log($"Finish BroadcastDataToPlugin in {del.Target}, time = {timeSpan.TotalMilliseconds} ms", LogManager.LogLevel.Critical);
                        }
                        else
                        {
                            del?.DynamicInvoke(senderID, jsonRequest);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log($"{del.Target} excption, Message = {ex.Message}, StackTrace = {ex.StackTrace}",
                            LogManager.LogLevel.Exception);
                    }
                }
            }
        }

        /// <summary>
        /// Same per-handler pattern as InvokeEventPluginLanguageChange: it passes the style and
        /// theme as ints and logs Main_PluginPackage_03 when a handler fails.
        /// </summary>
        private void InvokeEventPluginUIThemeChange(int style, int theme)
        {
            Delegate[] delegates = EventPluginUIThemeChange?.GetInvocationList();
            if (delegates != null)
            {
                foreach (Delegate del in delegates)
                {
                    try
                    {
                        del?.DynamicInvoke(style, theme);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log($"{del.Target} excption, Message = {ex.Message}, StackTrace = {ex.StackTrace}",
                            LogManager.LogLevel.Exception);
                        LogManager.Log(string.Format("[{0}][0x{1:x}]", ErrorHandler.ErrorCode.Main_PluginPackage_03, ErrorHandler.ErrorCode.Main_PluginPackage_03), LogManager.LogLevel.ErrorCode);
                    }
                }
            }
        }

        /// <summary>
        /// Asks every plugin, each on its own thread, whether it can be stopped. It yields true
        /// only if all of them returned within 5000 ms, and a false result does not say which
        /// plugin was late. No reply value from the plugins is read here.
        /// </summary>
        private async Task<bool> BroadcastQueryStopPlugin()
        {
            JObject jsonRequest = new JObject
            {
                { 
                    "Command", "QueryStopPlugin" 
                },
                { 
                    "Version", "1.0.0.0" 
                }
            };
            return await BroadcastToPluginWithMultiThread(mainWindowUUID, jsonRequest, waitms: 5000);
        }

        /// <summary>
        /// Same as BroadcastQueryStopPlugin, but sends the StopPlugin command and allows up to
        /// 10000 ms.
        /// </summary>
        private async Task<bool> BroadcastStopPlugin()
        {
            JObject jsonRequest = new JObject
            {
                {
                    "Command", "StopPlugin"
                },
                {
                    "Version", "1.0.0.0"
                }
            };
            return await BroadcastToPluginWithMultiThread(mainWindowUUID, jsonRequest, waitms: 10000);
        }

        /// <summary>
        /// Calls ReceivePluginDataCallback on every plugin in pluginInfoDict at once, one dedicated
        /// background thread per plugin, and waits up to waitms for all of them to finish. The wait
        /// itself runs inside Task.Run, so an awaiting caller such as the UI thread is not blocked.
        /// Example: with three plugins and waitms 5000, if two finish in 1 s and the third takes 8
        /// s, the wait ends at 5 s and the method returns false while the third thread keeps
        /// running.
        /// </summary>
        private async Task<bool> BroadcastToPluginWithMultiThread(int senderID, JObject jsonObject, int waitms)
        {
            bool isAllResponded = false;
            // Used only for the per-plugin log line; a request without a Command logs an empty
            // name.
            string cmdName = (string)jsonObject["Command"];
            await Task.Run(() =>
            {
                // The countdown starts at the plugin count and each thread signals once, so the
                // event is set only when every thread has got past its call. With no plugins the
                // count is zero, the event starts set, and the method returns true at once.
                int taskCount = pluginInfoDict.Count;
                using (CountdownEvent countdownEvent = new CountdownEvent(taskCount))
                {
                    foreach (KeyValuePair<int, PluginInfo> pluginInfo in pluginInfoDict)
                    {
                        IASUSPlugin plugin = pluginInfo.Value.BriveriaPlugin;
                        // Each plugin gets its own thread, so a plugin that blocks does not hold
                        // up the calls to the others. IsBackground keeps a hung plugin from
                        // holding the process open.
                        new Thread(() =>
                        {
                            string pluginCOMMPath = pluginInfo.Value.PluginCommunicationPath;
                            // A plugin's exception is logged and the thread still goes on to
                            // signal, so a failing plugin counts as having responded.
                            try
                            {
                                DateTime start = DateTime.Now;
                                plugin.ReceivePluginDataCallback(senderID, jsonObject);
                                TimeSpan timeSpan = DateTime.Now - start;
                                LogManager.Log($"Finish {cmdName}, {pluginCOMMPath}, time = {timeSpan.TotalMilliseconds} ms", LogManager.LogLevel.Critical);
                            }
                            catch (Exception ex)
                            {
                                LogManager.Log($"{pluginCOMMPath}, Exception Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
                            }
                            // Signalling is guarded separately because a thread that finishes
                            // after the wait has timed out reaches an event the using block has
                            // already disposed. The resulting exception is logged here instead of
                            // escaping the thread.
                            try
                            {
                                countdownEvent.Signal();
                            }
                            catch (Exception ex)
                            {
                                LogManager.Log($"{pluginCOMMPath}, countdownEvent Signal Exception Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
                            }
                        })
                        { IsBackground = true }.Start();
                    }
                    try
                    {
                        // The bool that Wait returns is not used; IsSet, read right after the
                        // wait, decides the result.
                        countdownEvent.Wait(waitms);
                        isAllResponded = countdownEvent.IsSet;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log($"countdownEvent Wait Exception Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
                    }
                }
            });
            // Stays false if the wait threw, as well as on timeout.
            return isAllResponded;
        }

        /// <summary>
        /// Announces StopPluginEnded to all event handlers synchronously. Unlike the two stop
        /// requests, it has no timeout and returns no result.
        /// </summary>
        private void BroadcastStopPluginEnded()
        {
            JObject jsonCommand = new JObject
            {
                {
                    "Command", "StopPluginEnded"
                },
                {
                    "Version", "1.0.0.0"
                }
            };

            InvokeEventBroadcastDataToPlugin(mainWindowUUID, jsonCommand);
        }

        /// <summary>
        /// The message hook can only be attached once the window has a native handle, which is true
        /// from OnSourceInitialized onwards, so it is registered here after the base call.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            hwndSource.AddHook(WndProc);
        }

        /// <summary>
        /// Window-procedure hook for the whole window: every message passes through it. Only
        /// WM_COPYDATA with wparam equal to LaunchByURI is acted on, by broadcasting the copied
        /// string to plugins as a URI switch.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                try
                {
                    // The structure is marshalled from lparam into managed memory; the sender's
                    // data is only valid while this message is being handled.
                    COPYDATASTRUCT copyData = (COPYDATASTRUCT)Marshal.PtrToStructure(lparam, typeof(COPYDATASTRUCT));

                    if ((int)wparam == LaunchByURI)
                    {
                        SwitchUIContentByURI(copyData.lpData);
                    }
                }
                catch (Exception ex)
                {
                    // A bad payload is logged, and the message still continues to default
                    // handling.
                    LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
                }
            }

            // handled stays false even for processed messages, so WPF and other hooks still see
            // every message, WM_COPYDATA included.
            handled = false;
            return IntPtr.Zero;
        }
        #endregion methods
        /// <summary>
        /// Entry point for a request sent by a plugin or by the window to a named receiver. It
        /// first works out a printable sender path for logs. It then takes one of three routes: it
        /// queues the request, runs it inline for the receiver "MainWindow", or asks the target
        /// plugin on a background thread and reports back through receiveEvent.
        /// </summary>
        private void RequestPluginDataEvent(int senderID, string receiverPath, JObject jsonRequest, EventHandlerReceivePluginData receiveEvent)
        {
            // A sender that is a loaded plugin is named by its communication path. Otherwise it is
            // "MainWindow" for mainWindowUUID and "Unknown" for any other ID. The plugin lookup
            // runs second, so it wins if an ID appears in both.
            var senderPath = senderID == mainWindowUUID ? "MainWindow" : "Unknown";
            if (pluginInfoDict.ContainsKey(senderID))
            {
                senderPath = pluginInfoDict[senderID].PluginCommunicationPath;
            }
            try
            {
                LogManager.Log($"senderPath = {senderPath}, receiverPath= {receiverPath}, jsonRequest =\n{jsonRequest}"
                              , LogManager.LogLevel.None);

                // Requests are queued only while isQueuePluginRequest is set and their command is
                // not on pluginRequestNonQueueCommandList. Queued requests keep their callback so
                // they can be answered later.
                if (isQueuePluginRequest && !pluginRequestNonQueueCommandList.Contains((string)jsonRequest["Command"]))
                {
                    pluginRequestQueue.Enqueue(new PluginRequest
                    {
                        SenderID = senderID,
                        ReceiverPath = receiverPath,
                        JsonRequest = jsonRequest,
                        ReceiveEvent = receiveEvent
                    });
                }
                else
                {
                    // Requests to the main window run synchronously on the caller's thread. Any
                    // reply comes from the individual handlers in AppReceiveRequestFromPlugin.
                    if (receiverPath == "MainWindow")
                    {
                        AppReceiveRequestFromPlugin(senderID, jsonRequest, receiveEvent);
                    }
                    else
                    {
                        // Plugin-to-plugin requests run on a background thread, so the sender is
                        // not blocked by the receiver's GetPluginData. Exceptions there are logged
                        // inside the thread, since the outer catch cannot see them.
                        new Thread(() =>
                        {
                            try
                            {
                                if (pluginCOMMPathToIdDict.ContainsKey(receiverPath))
                                {
                                    // A path can map to several IDs; only the first one listed
                                    // receives the request, and the reply is sent with that ID as
                                    // its sender.
                                    int receiverID = pluginCOMMPathToIdDict[receiverPath][0];
                                    JObject jsonParameters = pluginInfoDict[receiverID].BriveriaPlugin.GetPluginData(senderID, jsonRequest);
                                    receiveEvent?.Invoke(receiverID, jsonParameters);
                                }
                                else
                                {
                                    LogManager.Log($"senderPath = {senderPath}, receiverPath= {receiverPath}, jsonRequest =\n{jsonRequest}. Receiver not found."
                                                  , LogManager.LogLevel.Critical);
                                    // When no plugin has that path, the sender still gets an
                                    // answer. It is a ReceiverNotFound command from the main
                                    // window that echoes the original command name under
                                    // OriginCommand, so a caller waiting on receiveEvent is not
                                    // left without a reply.
                                    var jsonParameters = new JObject
                                    {
                                        {"Command", "ReceiverNotFound"},
                                        {"Version", "1.0.0.0"},
                                        {
                                            "Parameters",
                                            new JArray
                                            {
                                                new JObject(new JProperty("OriginCommand", (string)jsonRequest["Command"]))
                                            }
                                        }
                                    };
                                    receiveEvent?.Invoke(mainWindowUUID, jsonParameters);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.Log($"senderPath = {senderPath}, receiverPath= {receiverPath}, jsonRequest =\n{jsonRequest}, Message = {ex.Message}, StackTrace = {ex.StackTrace}"
                                              , LogManager.LogLevel.Exception);
                            }
                        }) { IsBackground = true }.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log($"senderPath = {senderPath}, receiverPath= {receiverPath}, jsonRequest =\n{jsonRequest}, Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
                // Only failures on the calling thread reach this catch, such as an error while
                // queueing or logging.
                LogManager.Log(string.Format("[{0}][0x{1:x}]", ErrorHandler.ErrorCode.Main_PluginPackage_01, ErrorHandler.ErrorCode.Main_PluginPackage_01), LogManager.LogLevel.ErrorCode);
            }
        }

        /// <summary>
        /// Dispatches a request addressed to the main window by its Command string; most cases read
        /// their arguments from the first object of the Parameters array. Commands not listed fall
        /// through the switch and are ignored, with no reply or log entry. A missing or mistyped
        /// parameter throws while it is being read, so that command's handler is not called, and
        /// the catch logs the error with the sender's path.
        /// </summary>
        private void AppReceiveRequestFromPlugin(int senderID, JObject jsonRequest, EventHandlerReceivePluginData receiveEvent)
        {
            try
            {
                string command = (string)jsonRequest["Command"];
                switch (command)
                {
                    case "SetLanguage":
                        OnSetLanguage(senderID, (string)jsonRequest["Parameters"][0]["LanguageCode"]);
                    break;

                    case "ThemeChanged":
                        OnSettingsThemeChanged(senderID, (int)jsonRequest["Parameters"][0]["ThemeStatus"]);
                    break;

                    case "BRIVERIATutorialFinished":
                        // BackgroundWorkFlow is called right after the tutorial flag is saved. The
                        // page swap itself is only queued on the dispatcher and may run later.
                        OnBRIVERIATutorialFinished();
                        BackgroundWorkFlow();
                    break;

                    case "TutorialPPBroadcast":
                        // The whole request is relayed unchanged to every plugin, with the main
                        // window as sender.
                        OnTutorialPPBroadcast(jsonRequest);
                    break;

                    case "SetPageStatus":
                        OnSetPageStatus(senderID, (string)jsonRequest["Parameters"][0]["Status"]);
                    break;

                    case "SetHamburgerMenuStatus":
                        OnSetHamburgerMenuStatus((string)jsonRequest["Parameters"][0]["Status"]);
                        break;

                    case "WriteLog":
                        // Lets a plugin write a line into the host's log at level None.
                        LogManager.Log((string)jsonRequest["Parameters"][0]["LogMsg"], LogManager.LogLevel.None);
                    break;

                    case "SwitchMainUI":
                        OnSwitchMainUI(senderID);
                    break;

                    case "NavigationByPath":
                        OnNavigationByPath((string)jsonRequest["Parameters"][0]["BackwardCOMMPath"],
                                           (string)jsonRequest["Parameters"][0]["ForwardCOMMPath"]);
                    break;
                    
                    case "NavigationBack":
                        // BackCounts arrives as a string and is converted with Convert.ToInt32, so
                        // "2" means go back two steps. A missing value becomes a null string and
                        // converts to 0, while a non-numeric value throws into the catch below.
                        OnNavigationBack(Convert.ToInt32((string)jsonRequest["Parameters"][0]["BackCounts"]));
                    break;

                    // The command name is matched exactly as spelled here, "ResetNavgation".
                    case "ResetNavgation":
                        OnResetNavigation();
                    break;

                    case "SetNavigationStatus":
                        OnSetNavigationStatus((string)jsonRequest["Parameters"][0]["Status"]);
                    break;

                    case "GetMainWindowObject":
                        OnGetMainWindowObject(senderID, (string)jsonRequest["Parameters"][0]["ObjectName"]);
                    break;
                                           
                    case "TriggerRememberMeService":
                        // This case and the next two pass receiveEvent on, so their handlers can
                        // reply to the plugin; the other cases do not. GetCommunicationPath
                        // receives the request as a JSON string rather than a JObject.
                        OnTriggerRememberMeService(jsonRequest, receiveEvent);
                    break;

                    case "GetCommunicationPath":
                        OnGetCommunicationPath(senderID, jsonRequest.ToString(), receiveEvent);
                    break;

                    case "GetPluginVersionJsonString":
                        OnGetPluginVersionJsonString(senderID, receiveEvent);
                    break;
                    
                    case "ChangeIconImage":
                        OnChangeIconImage(jsonRequest);
                    break;

                    case "SetIconNotificationSymbol":
                        OnSetIconNotificationSymbol(senderID, (bool)jsonRequest["Parameters"][0]["IsShowSymbol"]);
                    break;
                                           
                    case "SetTaskbarItemInfo":
                        OnSetTaskbarItemInfo((string)jsonRequest["Parameters"][0]["TaskbarItemText"], (bool)jsonRequest["Parameters"][0]["IsShowTaskbarItem"]);
                    break;

                    case "SendBIEvent":
                    {
                        // Subject, Action, Page, Category and Count are required; Ecid is optional
                        // and stays -1 when absent. All values are read here on the calling
                        // thread, so a malformed request fails before anything is sent. The
                        // sending itself runs on the thread pool and is not awaited.
                        int subject = (int)jsonRequest["Parameters"][0]["Subject"];
                        int action = (int)jsonRequest["Parameters"][0]["Action"];
                        int page = (int)jsonRequest["Parameters"][0]["Page"];
                        string category = (string)jsonRequest["Parameters"][0]["Category"];
                        uint count = (uint)jsonRequest["Parameters"][0]["Count"];
                        int ecid = -1;
                        if (jsonRequest["Parameters"][0]["Ecid"] != null)
                        {
                            ecid = (int)jsonRequest["Parameters"][0]["Ecid"];
                        }
                        Task.Run(() => CollectActionInfoSend(subject, action, page, category, count, ecid));
                    }
                    break;

                    case "SendBIEventExt":
                    {
                        // Same as SendBIEvent, plus Appid and Label, which are cast to string and
                        // are null when missing.
                        int subject = (int)jsonRequest["Parameters"][0]["Subject"];
                        int action = (int)jsonRequest["Parameters"][0]["Action"];
                        int page = (int)jsonRequest["Parameters"][0]["Page"];
                        string category = (string)jsonRequest["Parameters"][0]["Category"];
                        string appid = (string)jsonRequest["Parameters"][0]["Appid"];
                        string label = (string)jsonRequest["Parameters"][0]["Label"];
                        uint count = (uint)jsonRequest["Parameters"][0]["Count"];
                        int ecid = -1;
                        if (jsonRequest["Parameters"][0]["Ecid"] != null)
                        {
                            ecid = (int)jsonRequest["Parameters"][0]["Ecid"];
                        }
                        Task.Run(() => CollectActionInfoSendExt(subject, action, page, category, appid, label, count, ecid));
                    }
                    break;

                    case "QueryStopPlugin":
                        // A plugin can also send QueryStopPlugin to the main window; that request
                        // is handled here, separately from the host's own broadcast of the same
                        // command.
                        OnQueryStopPlugin(senderID, jsonRequest);
                    break;

                    case "SwitchWebApiRegion":
                        OnSwitchWebApiRegion(senderID, (string)jsonRequest["Parameters"][0]["WebApiRegion"], (string)jsonRequest["Parameters"][0]["ToRegionCode"]);
                    break;

                    case "RunServiceRecovery":
                        OnRunServiceRecovery();
                    break;

                    case "UserProfileChanged":
                        OnUserProfileChanged(senderID, jsonRequest);
                    break;
                }
            }
            catch (Exception ex)
            {
                // The sender path is resolved only for the log line, using the same rule as
                // RequestPluginDataEvent.
                string senderPath = senderID == mainWindowUUID ? "MainWindow" : "Unknown";
                if (pluginInfoDict.ContainsKey(senderID))
                {
                    senderPath = pluginInfoDict[senderID].PluginCommunicationPath;
                }
                LogManager.Log($"senderPath = {senderPath}, jsonRequest =\n{jsonRequest}, Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }
        }

        /// <summary>
        /// Applies a language change. The sender path is resolved on the calling thread for
        /// logging, and all UI and settings work is queued on the dispatcher at Background
        /// priority, so the method returns before the change is applied. Errors inside that queued
        /// work are logged, not rethrown.
        /// </summary>
        private void OnSetLanguage(int senderID, string languageCode)
        {
            string senderPath = senderID == mainWindowUUID ? "MainWindow" : "Unknown";
            if (pluginInfoDict.ContainsKey(senderID))
            {
                senderPath = pluginInfoDict[senderID].PluginCommunicationPath;
            }
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    LogManager.Log("senderPath = " + senderPath + ", OnSetLanguage languageCode = " + languageCode, LogManager.LogLevel.Critical);

                    // The global code is updated before the UI, so code that reads
                    // GlobalVariable.currentLanguageCode sees the new value. Setting a new
                    // TranslationSource as DataContext makes the window's bindings read the new
                    // strings.
                    GlobalVariable.currentLanguageCode = languageCode;
                    this.DataContext = new TranslationSource(languageCode);

                    // Codes come as two comma-separated parts and are compared whole, and only
                    // these exact pairs pick a Chinese, Japanese or Korean XmlLanguage. For
                    // example, "zh-HK,zh-TW" gives zh-Hant, while anything else, "ja-JP,en-US"
                    // included, falls back to en-US.
                    if (GlobalVariable.currentLanguageCode == "zh-CN,zh-CN")
                    {
                        System.Windows.Application.Current.Resources["currentLanguageCodeResource"] = System.Windows.Markup.XmlLanguage.GetLanguage("zh-Hans");
                    }
                    else if (GlobalVariable.currentLanguageCode == "zh-TW,zh-TW" || GlobalVariable.currentLanguageCode == "zh-HK,zh-TW")
                    {
                        System.Windows.Application.Current.Resources["currentLanguageCodeResource"] = System.Windows.Markup.XmlLanguage.GetLanguage("zh-Hant");
                    }
                    else if (GlobalVariable.currentLanguageCode == "ja-JP,ja-JP")
                    {
                        System.Windows.Application.Current.Resources["currentLanguageCodeResource"] = System.Windows.Markup.XmlLanguage.GetLanguage("ja-JP");
                    }
                    else if (GlobalVariable.currentLanguageCode == "ko-KR,ko-KR")
                    {
                        System.Windows.Application.Current.Resources["currentLanguageCodeResource"] = System.Windows.Markup.XmlLanguage.GetLanguage("ko-KR");
                    }
                    else
                    {
                        System.Windows.Application.Current.Resources["currentLanguageCodeResource"] = System.Windows.Markup.XmlLanguage.GetLanguage("en-US");
                    }

                    try
                    {
                        // A failure to save the code to local settings is logged, and the rest of
                        // the change still runs.
                        Windows.Storage.ApplicationData.Current.LocalSettings.Values["TaldeNoLanguageCode"] = languageCode;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
                    }

                    // Unlike the exact matches above, right-to-left is chosen with Contains. Any
                    // code with ar-SA or he-IL in either part, such as "ar-SA,en-US", flips both
                    // the window and the global flow direction.
                    if (languageCode.Contains("ar-SA") || languageCode.Contains("he-IL"))
                    {
                        this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                        GlobalVariable.currentFlowDirection = System.Windows.FlowDirection.RightToLeft;
                    }
                    else
                    {
                        this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                        GlobalVariable.currentFlowDirection = System.Windows.FlowDirection.LeftToRight;
                    }

                    // Plugins are told of the new language before their menu texts are read back,
                    // so a plugin that switches its display name on this event returns the
                    // translated name in the loops below.
                    InvokeEventPluginLanguageChange(languageCode);
                    foreach (HamburgerMenuItem hmItem in MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children)
                    {
                        hmItem.TextContent = pluginInfoDict[hmItem.ItemID].BriveriaPlugin.GetPluginDisplayName();
                        hmItem.UpdateItemTextContentAutomationPropertiesName();
                    }
                    foreach (HamburgerMenuItem hmItem in MainHamburgerMenu.HamburgerMenuIndex1StackPanel.Children)
                    {
                        hmItem.TextContent = pluginInfoDict[hmItem.ItemID].BriveriaPlugin.GetPluginDisplayName();
                        hmItem.UpdateItemTextContentAutomationPropertiesName();
                    }
                    foreach (HamburgerMenuItem hmItem in MainHamburgerMenu.HamburgerMenuIndex2StackPanel.Children)
                    {
                        hmItem.TextContent = pluginInfoDict[hmItem.ItemID].BriveriaPlugin.GetPluginDisplayName();
                        hmItem.UpdateItemTextContentAutomationPropertiesName();
                    }
                    // GreetingAPIFlow runs on the thread pool and is not awaited, so the success
                    // line is logged without waiting for it.
                    Task.Run(() => GreetingAPIFlow());
                    LogManager.Log("Setting languageCode = " + languageCode + " succeed", LogManager.LogLevel.Critical);
                }
                catch (Exception ex)
                {
                    LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
                }
            }));
        }

        /// <summary>
        /// Marks the first launch as done in local settings, then queues the switch from the
        /// tutorial grid to the main page grid. The "End" line is logged as soon as the switch is
        /// queued, so it can appear before the grids change.
        /// </summary>
        private void OnBRIVERIATutorialFinished()
        {
            LogManager.Log("Start", LogManager.LogLevel.Critical);

            try
            {
                // A failed write is logged, and the grids are still switched for this session.
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["firstLaunch"] = false;
            }
            catch (Exception ex)
            {
                LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                TutorialPageGrid.Visibility = System.Windows.Visibility.Collapsed;
                MainPageGrid.Visibility = System.Windows.Visibility.Visible;
            }));

            LogManager.Log("End", LogManager.LogLevel.Critical);
        }

        private void OnTutorialPPBroadcast(JObject jsonRequest)
        {
            InvokeEventBroadcastDataToPlugin(mainWindowUUID, jsonRequest);
        }

        /// <summary>
        /// Sets the hamburger-menu status of the item whose ItemID equals pageID. Only "Normal" and
        /// "Hide" are recognized, and both reset lastSelectedItemID to 0. Any other string still
        /// sets the item to Normal but leaves lastSelectedItemID unchanged. For example, "Hide" for
        /// the selected page hides its item and clears the selection.
        /// </summary>
        private void OnSetPageStatus(int pageID, string status)
        {
            try
            {
                // The indexer throws for an ID not in pluginInfoDict, so such a request is logged
                // by the catch below and no menu item changes.
                LogManager.Log($"PluginName = {pluginInfoDict[pageID]?.PluginName}, Status = {status}", LogManager.LogLevel.Critical);

                ItemStatus itemStatus = ItemStatus.Normal;
                switch (status)
                {
                    case "Normal":
                        itemStatus = HamburgerMenuItem.ItemStatus.Normal;
                        lastSelectedItemID = 0;
                        break;
                    case "Hide":
                        itemStatus = HamburgerMenuItem.ItemStatus.Hide;
                        lastSelectedItemID = 0;
                        break;
                }

                // Only the lookup and the status change run on the dispatcher; lastSelectedItemID
                // has already been changed on the calling thread.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // The first matching item wins: each return leaves the whole lambda, so later
                    // panels are not searched once a match is found. An ID that appears in no
                    // panel changes nothing.
                    foreach (HamburgerMenuItem hmItem in MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children)
                    {
                        if (hmItem.ItemID == pageID)
                        {
                            hmItem.SetItemStatus(itemStatus);
                            return;
                        }
                    }

                    foreach (HamburgerMenuItem hmItem in MainHamburgerMenu.HamburgerMenuIndex1StackPanel.Children)
                    {
                        if (hmItem.ItemID == pageID)
                        {
                            hmItem.SetItemStatus(itemStatus);
                            return;
                        }
                    }

                    foreach (HamburgerMenuItem hmItem in MainHamburgerMenu.HamburgerMenuIndex2StackPanel.Children)
                    {
                        if (hmItem.ItemID == pageID)
                        {
                            hmItem.SetItemStatus(itemStatus);
                            return;
                        }
                    }

                }));
            }
            catch (Exception ex)
            {
                LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }
        }

    }

}
