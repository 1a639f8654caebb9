/*
 * Builds and drives the main window's side menu: picks the plugin DLL paths the config allows for
 * the current device status, loads them, and adds one menu item per plugin to three stack panels.
 * After loading, InitMainPageHamburgerMenuItemAsync runs each plugin's Initial on its own thread.
 * While that runs, plugin requests are held back; afterwards they are replayed, and the first
 * available menu item's UI is shown. Menu clicks then move the selection, swap MainPageFrame
 * content and notify the old and new plugins. pluginInfoDict, pluginPathToIdDict and
 * lastSelectedItemID are the shared state; loading-overlay, back-button, background-check and
 * theme handlers sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Threading;
using BRIVERIAPluginInterface;
using BRIVERIAPluginInterface.CustomControls.QuickTips;
using TaldeNo.MainPage.Elements;
using TaldeNo.Managers;
using TaldeNo.Helpers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Management;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using Windows.System;
using System.Xaml;
using Microsoft.Win32;
using BRIVERIAPluginInterface.CustomControls.LoadingView;

namespace TaldeNo
{
    public partial class MainWindow : Window
    {
        private async Task LoadHamburgerMenuPlugins()
        {
            LogManager.Log("Start LoadHamburgerMenuPlugins", LogManager.LogLevel.None);
            // Each section list keeps config order and contains only paths whose item is enabled
            // for configDeviceStatus.
            List<string> briveriaIndex0PluginPathList = GetSupportedPluginPathList(configJsonObject.HamburgerMenuIndex0Item);
            List<string> briveriaIndex1PluginPathList = GetSupportedPluginPathList(configJsonObject.HamburgerMenuIndex1Item);
            List<string> briveriaIndex2PluginPathList = GetSupportedPluginPathList(configJsonObject.HamburgerMenuIndex2Item);
            // Union also drops duplicates, so a DLL listed in several sections is loaded once:
            // [a,b] ∪ [c] ∪ [b,d] gives [a,b,c,d].
            allHamburgerPluginPathList = briveriaIndex0PluginPathList.Union(briveriaIndex2PluginPathList).ToList().Union(briveriaIndex1PluginPathList).ToList();
            await LoadChildPlugins(allHamburgerPluginPathList, false, "MainWindow");

            List<IASUSPlugin> tmpPlugins = new List<IASUSPlugin>();
            // Paths that never received an id mapping during loading are skipped. If a path has
            // several ids, the menu uses the first ([0]), while LoadChildPlugins below returns the
            // last.
            foreach (var pluginPath in briveriaIndex0PluginPathList)
            {
                if (pluginPathToIdDict.ContainsKey(pluginPath))
                {
                    tmpPlugins.Add(pluginInfoDict[pluginPathToIdDict[pluginPath][0]].BriveriaPlugin);
                }
            }
            InsertPluginsToMenuStackPanel(tmpPlugins, MainHamburgerMenu.HamburgerMenuIndex0StackPanel);

            tmpPlugins = new List<IASUSPlugin>();
            foreach (var pluginPath in briveriaIndex1PluginPathList)
            {
                if (pluginPathToIdDict.ContainsKey(pluginPath))
                {
                    tmpPlugins.Add(pluginInfoDict[pluginPathToIdDict[pluginPath][0]].BriveriaPlugin);
                }
            }
            InsertPluginsToMenuStackPanel(tmpPlugins, MainHamburgerMenu.HamburgerMenuIndex1StackPanel);

            tmpPlugins = new List<IASUSPlugin>();
            foreach (var pluginPath in briveriaIndex2PluginPathList)
            {
                if (pluginPathToIdDict.ContainsKey(pluginPath))
                {
                    tmpPlugins.Add(pluginInfoDict[pluginPathToIdDict[pluginPath][0]].BriveriaPlugin);
                }
            }
            InsertPluginsToMenuStackPanel(tmpPlugins, MainHamburgerMenu.HamburgerMenuIndex2StackPanel);

            // Only sections 0 and 1 count toward the scroll height, plus 30. Their first item
            // supplies ItemHeight; section 0 is empty when none of its plugins supports the device
            // or loads, and with no item at all there is no height to add. For example, 5 + 3
            // items at height 48 gives 8 * 48 + 30 = 414.
            UIElementCollection countedItems = MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children.Count > 0 ? MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children : MainHamburgerMenu.HamburgerMenuIndex1StackPanel.Children;
            MainHamburgerMenu.MaxScrollHeight = (MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children.Count + MainHamburgerMenu.HamburgerMenuIndex1StackPanel.Children.Count) * (countedItems.Count > 0 ? ((HamburgerMenuItem)countedItems[0]).ItemHeight : 0) + 30;
            // Set only after all three sections are filled and the scroll height is known.
            GlobalVariable.isInitPluginFinish = true;
            LogManager.Log("End LoadHamburgerMenuPlugins", LogManager.LogLevel.None);
        }

        private async Task<bool> LoadPreloadPlugin()
        {
            LogManager.Log("Start", LogManager.LogLevel.None);
            // The result is true only when at least one preload plugin comes back. A null list
            // makes "?.Count() > 0" compare null with 0, which is false.
            bool bResult = false;
            List<string> briveriaPreloadPluginPathList = GetSupportedPluginPathList(configJsonObject.BriveriaPreloadItem);
            List<IASUSPlugin> briveriaPreloadPluginList = await LoadChildPlugins(briveriaPreloadPluginPathList, false, "MainWindow");
            if (briveriaPreloadPluginList?.Count() > 0)
            {
                bResult = true;
            }
            LogManager.Log($"End, result = {bResult}", LogManager.LogLevel.None);
            return bResult;
        }

        /// <summary>
        /// Same pattern as LoadPreloadPlugin, applied to the common-plugin section of the config.
        /// </summary>
        private async Task<bool> LoadCommonPlugin()
        {
            LogManager.Log("Start", LogManager.LogLevel.None);
            bool bResult = false;
            List<string> briveriaCommonPluginPathList = GetSupportedPluginPathList(configJsonObject.BriveriaCommonItem);
            List<IASUSPlugin> briveriaCommonPluginList = await LoadChildPlugins(briveriaCommonPluginPathList, false, "MainWindow");
            if (briveriaCommonPluginList?.Count() > 0)
            {
                bResult = true;
            }
            LogManager.Log($"End, result = {bResult}", LogManager.LogLevel.None);
            return bResult;
        }

        private async Task<bool> LoadTutorialPlugin()
        {
            LogManager.Log("Start LoadTutorialPlugin", LogManager.LogLevel.None);
            bool bResult = false;
            List<string> briveriaTutorialPluginPathList = GetSupportedPluginPathList(configJsonObject.BriveriaTutorialItem);
            // Tutorial plugins are created under the parent name "BriveriaTutorial" rather than
            // "MainWindow".
            List<IASUSPlugin> briveriaTutorialPluginList = await LoadChildPlugins(briveriaTutorialPluginPathList, false, "BriveriaTutorial");
            // On success the tutorial replaces the main page, and only the first returned plugin
            // supplies its UI.
            if (briveriaTutorialPluginList?.Count() > 0)
            {
                TutorialPageGrid.Visibility = Visibility.Visible;
                MainPageGrid.Visibility = Visibility.Collapsed;
                TutorialFrame.Content = briveriaTutorialPluginList.First().GetPluginUI(EntryPointType.None, new JObject(), null);
                bResult = true;
            }
            LogManager.Log($"End LoadTutorialPlugin, result = {bResult}", LogManager.LogLevel.None);
            return bResult;
        }

        /// <summary>
        /// Maps config items to DLL paths for the current device status. Each item's matching
        /// support flag must be exactly the string "1"; any other value, or a status with no case
        /// below, excludes the item. The array itself must not be null, because the foreach sits
        /// outside the try. An item that throws is logged and skipped, and a path listed twice is
        /// returned twice.
        /// </summary>
        private List<string> GetSupportedPluginPathList(BriveriaPluginItem[] briveriaPluginItems)
        {
            List<string> supportedPluginPathList = new List<string>();
            foreach (var briveriaPluginItem in briveriaPluginItems)
            {
                try
                {
                    bool isSupport = false;
                    switch (configDeviceStatus)
                    {
                        case DeviceManager.TaldeNoDeviceStatus.NoService:
                            isSupport = (briveriaPluginItem.supportNoService == "1");
                            break;
                        case DeviceManager.TaldeNoDeviceStatus.NonBRIVERIA:
                            isSupport = (briveriaPluginItem.supportNonBRIVERIA == "1");
                            break;
                        case DeviceManager.TaldeNoDeviceStatus.BRIVERIA1000:
                            isSupport = (briveriaPluginItem.supportBRIVERIA1000 == "1");
                            break;
                        case DeviceManager.TaldeNoDeviceStatus.BRIVERIA2018:
                            isSupport = (briveriaPluginItem.supportBRIVERIA2018 == "1");
                            break;
                        case DeviceManager.TaldeNoDeviceStatus.MB:
                            isSupport = (briveriaPluginItem.supportMB == "1");
                            break;
                        case DeviceManager.TaldeNoDeviceStatus.SMode:
                            isSupport = (briveriaPluginItem.supportS == "1");
                            break;
                        case DeviceManager.TaldeNoDeviceStatus.NUC:
                            isSupport = (briveriaPluginItem.supportNUC == "1");
                            break;
                    }
                    if (isSupport)
                    {
                        supportedPluginPathList.Add(briveriaPluginItem.dllPath);
                    }
                }
                catch(Exception e)
                {
                    LogManager.Log("Message = " + e.Message + ", StackTrace = " + e.StackTrace, LogManager.LogLevel.Exception);
                }
            }
            return supportedPluginPathList;
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no paths, which is why callers test the
        /// result with "?.Count()".
        /// </summary>
        private async Task<List<IASUSPlugin>> LoadChildPlugins(string parentName, List<string> childPluginPaths, bool isExternalPlugin)
        {
            if (childPluginPaths == null || childPluginPaths.Count() <= 0)
            {
                return null;
            }

            // Plugin creation runs on the thread pool so the awaiting caller's thread is not
            // blocked. Each created plugin is reported through CallbackReceiveJsonResult.
            await Task.Run(() => PluginManager.CreateBriveriaPlugin(parentName, childPluginPaths, isExternalPlugin, CallbackReceiveJsonResult));

            List<IASUSPlugin> tempPluginList = new List<IASUSPlugin>();
            // The result follows childPluginPaths order. It uses the newest id recorded for each
            // path and omits paths that have no entry in pluginPathToIdDict.
            foreach (string pluginPath in childPluginPaths)
            {
                if (pluginPathToIdDict.ContainsKey(pluginPath))
                {
                    tempPluginList.Add(pluginInfoDict[pluginPathToIdDict[pluginPath].Last()].BriveriaPlugin);
                }
            }
            return tempPluginList;
        }

        /// <summary>
        /// Turns the creation callback's JSON fields into a PluginInfo and hands it to
        /// PluginLoaded.
        /// </summary>
        private void CallbackReceiveJsonResult(IASUSPlugin plugin, JObject jsonResult)
        {
            PluginLoaded(new PluginInfo
            {
                BriveriaPlugin = plugin,
                PluginPath = (string)jsonResult["PluginPath"],
                IsTempPlugin = (bool)jsonResult["IsTempPlugin"],
                ParentPluginName = (string)jsonResult["ParentPluginName"]
            });
        }

        /// <summary>
        /// Returns null for a null object, for any Command other than "GetChildPluginPath", or when
        /// parsing throws (for example, when Parameters is missing).
        /// {"Command":"GetChildPluginPath","Parameters":[{"PluginPath":"x"}]} gives ["x"]; an entry
        /// without PluginPath adds null.
        /// </summary>
        private List<string> RetrievePluginPathListFromJson(JObject jsonObject)
        {
            try
            {
                if (jsonObject == null || (string)jsonObject["Command"] != "GetChildPluginPath")
                {
                    return null;
                }
                List<string> pluginPaths = new List<string>();
                foreach (var item in jsonObject["Parameters"])
                {
                    pluginPaths.Add((string)item["PluginPath"]);
                }
                return pluginPaths;
            }
            catch(Exception e)
            {
                LogManager.Log("Message = " + e.Message + ", StackTrace = " + e.StackTrace, LogManager.LogLevel.Exception);
            }
            return null;
        }

        private void InsertPluginsToMenuStackPanel(List<IASUSPlugin> plugins, StackPanel stackPanel)
        {
            if(plugins == null || plugins.Count() == 0)
            {
                return;
            }
            // Items are appended in list order, so the menu shows the config order. A plugin whose
            // getters throw is logged and left out without stopping the rest.
            foreach (var plugin in plugins)
            {
                try
                {
                    // The plugin id becomes the item's ItemID, which the click handlers later use
                    // as the pluginInfoDict key.
                    int itemID = plugin.GetPluginID();
                    string itemName = plugin.GetPluginDisplayName();
                    JObject itemJsonIcon = plugin.GetPluginIcon(EntryPointType.None, themeStatus);
                    HamburgerMenuItem menuItem = HamburgerMenuItemHelper.CreateHamburgerMenuItem(
                        themeStatus, itemID, itemName, itemJsonIcon, OnHamburgerButtonClick);
                    if (menuItem != null)
                    {
                        stackPanel.Children.Add(menuItem);
                    }
                }
                catch(Exception e)
                {
                    LogManager.Log("Message = " + e.Message + ", StackTrace = " + e.StackTrace, LogManager.LogLevel.Exception);
                }
            }
        }

        private async Task InitMainPageHamburgerMenuItemAsync()
        {
            LogManager.Log("Start InitMainPageHamburgerMenuItemAsync", LogManager.LogLevel.Critical);
            // While this flag is true, plugin requests are held in pluginRequestQueue; they are
            // replayed below once every plugin has initialized or the wait has timed out.
            isQueuePluginRequest = true;
            await Task.Run(() =>
            {
                // One count per plugin. With an empty dictionary the count is 0 and Wait returns
                // at once.
                using (CountdownEvent countdownEvent = new CountdownEvent(pluginInfoDict.Count))
                {
                    foreach(var pluginInfo in pluginInfoDict)
                    {
                        var plugin = pluginInfo.Value.BriveriaPlugin;
                        // A separate thread per plugin lets a slow Initial run in parallel with
                        // the others. Each thread uses its own foreach variable, so it initializes
                        // the right plugin.
                        Thread initThread = new Thread(() =>
                        {
                            string pluginCommunicationPath = pluginInfo.Value.PluginCommunicationPath;
                            try
                            {
                                DateTime start = DateTime.Now;
                                plugin.Initial();
                                TimeSpan time = DateTime.Now - start;
                                LogManager.Log($"Finish initial {pluginCommunicationPath}, time = {time.TotalMilliseconds} ms", LogManager.LogLevel.Critical);
                            }
                            catch (Exception e)
                            {
                                LogManager.Log(pluginCommunicationPath + ", Message = " + e.Message + ", StackTrace = " + e.StackTrace, LogManager.LogLevel.Exception);
                            }
                            // let the countdownEvent decrease the count by 1
                            try
                            {
                                // Wait may already have timed out and the using block disposed the
                                // event, so Signal can throw here; it is caught so a late thread
                                // ends quietly.
                                countdownEvent.Signal();
                            }
                            catch (Exception e)
                            {
                                LogManager.Log(pluginCommunicationPath + ", countdownEvent signal, Message = " + e.Message + ", StackTrace = " + e.StackTrace, LogManager.LogLevel.Exception);
                            }
                        });
                        // Background threads do not keep the process alive if a plugin's Initial
                        // never returns.
                        initThread.IsBackground = true;
                        initThread.Start();
                    }
                    // wait until all threads completes or time out(let the count down to 0).
                    try
                    {
                        // After 60 seconds startup continues even if some plugins are still
                        // initializing; their threads keep running.
                        countdownEvent.Wait(60000);
                    }
                    catch (Exception e)
                    {
                        LogManager.Log("countdownEvent Wait exception = " + e.Message, LogManager.LogLevel.Exception);
                    }
                }
            });
            ShowLoadingPercentage(80);
            isQueuePluginRequest = false;
            LogManager.Log("Start RequestPluginDataEvent from queue", LogManager.LogLevel.Critical);
            // The flag is cleared before draining, and the loop runs until the queue reports
            // empty. A failed dequeue or request is logged, and the loop keeps going.
            while (pluginRequestQueue?.Count > 0)
            {
                try
                {
                    if (pluginRequestQueue.TryDequeue(out PluginRequest pluginRequest))
                    {
                        RequestPluginDataEvent(pluginRequest.SenderID, pluginRequest.ReceiverPath, pluginRequest.JsonRequest, pluginRequest.ReceiveEvent);
                    }
                    else
                    {
                        LogManager.Log("pluginRequestQueue.TryDequeue failed", LogManager.LogLevel.Exception);
                    }
                }
                catch (Exception e)
                {
                    LogManager.Log("Message = " + e.Message + ", StackTrace = " + e.StackTrace, LogManager.LogLevel.Exception);
                }
            }
            LogManager.Log("End RequestPluginDataEvent from queue", LogManager.LogLevel.Critical);
            ShowLoadingPercentage(90);
            // Pushes the current theme to all plugins once, after initialization and queued
            // requests.
            InvokeEventPluginUIThemeChange((int)BRIVERIAPluginInterface.BRIVERIAPluginInterface.PluginUIStyle.GeneralUI, themeStatus);
            if (pluginInfoDict.Count > 0)
            {
                // Startup opens the first item of the first non-empty section, checked in order 0,
                // 1, 2, and marks it selected so later clicks can compare against
                // lastSelectedItemID.
                JObject json = new JObject()
                {
                    { "Command", "GetMainUI" },
                    { "Version", "1.0.0.0" }
                };
                if (MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children.Count > 0)
                {
                    HamburgerMenuItem firstItem = (HamburgerMenuItem)MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children[0];
                    firstItem.SetItemStatus(HamburgerMenuItem.ItemStatus.Select);
                    lastSelectedItemID = firstItem.ItemID;
                    MainPageFrame.Content = pluginInfoDict[firstItem.ItemID].BriveriaPlugin.GetPluginUI(EntryPointType.None, json, null);
                }
                else if (MainHamburgerMenu.HamburgerMenuIndex1StackPanel.Children.Count > 0)
                {
                    HamburgerMenuItem firstItem = (HamburgerMenuItem)MainHamburgerMenu.HamburgerMenuIndex1StackPanel.Children[0];
                    firstItem.SetItemStatus(HamburgerMenuItem.ItemStatus.Select);
                    lastSelectedItemID = firstItem.ItemID;
                    MainPageFrame.Content = pluginInfoDict[firstItem.ItemID].BriveriaPlugin.GetPluginUI(EntryPointType.None, json, null);
                }
                else if (MainHamburgerMenu.HamburgerMenuIndex2StackPanel.Children.Count > 0)
                {
                    HamburgerMenuItem firstItem = (HamburgerMenuItem)MainHamburgerMenu.HamburgerMenuIndex2StackPanel.Children[0];
                    firstItem.SetItemStatus(HamburgerMenuItem.ItemStatus.Select);
                    lastSelectedItemID = firstItem.ItemID;
                    MainPageFrame.Content = pluginInfoDict[firstItem.ItemID].BriveriaPlugin.GetPluginUI(EntryPointType.None, json, null);
                }
            }
            // A startup argument containing "briveria-support:" overrides the default first page.
            if (GlobalVariable.startupArg != string.Empty && GlobalVariable.startupArg.IndexOf("briveria-support:") != -1)
            {
                SwitchUIContentByURI(GlobalVariable.startupArg);
            }
            // Style 0 hides the loading overlay that covered startup.
            ShowLoadingPage(0,"");
        }

        private void MainHamburgerMenu_MenuButtonClick(object sender, EventArgs e)
        {
            // The virtual grid is 56 wide when the menu is collapsed and 248 when it is expanded.
            // At a window width of 640 or less it stays 56 even when expanded: 640 gives 56, and
            // 641 gives 248.
            if (MainHamburgerMenu.IsMenuExpand)
            {
                if (ActualWidth <= 640)
                {
                    VirtualMainHamburgerMenuGrid.Width = 56;
                }
                else
                {
                    VirtualMainHamburgerMenuGrid.Width = 248;
                }
                
            }
            else
            {
                VirtualMainHamburgerMenuGrid.Width = 56;
            }
        }

        /// <summary>
        /// Handles both real clicks and programmatic calls. A call with null event args only moves
        /// the selection and swaps the page; it skips navigation reset, plugin click notification,
        /// logging and BI.
        /// </summary>
        private void OnHamburgerButtonClick(object sender, EventArgs e)
        {
            try
            {
                // A frozen menu ignores clicks. Otherwise isHamburgerBtnCanClick is cleared and
                // hamburgerBtnTimer started, so further clicks are dropped until the flag is set
                // true again.
                if (hamburgerMenuStatus == HamburgerMenuStatus.Freeze || !isHamburgerBtnCanClick)
                {
                    return;
                }
                isHamburgerBtnCanClick = false;
                hamburgerBtnTimer.Start();
                if (e != null)
                {
                    OnResetNavigation();
                }
                
                if (CRMQuickTipsGrid.Children.Count != 0)
                {
                    CRMQuickTipsGrid.Children.Remove(quickTips);
                }
                // The sender must be a HamburgerMenuItem; any other type throws and is logged by
                // the outer catch.
                int itemID = ((HamburgerMenuItem)sender).ItemID;
                // All three panels are scanned, so the item previously selected in another section
                // is returned to Normal.
                foreach (HamburgerMenuItem item in MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children)
                {
                    if (item.ItemID == itemID)
                    {
                        item.SetItemStatus(HamburgerMenuItem.ItemStatus.Select);
                    }
                    else
                    {
                        if (item.GetItemStatus() == HamburgerMenuItem.ItemStatus.Select)
                        {
                            item.SetItemStatus(HamburgerMenuItem.ItemStatus.Normal);
                        }
                    }
                }
                foreach (HamburgerMenuItem item in MainHamburgerMenu.HamburgerMenuIndex1StackPanel.Children)
                {
                    if (item.ItemID == itemID)
                    {
                        item.SetItemStatus(HamburgerMenuItem.ItemStatus.Select);
                    }
                    else
                    {
                        if (item.GetItemStatus() == HamburgerMenuItem.ItemStatus.Select)
                        {
                            item.SetItemStatus(HamburgerMenuItem.ItemStatus.Normal);
                        }
                    }
                }
                foreach (HamburgerMenuItem item in MainHamburgerMenu.HamburgerMenuIndex2StackPanel.Children)
                {
                    if (item.ItemID == itemID)
                    {
                        item.SetItemStatus(HamburgerMenuItem.ItemStatus.Select);
                    }
                    else
                    {
                        if (item.GetItemStatus() == HamburgerMenuItem.ItemStatus.Select)
                        {
                            item.SetItemStatus(HamburgerMenuItem.ItemStatus.Normal);
                        }
                    }
                }

                // Clicking the already-selected item only refreshes the frame and does not send an
                // unclick to it.
                if (lastSelectedItemID == itemID)
                {
                    MainPageFrame.Refresh();
                }
                else
                {
                    JObject json = new JObject()
                    {
                        { "Command", "GetMainUI" },
                        { "Version", "1.0.0.0" }
                    };
                    // The new plugin's UI is set first; the previously selected plugin is told it
                    // was unclicked only afterwards. A failure in that notice is logged and does
                    // not undo the switch.
                    MainPageFrame.Content = pluginInfoDict[itemID].BriveriaPlugin.GetPluginUI(EntryPointType.None, json, null);
                    if (pluginInfoDict.Keys.Contains(lastSelectedItemID))
                    {
                        try
                        {
                            JObject unclickJson = new JObject()
                            {
                                { "Command", "OnHamburgerButtonUnClick" },
                                { "Version", "1.0.0.0" }
                            };
                            pluginInfoDict[lastSelectedItemID].BriveriaPlugin.SetPluginData(EntryPointType.None, unclickJson);
                        }
                        catch (Exception exc)
                        {
                            LogManager.Log("Message = " + exc.Message + ", StackTrace = " + exc.StackTrace, LogManager.LogLevel.Exception);
                        }
                    }
                    lastSelectedItemID = itemID;
                }

                if (e != null)
                {
                    JObject clickJson = new JObject()
                    {
                        { "Command", "OnHamburgerButtonClick" },
                        { "Version", "1.0.0.0" }
                    };
                    pluginInfoDict[itemID].BriveriaPlugin.SetPluginData(EntryPointType.None, clickJson);
                    LogManager.Log("User clicks plugin, name = " + pluginInfoDict[itemID].PluginName, LogManager.LogLevel.Critical);
                    // pluginToFunctionName must contain the plugin name; a missing key throws, and
                    // the outer catch logs it after the click notice was already sent.
                    WriteBI(104, "MAIN_SIDEMENU_" + GlobalVariable.BILogger.pluginToFunctionName[pluginInfoDict[itemID].PluginName], 3, 501, 1);
                }
            }
            catch (Exception exc)
            {
                LogManager.Log("Message = " + exc.Message + ", StackTrace = " + exc.StackTrace, LogManager.LogLevel.Exception);
            }
        }

        private void OnHamburgerBackButtonClick(object sender, RoutedEventArgs e)
        {
            // The current plugin may veto going back; in that case the stack is left untouched.
            if (AskCurrentPluginForIgnoringBackButton())
            {
                return;
            }
            if (backwardCOMMPathStack.Count > 0)
            {
                SwitchUIContentByPath(backwardCOMMPathStack.Pop());
            }
            // Checked after the pop, so taking the last entry hides the button in the same click.
            if (backwardCOMMPathStack.Count == 0)
            {
                BackButton.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only the exact string "True" in Parameters[0].IsIgnoreBackButton vetoes. For
        /// {"Parameters":[{"IsIgnoreBackButton":"True"}]} it returns true. A null reply, a missing
        /// field, or a lastSelectedItemID not in pluginInfoDict all end in false.
        /// </summary>
        private bool AskCurrentPluginForIgnoringBackButton()
        {
            try
            {
                JObject json = new JObject()
                {
                    { "Command", "IgnoringBackButton" },
                    { "Version", "1.0.0.0" }
                };
                JObject jsonObject = pluginInfoDict[lastSelectedItemID].BriveriaPlugin.GetPluginData(EntryPointType.None, json);
                if (jsonObject != null)
                {
                    if ((string)jsonObject["Parameters"][0]["IsIgnoreBackButton"] == "True")
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Log("Message = " + e.Message + ", StackTrace = " + e.StackTrace, LogManager.LogLevel.Exception);
            }
            return false;
        }

        private void BackgroundWorkFlow()
        {
            // The task is not awaited, so the caller continues at once while these checks run in
            // sequence on the thread pool.
            Task.Run(async () =>
            {
                LogManager.Log("Start", LogManager.LogLevel.Critical);
                startTime = DateTime.Now;
                bool isDownloadAndUpdateUWP = await CheckUWPForceUpdate();
                // The ASCI update check runs only when asciCheckUpdateState is FinishRestart or
                // FinishDoNothing, and is skipped when the UWP force update is being downloaded.
                if (asciCheckUpdateState == UpdateManager.CheckUpdateStatus.FinishRestart || asciCheckUpdateState == UpdateManager.CheckUpdateStatus.FinishDoNothing)
                {
                    if (isDownloadAndUpdateUWP)
                    {
                        LogManager.Log($"isDownloadAndUpdateUWP = {isDownloadAndUpdateUWP}, skip check ASCI update", LogManager.LogLevel.Critical);
                    }
                    else
                    {
                        await CheckAsciUpdate();
                    }
                }
                // The manufacturer comparison ignores case.
                if (ManufacturerHelp.GetManufacturer().Equals("BRIVERIATeK COMPUTER INC.", StringComparison.OrdinalIgnoreCase))
                {
                    CheckAdobeStatus();
                }
                ServiceMonitor.GetAllServiceStatus();
                LogManager.CleanupLogFilesWithTask();
                CheckRegionWithTask();
                CheckCRMQuickTipsShow();
                // If the greeting timer is running, it is stopped and the greeting list rebuilt
                // through GreetingAPIFlow.
                if (GreetingTimer.IsEnabled)
                {
                    GreetingTimer.Stop();
                    greetingList.Clear();
                    GreetingAPIFlow();
                }
                LogManager.Log("End", LogManager.LogLevel.Critical);
            });
        }

        /// <summary>
        /// Style 0 hides, style 1 shows the loading page with text, and style 2 shows the popup
        /// background; any other style only logs. The change is posted with BeginInvoke, so it
        /// applies later on the UI thread and can be requested from any thread.
        /// </summary>
        private void ShowLoadingPage(int style, string loadingText = "", bool isPluginCall = false, [CallerMemberName] string memberName = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (!isPluginCall)
            {
                LogManager.Log($"ShowLoadingPage style = {style}, caller = [{memberName}][{sourceLineNumber}]", LogManager.LogLevel.Critical);
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                if (style == 0)
                {
                    // Style 0 first closes a visible loading page, together with the background,
                    // and resets the count.
                    if (LoadingPageGrid.Visibility == Visibility.Visible)
                    {
                        LoadingPageGrid.Visibility = Visibility.Collapsed;
                        PopupBgGrid.Visibility = Visibility.Collapsed;
                        popupBgGridCount = 0;
                    }
                    else if (popupBgGridCount <= 1)
                    {
                        PopupBgGrid.Visibility = Visibility.Collapsed;
                        popupBgGridCount = 0;
                    }
                    else
                    {
                        popupBgGridCount -= 1;
                    }
                }
                else if (style == 1)
                {
                    LoadingViewName.LoadingTextContent = loadingText;
                    LoadingViewName.LoadingTextVisibility = Visibility.Visible;
                    LoadingPageGrid.Visibility = Visibility.Visible;
                    // Showing the loading page drops any popup background and its count.
                    PopupBgGrid.Visibility = Visibility.Collapsed;
                    popupBgGridCount = 0;
                }
                else if (style == 2)
                {
                    LoadingPageGrid.Visibility = Visibility.Collapsed;
                    PopupBgGrid.Visibility = Visibility.Visible;
                    popupBgGridCount += 1;
                }
            }));
        }

        private void ShowLoadingPageForPlugin(int style, string loadingText)
        {
            LogManager.Log($"ShowLoadingPageForPlugin style = {style}", LogManager.LogLevel.Critical);
            // isPluginCall suppresses the caller log in ShowLoadingPage, which would otherwise
            // name this method instead of the plugin.
            ShowLoadingPage(style, loadingText, true);
        }

        private void PopupBgGrid_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any mouse press on the background closes it regardless of outstanding style-2
            // requests.
            PopupBgGrid.Visibility = Visibility.Collapsed;
            popupBgGridCount = 0;
        }

        private void ShowLoadingPercentage(int percentage)
        {
            // Queued at Background priority on the application dispatcher, then passed
            // synchronously to the dispatcher that owns blueLoadingWindow. Any failure there, such
            // as a missing window, is only logged.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    GlobalVariable.blueLoadingWindow.Dispatcher.Invoke(new Action(() => {
                        GlobalVariable.blueLoadingWindow.ShowLoadingPercentageText(percentage.ToString());
                    }));
                    LogManager.Log($"percentage = {percentage}", LogManager.LogLevel.Critical);
                }
                catch (Exception e)
                {
                    LogManager.Log("Message = " + e.Message + ", StackTrace = " + e.StackTrace, LogManager.LogLevel.Exception);
                }
            }));
        }

        private void OnDefaultThemeChanged(object sender, int theme)
        {
            // System theme changes apply only while the user setting follows the default mode.
            if (isDefaultTheme)
            {
                OnThemeChanged(sender, theme);
            }
        }
        private void OnSettingsThemeChanged(object sender, int theme)
        {
            // Choosing the default mode applies the current Windows theme immediately and lets
            // later OnDefaultThemeChanged calls through. Any explicit theme is applied as given,
            // and those calls are ignored from then on.
            if (theme == (int)DeviceTheme.DefaultWindowMode)
            {
                isDefaultTheme = true;
                OnThemeChanged(sender, (int)ThemeDetectManager.GetWindowsTheme());
            }
            else
            {
                isDefaultTheme = false;
                OnThemeChanged(sender, theme);
            }
        }
    }
}
