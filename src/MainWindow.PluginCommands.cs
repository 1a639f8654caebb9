using Microsoft.Toolkit.Uwp.Notifications;
using TaldeNo.BI;
using TaldeNo.Managers;
using TaldeNo.MainPage.Elements;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Windows.Storage;
using System.Runtime.CompilerServices;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using System.Text;
using Windows.Services.Store;
using System.IO.Pipes;


namespace TaldeNo
{
    /// <summary>
    /// MainWindow.xaml extends from System.Windows.Window
    /// Be responsible for below
    /// 1. Operating in the main process.
    /// 2. Loader other plugin dll.
    /// 3. Dispatch other plugin event by command.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Maps a status string onto hamburgerMenuStatus. Matching is case-sensitive, and any
        /// string other than "Normal" or "Freeze" leaves the field as it was. "Normal" only sets
        /// the field and re-enables no items here.
        /// </summary>
        private void OnSetHamburgerMenuStatus(string status)
        {
            switch (status)
            {
                case "Normal":
                    hamburgerMenuStatus = HamburgerMenuStatus.Normal;
                    break;

                case "Freeze":
                    hamburgerMenuStatus = HamburgerMenuStatus.Freeze;
                    // The field changes at once on the calling thread, while disabling the items
                    // is queued. A reader of hamburgerMenuStatus can therefore see Freeze before
                    // the items look disabled. Every child of the three panels is cast to
                    // HamburgerMenuItem, so the panels are expected to hold only such items.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        foreach (var control in MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children)
                        {
                            ((HamburgerMenuItem)control).SetItemStatus(HamburgerMenuItem.ItemStatus.Disable);
                        }

                        foreach (var control in MainHamburgerMenu.HamburgerMenuIndex1StackPanel.Children)
                        {
                            ((HamburgerMenuItem)control).SetItemStatus(HamburgerMenuItem.ItemStatus.Disable);
                        }

                        foreach (var control in MainHamburgerMenu.HamburgerMenuIndex2StackPanel.Children)
                        {
                            ((HamburgerMenuItem)control).SetItemStatus(HamburgerMenuItem.ItemStatus.Disable);
                        }
                    }));
                    break;
            }
        }


        /// <summary>
        /// Replies with the communication path registered for the sender. senderID must already be
        /// a key in pluginInfoDict, because the indexer throws KeyNotFoundException otherwise and
        /// nothing here catches it.
        /// </summary>
        private void OnGetCommunicationPath(int senderID, string jsonArg, BRIVERIAPluginInterface.EventHandlerReceivePluginData receiveEvent)
        {
            JObject jsonResult = new JObject
            {
                { "Command", "GetCommunicationPath" },
                { "Version", "1.0.0.0" },
                { "Parameters", new JArray() { new JObject(new JProperty("CommunicationPath", pluginInfoDict[senderID].PluginCommunicationPath)) } }
            };

            // The reply is addressed with the sender's own ID. If the delegate is null, the reply
            // is dropped without notice.
            receiveEvent?.Invoke(senderID, jsonResult);
        }


        /// <summary>
        /// Selects the menu item whose ItemID equals senderID by calling the click handler with
        /// null arguments, as if the item had been pressed. Panels 0, 1 and 2 are searched in that
        /// order and the first match wins. isHamburgerBtnCanClick is set to true before the queued
        /// click runs, and it stays true even when no item matches.
        /// </summary>
        private void OnSwitchMainUI(int senderID)
        {
            isHamburgerBtnCanClick = true;
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                foreach (var control in MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children)
                {
                    if (((HamburgerMenuItem)control).ItemID == senderID)
                    {
                        OnHamburgerButtonClick(control, null);
                        // Returning ends the whole queued callback, so later panels are not
                        // searched once a match is found.
                        return;
                    }
                }

                foreach (var control in MainHamburgerMenu.HamburgerMenuIndex1StackPanel.Children)
                {
                    if (((HamburgerMenuItem)control).ItemID == senderID)
                    {
                        OnHamburgerButtonClick(control, null);
                        return;
                    }
                }

                foreach (var control in MainHamburgerMenu.HamburgerMenuIndex2StackPanel.Children)
                {
                    if (((HamburgerMenuItem)control).ItemID == senderID)
                    {
                        OnHamburgerButtonClick(control, null);
                        return;
                    }
                }
            }));
        }


        /// <summary>
        /// The backward path is pushed, and BackButton shown, only when that path is non-empty. The
        /// forward switch always happens. For example, ("MainWindow:A", "MainWindow:B") records A
        /// in the history and shows B, while (null, "MainWindow:B") shows B with no history entry.
        /// </summary>
        private void OnNavigationByPath(string backwardCOMMPath, string forwardCOMMPath)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (!string.IsNullOrEmpty(backwardCOMMPath))
                {
                    backwardCOMMPathStack.Push(backwardCOMMPath);
                    BackButton.Visibility = Visibility.Visible;
                }

                SwitchUIContentByPath(forwardCOMMPath);
            }));
        }


        /// <summary>
        /// Calls the back-button handler backCounts times within one queued callback, just as
        /// repeated user presses would. A backCount of 3 gives three calls, and zero or a negative
        /// count does nothing.
        /// </summary>
        private void OnNavigationBack(int backCounts)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                for (var i = 0; i < backCounts && backCounts > 0; i++)
                {
                    OnHamburgerBackButtonClick(null, null);
                }
            }));
        }


        private void OnResetNavigation()
        {
            // The history is cleared at once on the calling thread, but hiding the button is
            // queued. The button can therefore stay visible for a moment over an empty stack.
            backwardCOMMPathStack.Clear();
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                BackButton.Visibility = Visibility.Collapsed;
            }));
        }


        /// <summary>
        /// Only "Show" and "Hide" are recognised, case-sensitively. This changes only the button's
        /// visibility and leaves backwardCOMMPathStack untouched.
        /// </summary>
        private void OnSetNavigationStatus(string status)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                switch (status)
                {
                    case "Show":
                        BackButton.Visibility = Visibility.Visible;
                        break;

                    case "Hide":
                        BackButton.Visibility = Visibility.Collapsed;
                        break;
                }
            }));
        }


        /// <summary>
        /// Hands a live object, not JSON, to the requesting plugin through SetPluginData, with
        /// Command set to the requested name and the main window as sender. For any other objName
        /// nothing is sent, so the placeholder Command value is never delivered. senderID must be
        /// in pluginInfoDict.
        /// </summary>
        private void OnGetMainWindowObject(int senderID, string objName)
        {
            JObject jsonResult = new JObject
            {
                { "Command", "null" },
                { "Version", "1.0.0.0" },
            };

            switch (objName)
            {
                case "RpcInstance":
                    jsonResult["Command"] = objName;
                    // The RPC instance is fetched from the logger on every request.
                    pluginInfoDict[senderID].BriveriaPlugin.SetPluginData(mainWindowUUID, jsonResult, GlobalVariable.BILogger.GetRpcInstance());
                    return;

                case "LoopbackManager":
                    // The loopback manager is fetched from the logger only the first time and then
                    // cached in the field. Later requests get the same instance.
                    if (loopbackManager == null)
                    {
                        loopbackManager = GlobalVariable.BILogger.GetLoopbackManagerInstance();
                    }
                    jsonResult["Command"] = objName;
                    pluginInfoDict[senderID].BriveriaPlugin.SetPluginData(mainWindowUUID, jsonResult, loopbackManager);
                    return;
            }
        }


        /// <summary>
        /// Forwards a remember-me request to an app service and replies from mainWindowUUID.
        /// Because the method is async void, every exception is caught and logged here. In that
        /// case no reply is sent, so the caller's delegate never fires. An example is a request
        /// with no Parameters array, where indexing throws.
        /// </summary>
        private async void OnTriggerRememberMeService(JObject jsonRequest, BRIVERIAPluginInterface.EventHandlerReceivePluginData receiveEvent)
        {
            try
            {
                // All six fields come from the first Parameters element. Missing fields cast to
                // null strings rather than throwing.
                var action = (string)jsonRequest["Parameters"][0]["Action"];
                string cusID = (string)jsonRequest["Parameters"][0]["CUSID"];
                var token = (string)jsonRequest["Parameters"][0]["Token"];
                var key = (string)jsonRequest["Parameters"][0]["Key"];
                var value = (string)jsonRequest["Parameters"][0]["Value"];
                var reqid = (string)jsonRequest["Parameters"][0]["ReqId"];

                Windows.ApplicationModel.AppService.AppServiceResponse response = null;
                // Without a Key the request uses Action, CUSID and Token. With a Key it uses
                // Action, Key and Value instead.
                if (string.IsNullOrEmpty(key))
                {
                    response = await AppServiceManager.SendRequestToRememberMeAppService(action, cusID, token);
                }
                else
                {
                    response = await AppServiceManager.SendZawRequestToRememberMeAppService(action, key, value);
                }

                JObject jsonResult = new JObject
                {
                    { "Command", "TriggerRememberMeService" },
                    { "Version", "1.0.0.0" },
                    { "Parameters", new JArray() { new JObject(new JProperty("Action", action)) } }
                };

                // ReqId is echoed only when non-empty, so a caller with several requests in flight
                // can match each reply to its request.
                if (!string.IsNullOrEmpty(reqid))
                {
                    jsonResult["Parameters"][0]["ReqId"] = reqid;
                }

                // A null response becomes Status "Fail" with no other data.
                if(response == null)
                {
                    jsonResult["Parameters"][0]["Status"] = "Fail";
                    receiveEvent?.Invoke(mainWindowUUID, jsonResult);
                    return;
                }

                // Any status other than "OK" is copied verbatim into the reply. A missing Status
                // casts to null, which is not "OK", so the reply then carries a null Status.
                if ((string)response.Message["Status"] != "OK")
                {
                    jsonResult["Parameters"][0]["Status"] = (string)response.Message["Status"];
                    receiveEvent?.Invoke(mainWindowUUID, jsonResult);
                    return;
                }

                // Only these two actions copy data from the response. For example, a successful
                // "GetInfo" replies with Action, optional ReqId, CUSID, Token and Status "OK",
                // while other actions get just Action, ReqId and Status.
                if (action == "GetInfo")
                {
                    jsonResult["Parameters"][0]["CUSID"] = (string)response.Message["CUSID"];
                    jsonResult["Parameters"][0]["Token"] = (string)response.Message["Token"];
                }
                else if(action == "ZawGetCred")
                {
                    jsonResult["Parameters"][0]["Value"] = (string)response.Message["Value"];
                }
                jsonResult["Parameters"][0]["Status"] = "OK";
                receiveEvent?.Invoke(mainWindowUUID, jsonResult);
            }
            catch (System.Exception ex)
            {
                LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }
        }


        /// <summary>
        /// Replies with one object that maps each plugin DLL's file name, without extension, to its
        /// file version, placed as the only element of Parameters. Missing files are logged and
        /// skipped. Each entry has its own try/catch, so one bad path does not stop the rest.
        /// </summary>
        private void OnGetPluginVersionJsonString(int senderID, BRIVERIAPluginInterface.EventHandlerReceivePluginData receiveEvent)
        {
            // 1. Prepare json object for response
            JObject jsonResult = new JObject
            {
                { "Command", "GetPluginVersionJsonString" },
                { "Version", "1.0.0.0" },
                { "Parameters", new JArray() }
            };
            // Two DLLs with the same file name collide here: JObject.Add throws ArgumentException
            // on a duplicate property, the per-entry catch logs it, and the first version is kept.
            JObject jsonPluginVersion = new JObject();

            // 2. Uses plugin dll path(s) to get plugin version
            foreach(string dllPath in this.allHamburgerPluginPathList)
            {
                try
                {
                    // ModuleDll/AboutBriveria/AboutBriveriaMugshot.dll -> D:/TaldeNo/ModuleDll/AboutBriveria/AboutBriveriaMugshot.dll
                    string dllAbsolutePath = dllPath;
                    // Only a path that starts with ".\" is kept as it is. Any other path is
                    // resolved against currentFolderPath; for example
                    // "ModuleDll\AboutBriveria\AboutBriveriaMugshot.dll" becomes
                    // "<currentFolderPath>\ModuleDll\AboutBriveria\AboutBriveriaMugshot.dll".
                    if (dllAbsolutePath.IndexOf(".\\") != 0 || dllAbsolutePath.IndexOf("\\") == -1)
                    {
                        dllAbsolutePath = Path.Combine(currentFolderPath, dllAbsolutePath);
                        // GetFullPath also folds any ".." segments left after the combine.
                        dllAbsolutePath = Path.GetFullPath(dllAbsolutePath);
                    }
                    LogManager.Log("dllPath: " + dllAbsolutePath);
                    if (!File.Exists(dllAbsolutePath))
                    {
                        LogManager.Log("===== " + dllAbsolutePath + " File not found. =====", LogManager.LogLevel.Critical);
                        continue;
                    }

                    // Use dll name as key
                    var pluginName = Path.GetFileNameWithoutExtension(dllAbsolutePath);
                    // FileVersion may be null for a DLL without a version resource. That entry is
                    // then written with a JSON null value.
                    var pluginVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(dllAbsolutePath).FileVersion;
                    jsonPluginVersion.Add(new JProperty(pluginName, pluginVersion));
                }
                catch(System.Exception ex)
                {
                    LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
                }
            }

            // 3. Build up response
            ((JArray)jsonResult["Parameters"]).Add(jsonPluginVersion);
            receiveEvent?.Invoke(senderID, jsonResult);
        }


        /// <summary>
        /// With Login true, the current user icon is passed by ref to the helper together with
        /// ImagePath, and whatever the helper leaves in it is written back. With Login false, the
        /// packaged default avatar is restored and the user name is re-bound to a translation key.
        /// Login must be present, because casting a missing value to bool throws inside the queued
        /// callback, where nothing here catches it.
        /// </summary>
        private void OnChangeIconImage(JObject jsonObject)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if ((bool)jsonObject["Parameters"][0]["Login"] == true)
                {
                    // Set image from local file
                    System.Windows.Media.ImageSource newAvatarImage = MainHamburgerMenu.UserIcon;
                    HamburgerMenuItemHelper.SetImageSourceByPath(ref newAvatarImage, (string)jsonObject["Parameters"][0]["ImagePath"]);
                    MainHamburgerMenu.UserIcon = newAvatarImage;
                }
                else
                {
                    // Set initial UI
                    MainHamburgerMenu.UserIcon = new BitmapImage(new Uri("pack://application:,,,/Images/MainPageIcons/icon_avatar@3x.png"));

                    // The indexer path reads the translation key from the DataContext, since the
                    // binding has no explicit Source. When DataContext is replaced, as
                    // OnSwitchWebApiRegion does, the name is read again.
                    Binding userNameBinding = new Binding
                    {
                        Path = new PropertyPath("[string0-11]"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    };
                    MainHamburgerMenu.SetBinding(HamburgerMenu.UserNameProperty, userNameBinding);
                }
            }));
        }


        /// <summary>
        /// Finds the menu item whose ItemID equals senderID, searching panels 0, 1 and 2 in order,
        /// and shows or collapses its notification symbol. Only the first match is changed, and an
        /// unknown ID changes nothing. Any exception, such as a child that is not a
        /// HamburgerMenuItem, is logged inside the queued callback.
        /// </summary>
        private void OnSetIconNotificationSymbol(int senderID, bool isShowSymbol)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    foreach (var control in MainHamburgerMenu.HamburgerMenuIndex0StackPanel.Children)
                    {
                        if (senderID == ((HamburgerMenuItem)control).ItemID)
                        {
                            if (isShowSymbol)
                            {
                                ((HamburgerMenuItem)control).NotificationSymbolVisibility = Visibility.Visible;
                            }
                            else
                            {
                                ((HamburgerMenuItem)control).NotificationSymbolVisibility = Visibility.Collapsed;
                            }
                            ((HamburgerMenuItem)control).UpdateItemTextContentAutomationPropertiesName();
                            return;
                        }
                    }

                    foreach (var control in MainHamburgerMenu.HamburgerMenuIndex1StackPanel.Children)
                    {
                        if (senderID == ((HamburgerMenuItem)control).ItemID)
                        {
                            if (isShowSymbol)
                            {
                                ((HamburgerMenuItem)control).NotificationSymbolVisibility = Visibility.Visible;
                            }
                            else
                            {
                                ((HamburgerMenuItem)control).NotificationSymbolVisibility = Visibility.Collapsed;
                            }
                            ((HamburgerMenuItem)control).UpdateItemTextContentAutomationPropertiesName();
                            return;
                        }
                    }

                    foreach (var control in MainHamburgerMenu.HamburgerMenuIndex2StackPanel.Children)
                    {
                        if (senderID == ((HamburgerMenuItem)control).ItemID)
                        {
                            if (isShowSymbol)
                            {
                                ((HamburgerMenuItem)control).NotificationSymbolVisibility = Visibility.Visible;
                            }
                            else
                            {
                                ((HamburgerMenuItem)control).NotificationSymbolVisibility = Visibility.Collapsed;
                            }
                            ((HamburgerMenuItem)control).UpdateItemTextContentAutomationPropertiesName();
                            return;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
                }
            }));
        }


        /// <summary>
        /// taskbarItemCount counts show requests minus hide requests, and the overlay is cleared
        /// only when the count is exactly zero. For example, two shows give 2, and one hide leaves
        /// 1, so the overlay stays. A second hide gives 0 and clears it. The counter is changed
        /// only inside queued callbacks, so updates run on the UI thread in the order they were
        /// queued.
        /// </summary>
        private void OnSetTaskbarItemInfo(string taskbarItemText, bool isShowTaskbarItem)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Update taskbarItemCount
                if (isShowTaskbarItem)
                {
                    taskbarItemCount++;
                }
                else
                {
                    taskbarItemCount--;
                }

                // "" stands for showing taskbar, null stands for hiding taskbar
                if (taskbarItemCount == 0)
                {
                    TaskbarItemOverlay.SetContent(TaskbarItemInfo, null);
                }
                else
                {
                    TaskbarItemOverlay.SetContent(TaskbarItemInfo, System.String.Empty);
                }
            }));
        }


        /// <summary>
        /// Acts only on "AppItem" events that carry a payload. The payload is always sent to the
        /// AppDeals path. It is also sent to the second, home path when its AppID equals the fixed
        /// ID string. Dispatcher.Invoke is synchronous, so the raising thread waits until delivery
        /// is done. Exceptions thrown inside the callback come back through Invoke and are logged
        /// by the outer catch.
        /// </summary>
        private void OnSendUpdateEvent(object sender, AppDealsEventArgs args)
        {
            try
            {
                if (args.type == "AppItem" && args.ByteEventUpdate != null)
                {
                    // Use dispatcher to execute code on CLR thread
                    this.Dispatcher.Invoke(() =>
                    {
                        JObject jsonResult = new JObject
                        {
                            { "Command", "StatusEventUpdate" },
                            { "Version", "1.0.0.0" }
                        };

                        // Broadcast to specific rp
                        var TaldeNoHelloAppID = "17522";
                        // The bytes are decoded as UTF-8 JSON only to read AppID. Bytes that are
                        // not valid JSON throw here, and then no plugin receives the update.
                        JObject root = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(System.Text.Encoding.UTF8.GetString(args.ByteEventUpdate));
                        // The Property check comes first, so a payload without AppID never counts
                        // as a match.
                        bool IsTaldeNoHelloData = (root.Property("AppID") != null && root.Value<string>("AppID") == TaldeNoHelloAppID);
                        List<string> broadcast_list = new List<string>();
                        broadcast_list.Add("MainWindow:Applications:AppDeals");
                        if (IsTaldeNoHelloData)
                        {
                            broadcast_list.Add("MainWindow:Home:TaldeNo_Hello");
                        }
                        foreach (var receiverPath in broadcast_list)
                        {
                            // A path with no registered plugin is skipped. Only the first ID under
                            // a path is sent the update.
                            if (pluginCOMMPathToIdDict.ContainsKey(receiverPath))
                            {
                                // The reply object carries only Command and Version. The raw
                                // payload bytes go as the separate third argument and are not
                                // parsed.
                                pluginInfoDict[pluginCOMMPathToIdDict[receiverPath][0]].BriveriaPlugin.SetPluginData(mainWindowUUID, jsonResult, args.ByteEventUpdate);
                            }

                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }
        }


        /// <summary>
        /// Runs synchronously on the UI thread and logs any exception thrown while switching. A
        /// null InvokedArgs leaves just the bare URI prefix.
        /// </summary>
        private void NotificationSwitchUIEvent(object sender, NotificationEventArgs args)
        {
            // Use dispatcher to execute code on CLR thread
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // The toast's invoked arguments are handled as the rest of a
                    // "briveria-support:" URI.
                    SwitchUIContentByURI("briveria-support:" + args.InvokedArgs);
                }
                catch (Exception ex)
                {
                    LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
                }
            });
        }


        /// <summary>
        /// Gathers the busy descriptions a plugin reports and appends them to the shared
        /// busyDescriptionList. Only a Status equal to "busy", ignoring case, contributes
        /// descriptions. Any other status appends an empty list. A missing Status makes the Equals
        /// call throw on null, and that is logged.
        /// </summary>
        private async void OnQueryStopPlugin(int senderID, JObject jsonRequest)
        {
            try
            {
                List<string> descriptionList = new List<string>();
                if (((string)jsonRequest["Parameters"][0]["Status"]).Equals("busy", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var description in (JArray)jsonRequest["Parameters"][0]["Description"])
                    {
                        descriptionList.Add((string)description);
                    }
                }

                // The descriptions are parsed before the lock is taken, so Locker is held only for
                // the AddRange.
                await Locker.WaitAsync();
                busyDescriptionList.AddRange(descriptionList);
                Locker.Release();
            }
            catch (Exception ex)
            {
                LogManager.Log($"OnQueryStopPlugin Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }
        }



        /// <summary>
        /// The sender path is worked out only for the log line. An empty or null region is logged
        /// and then ignored, with nothing broadcast, stored or saved.
        /// </summary>
        private void OnSwitchWebApiRegion(int senderID, string webApiRegion, string toRegionCode)
        {
            string senderPath = senderID == mainWindowUUID ? "MainWindow" : "Unknown";
            if (pluginInfoDict.ContainsKey(senderID))
            {
                senderPath = pluginInfoDict[senderID].PluginCommunicationPath;
            }

            LogManager.Log($"senderPath = {senderPath}, webApiRegion = {webApiRegion}", LogManager.LogLevel.Critical);
            if(string.IsNullOrEmpty(webApiRegion))
            {
                return;
            }

            JObject jsonRequest = new JObject
            {
                { "Command", "SwitchWebApiRegion" },
                { "Version", "1.0.0.0" },
                { "Parameters", new JArray() { new JObject { { "WebApiRegion", webApiRegion }, { "ToRegionCode", toRegionCode } } } }
            };

            // Steps run in a fixed order. The request, carrying both values, is broadcast to
            // plugins first. Then the global region and logger server are updated, and the region
            // is saved to LocalSettings. toRegionCode is used only in the broadcast and is not
            // stored.
            InvokeEventBroadcastDataToPlugin(mainWindowUUID, jsonRequest, false);
            GlobalVariable.currentWebApiRegion = webApiRegion;
            GlobalVariable.BILogger.SetBIServerByRegion(GlobalVariable.currentWebApiRegion);

            try
            {
                // A failure to save the setting is logged and does not stop the language refresh
                // below.
                ApplicationData.Current.LocalSettings.Values["WebApiRegion"] = webApiRegion;
                LogManager.Log("Save local setting : WebApiRegion = " + webApiRegion, LogManager.LogLevel.Critical);
            }
            catch (Exception ex)
            {
                LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }

            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Change language
                this.DataContext = new TranslationSource(GlobalVariable.currentLanguageCode);
            }));
        }


        /// <summary>
        /// Queues a handler that starts a loading page with a translated message, then runs the
        /// recovery executable on a pool thread so the UI stays responsive.
        /// </summary>
        private void OnRunServiceRecovery()
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(async () =>
            {
                ShowLoadingPage(1, ((TranslationSource)DataContext)["string0-38"], false);
                try
                {
                    await Task.Run(() =>
                    {
                        var exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                        // The working directory is one level above the executable's folder, then
                        // into ModuleDll\HWSettings. For example, X:\a\bin\app.exe gives
                        // X:\a\bin\..\ModuleDll\HWSettings\, which resolves to
                        // X:\a\ModuleDll\HWSettings\.
                        var targetDir = System.IO.Path.Combine(exePath.Substring(0, exePath.LastIndexOf("\\") + 1), @"..\ModuleDll\HWSettings\");
                        using (System.Diagnostics.Process proc = new System.Diagnostics.Process())
                        {
                            proc.StartInfo.WorkingDirectory = targetDir;
                            proc.StartInfo.FileName = "BriveriaServiceRecovery.exe";
                            // The "runas" verb asks for elevation and takes effect only with
                            // UseShellExecute set to true. If elevation is declined, Start throws,
                            // and the catch below logs it.
                            proc.StartInfo.Verb = "runas";
                            proc.StartInfo.UseShellExecute = true;
                            proc.Start();
                            // Waits at most 60000 ms, which is 60 seconds. On timeout the exit
                            // code is not read and only the timeout is logged.
                            if (proc.WaitForExit(60000))
                            {
                                LogManager.Log($"process.ExitCode = {proc.ExitCode}", LogManager.LogLevel.Critical);
                                if (proc.ExitCode == 1)
                                {
                                    // This code runs on a pool thread, so the frame refresh for
                                    // exit code 1 is queued back onto the UI thread. Any other
                                    // exit code is only logged.
                                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                                    {
                                        MainPageFrame.Refresh();
                                    }));
                                }
                            }
                            else
                            {
                                LogManager.Log($"process.WaitForExit timeout", LogManager.LogLevel.Critical);
                            }
                        }
                    }
                    );
                }
                catch(Exception ex)
                {
                    LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
                }
                // This second ShowLoadingPage call comes after the try/catch, so it runs after
                // success, timeout or a caught exception alike.
                ShowLoadingPage(0, "");
            }));
        }


        #region Request UI Interface 
        /// <summary>
        /// Asks the first plugin registered at receiverPath for a UI object. The original senderID
        /// and the result delegate are passed on, so the receiver can report results straight to
        /// the requester. The object is then handed to the caller tagged with the receiver's ID.
        /// For an unknown path no callback fires. Exceptions are logged together with the sender
        /// path, which is worked out only for that purpose.
        /// </summary>
        private void RequestPluginUIEvent(int senderID, string receiverPath, JObject jsonRequest, BRIVERIAPluginInterface.EventHandlerReceivePluginUI receiveUIEvent, BRIVERIAPluginInterface.EventHandlerReceivePluginUIResult receiveUIResultEvent)
        {
            string senderPath = senderID == mainWindowUUID ? "MainWindow" : "Unknown";
            if (pluginInfoDict.ContainsKey(senderID))
            {
                senderPath = pluginInfoDict[senderID].PluginCommunicationPath;
            }

            // Check if receiverPath is vaild
            try
            {
                if (pluginCOMMPathToIdDict.ContainsKey(receiverPath))
                {
                    int receiverID = pluginCOMMPathToIdDict[receiverPath][0];
                    object uiObj = pluginInfoDict[receiverID].BriveriaPlugin.GetPluginUI(senderID, jsonRequest, receiveUIResultEvent);
                    receiveUIEvent?.Invoke(receiverID, uiObj);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log($"senderPath = {senderPath}, receiverPath= {receiverPath}, jsonRequest =\n{jsonRequest}, Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }
        }
        #endregion


        /// <summary>
        /// If first launch return true
        /// 1. LocalSettings contains key - "firstLaunch"               -->  false
        /// 2. LocalSettings doesn't contain key or something wrong     -->  true
        /// </summary>
        private bool IsTutorialNeedsToShow()
        {
            // isShow starts false, so if reading LocalSettings throws, the method returns false.
            // Any non-null stored value, even false, counts as not a first launch.
            bool isShow = false;
            try
            {
                if (ApplicationData.Current.LocalSettings.Values["firstLaunch"] == null)
                {
                    isShow = true;
                }
            }
            catch(Exception ex)
            {
                LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }

            LogManager.Log("IsTutorialNeedsToShow = " + isShow.ToString());
            return isShow;
        }


        /// <summary>
        /// The old theme dictionaries are removed before the new ones are merged, so two themes
        /// never stay merged together. Any value other than DeviceTheme.Light selects the dark set.
        /// </summary>
        public void ChangeUIWithTheme(int theme)
        {
            RemoveThemeResourceDictionary(GlobalVariable.StyleNames);

            // Light UI
            if (theme == (int)DeviceTheme.Light)
            {
                foreach (var style in GlobalVariable.LightThemeResources)
                {
                    Application.Current.Resources.MergedDictionaries.Add(style);
                }
            }
            // Dark UI
            else
            {
                foreach (var style in GlobalVariable.DarkThemeResources)
                {
                    Application.Current.Resources.MergedDictionaries.Add(style);
                }
            }

            MainHamburgerMenu.SetThemeStatus(theme);
        }


        /// <summary>
        /// For each name, removes the first merged dictionary whose Source contains that name,
        /// ignoring case. Source is read from every dictionary checked, so merged dictionaries are
        /// expected to have one.
        /// </summary>
        public void RemoveThemeResourceDictionary(List<string> styleNameList)
        {
            foreach (string styleName in styleNameList)
            {
                // Matching is by substring, and only one dictionary is removed per name per call.
                // For example, the name "Color" would match sources containing both "LightColor"
                // and "DarkColor", but only the first one listed is removed.
                var styleDic = System.Windows.Application.Current.Resources.MergedDictionaries
                    .Where(dictionary => dictionary.Source.ToString().IndexOf(styleName, StringComparison.OrdinalIgnoreCase) >= 0)
                    .FirstOrDefault();
                if (styleDic != null)
                {
                    System.Windows.Application.Current.Resources.MergedDictionaries.Remove(styleDic);
                }
            }
        }

    }

    /// <summary>
    /// A click on one of the app's toasts: the arguments the toast was sent with.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        /// <summary>
        /// The toast's argument string. NotificationSwitchUIEvent appends it to the URI prefix to
        /// choose the page to show.
        /// </summary>
        public string InvokedArgs { get; set; }
    }
}
