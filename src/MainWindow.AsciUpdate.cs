/*
 * Runs the ASCI update for the main window: a device-specific config decides whether an update is
 * needed, running plugins are asked to stop, the update is sent through UpdateManager, and success
 * or failure dialogs follow. A separate startup check reads the saved update state and records an
 * outcome in fields instead of showing dialogs. Versions kept in local settings link the two,
 * because the timeout path writes one that the startup check later reads. UI work is queued on the
 * application dispatcher. Other helpers send usage events, register an internet-triggered
 * background task, record daily launches in ini files and warn about region mismatches.
 */
using Newtonsoft.Json.Linq;
using TaldeNo.MainPage.Elements;
using TaldeNo.Managers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Windows.ApplicationModel.Background;
using Windows.Storage;

namespace TaldeNo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shows or hides the update status banner. Updating slides it in and fades it up. Any
        /// other status hides the icon, waits one second, then slides the banner up by its own
        /// height and fades it out. Fail also offers a Store update once the fade has finished.
        /// </summary>
        private void ShowUpdatingStatus(UpdateStatus status)
        {
            if (status == UpdateStatus.Updating)
            {
                // Starts the banner half the frame height below its rest position; with
                // FrameGrid.ActualHeight of 800 it moves from Y = 400 to 0 over 600 ms.
                DoubleAnimation slideAnimation = new DoubleAnimation
                {
                    From = (FrameGrid.ActualHeight / 2),
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(600)
                };

                DoubleAnimation fadeAnimation = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = TimeSpan.FromMilliseconds(600)
                };

                UpdatingIcon.Visibility = Visibility.Visible;
                // Binding to an indexer path reads the key from the DataContext translation
                // source, so the text follows language changes instead of being a fixed string.
                var UpdatingTextBinding = new Binding
                {
                    Path = new PropertyPath("[string3-36]"),
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                UpdatingTB.SetBinding(TextBlock.TextProperty, UpdatingTextBinding);
                UpdatingStatus.Visibility = Visibility.Visible;
                // Both animations run together; the slide targets OpacityTransform's Y while the
                // fade targets the banner's opacity.
                OpacityTransform.BeginAnimation(TranslateTransform.YProperty, slideAnimation);
                UpdatingStatus.BeginAnimation(UIElement.OpacityProperty, fadeAnimation);
            }
            else
            {
                // Slides from rest to minus the banner's current height, which moves it fully
                // above its slot.
                DoubleAnimation slideAnimation = new DoubleAnimation
                {
                    From = 0,
                    To = -1 * UpdatingStatus.ActualHeight,
                    Duration = TimeSpan.FromMilliseconds(600)
                };
                // The one-second delay on both animations keeps the success or failure text
                // readable before the banner leaves.
                slideAnimation.BeginTime = TimeSpan.FromSeconds(1);
                DoubleAnimation fadeAnimation = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(600)
                };
                fadeAnimation.BeginTime = TimeSpan.FromSeconds(1);
                // Collapsing waits for the fade to end, so the banner stays laid out while it is
                // still visible; the Fail dialog also waits, so it appears only after the banner
                // is gone.
                fadeAnimation.Completed += (sender, e) =>
                {
                    UpdatingStatus.Visibility = Visibility.Collapsed;
                    if (status == UpdateStatus.Fail)
                    {
                        ShowLoadingPage(2);
                        var updateWindow = new ForceUpdateWindow();
                        updateWindow.SetCustomWindowStyle(ForceUpdateWindow.CustomWindowStyle.UwpForceUpdateFail);
                        updateWindow.Owner = Application.Current.MainWindow;
                        // The dialog result is read with .Value; only an accepted dialog opens the
                        // Store product page through the shell.
                        if (updateWindow.ShowDialog().Value)
                        {
                            Process.Start(new ProcessStartInfo("ms-windows-store://pdp/?productid=STORE_PRODUCT_ID") { UseShellExecute = true });
                        }
                        ShowLoadingPage(0);
                    }
                };
                UpdatingIcon.Visibility = Visibility.Collapsed;
                // Only Success and Fail replace the text; any other non-Updating status keeps
                // whatever text the banner already had.
                if (status == UpdateStatus.Success)
                {
                    var UpdatingTextBinding = new Binding
                    {
                        Path = new PropertyPath("[string3-3-3-3]"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    UpdatingTB.SetBinding(TextBlock.TextProperty, UpdatingTextBinding);
                }
                else if (status == UpdateStatus.Fail)
                {
                    var UpdatingTextBinding = new Binding
                    {
                        Path = new PropertyPath("[string3-3-3-2]"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    UpdatingTB.SetBinding(TextBlock.TextProperty, UpdatingTextBinding);
                }
                OpacityTransform.BeginAnimation(TranslateTransform.YProperty, slideAnimation);
                UpdatingStatus.BeginAnimation(UIElement.OpacityProperty, fadeAnimation);
            }
        }

        /// <summary>
        /// Registers a recurring background task under triggerName when none with that name exists,
        /// so repeated calls do not create duplicate registrations.
        /// </summary>
        public void RegisterBackgroundTask(string triggerName)
        {
            //check if the task is already exist
            if (BackgroundTaskRegistration.AllTasks.Where(b => b.Value.Name == triggerName).FirstOrDefault().Value == null)
            {
                //register the task
                var builder = new BackgroundTaskBuilder();
                // FirstOrDefault over the registration dictionary yields a default pair whose
                // Value is null when no name matches, which is what the existence check relies on.
                builder.Name = triggerName;
                // The second argument false makes the trigger fire every time the internet becomes
                // available, not just once.
                builder.SetTrigger(new SystemTrigger(SystemTriggerType.InternetAvailable, false));
                // The entry point is a fully qualified class name that the background task host
                // resolves at run time, so it must match that class exactly.
                builder.TaskEntryPoint = "TaldeNoUpdatedBGTask.TaldeNoUpdatedBackgroundTask";
                builder.Register();
            }
        }

        /// <summary>
        /// Sends a usage event on a thread-pool task without awaiting it, so the caller never
        /// blocks on the send. The log line is written right away, before the send finishes, and
        /// faults of the send are not observed here. ecid is passed on but not logged.
        /// </summary>
        private void WriteBI(Int32 subject, String category, Int32 action, Int32 page, uint count = 1, Int32 ecid = -1)
        {
            Task.Run(async () =>
            {
                await GlobalVariable.BILogger.BISendEvent(subject, category, action, page, count, ecid);
            });
            LogManager.Log($"Write BI, subject = {subject}, category = {category}, action = {action}, page = {page}, count = {count}");
        }

        /// <summary>
        /// Checks for and runs an ASCI update. It selects the config by device, asks plugins
        /// whether they can stop, and lets the user decide when they cannot. It then stops plugins,
        /// sends the update and shows the result. Device statuses other than the three handled ones
        /// return at once.
        /// </summary>
        private async Task CheckAsciUpdate()
        {
            LogManager.Log($"Start");
            // Trigger Update Flow
            string updateConfigName = "UpdateConfig.json";
            // The defaults match the BRIVERIA2018 and NUC branch; every path below either
            // overwrites them or returns before they are used.
            string deviceHardwareID = @"ACPI\BRIVERIA2018";
            if (configDeviceStatus == DeviceManager.TaldeNoDeviceStatus.BRIVERIA1000)
            {
                updateConfigName = "UpdateConfigV1.json";
                deviceHardwareID = @"ACPI\BRIVERIA1000";
            }
            else if (configDeviceStatus == DeviceManager.TaldeNoDeviceStatus.BRIVERIA2018 || configDeviceStatus == DeviceManager.TaldeNoDeviceStatus.NUC)
            {
                updateConfigName = "UpdateConfig.json";
                deviceHardwareID = @"ACPI\BRIVERIA2018";
            }
            else
            {
                LogManager.Log($"End");
                return;
            }

            // Tracks whether BroadcastStopPlugin has run, so the catch block releases plugins only
            // when they were actually told to stop.
            var isPluginStopped = false;
            try
            {
                // A null config, or one for which IsAsciNeedToUpdate reports no update for this
                // hardware ID, skips everything and only logs the end.
                var updateConfigObject = UpdateManager.ReadUpdateConfigJsonFile("", updateConfigName);
                if (updateConfigObject != null && UpdateManager.IsAsciNeedToUpdate(updateConfigObject, deviceHardwareID))
                {
                    var isUserSelectedUpdateASCI = false;

                    // Query to stop other plugins, then ASCI update
                    var bBroadcastResult = await BroadcastQueryStopPlugin();
                    // A failed query or any busy plugin description means stopping plugins needs
                    // the user's consent through a warning dialog.
                    if (!bBroadcastResult || busyDescriptionList.Count > 0)
                    {
                        // Awaiting the dispatcher operation waits until the delegate has run on
                        // the UI thread, so isUserSelectedUpdateASCI set inside it is visible on
                        // the lines after the await.
                        await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            ShowLoadingPage(2);
                            var updateWindow = new ForceUpdateWindow();
                            updateWindow.SetCustomWindowStyle(ForceUpdateWindow.CustomWindowStyle.AsciUpdateWarning);
                            updateWindow.Owner = Application.Current.MainWindow;
                            if (!bBroadcastResult)
                            {
                                // A failed query gets a single message; the busy case lists each
                                // busy description on its own tab-indented line between two
                                // translated messages.
                                updateWindow.ContentName.Text = (DataContext as TranslationSource)["string0-29-3"];
                            }
                            else if (busyDescriptionList.Count > 0)
                            {
                                updateWindow.ContentName.HorizontalAlignment = HorizontalAlignment.Left;
                                updateWindow.ContentName.Text = (DataContext as TranslationSource)["string0-29-1"] + "\n\n";
                                foreach (var description in busyDescriptionList)
                                {
                                    updateWindow.ContentName.Text += "\t";
                                    updateWindow.ContentName.Text += description;
                                    updateWindow.ContentName.Text += "\n";
                                    // When any description contains this substring the dialog
                                    // below is not shown, which leaves isUserSelectedUpdateASCI
                                    // false and ends the update.
                                    if (description.Contains("BriveriaSoftManager"))
                                    {
                                        isBusyStringIncludeSWMG = true;   //if SWMG is busy, bypass popup dialog
                                    }
                                }
                                updateWindow.ContentName.Text += "\n" + (DataContext as TranslationSource)["string0-29-2"];
                            }

                            if (!isBusyStringIncludeSWMG)
                            {
                                // GetValueOrDefault turns a null dialog result into false, so only
                                // an explicit accept continues the update.
                                if (updateWindow.ShowDialog().GetValueOrDefault())
                                {
                                    isUserSelectedUpdateASCI = true;
                                }
                            }
                            else
                            {
                                LogManager.Log($"SWMG is busy, bypass dialog");
                            }

                            ShowLoadingPage(0);
                        }));

                        // Declined, bypassed or closed dialogs all end here without stopping any
                        // plugin.
                        if (!isUserSelectedUpdateASCI)
                        {
                            LogManager.Log($"End, isUserSelectedUpdateASCI == false");
                            return;
                        }
                    }

                    // Reaching this block with isUserSelectedUpdateASCI false means the query
                    // succeeded and no plugin was busy, so the user is only notified; a user who
                    // already accepted the warning sees no second dialog.
                    await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        if (!isUserSelectedUpdateASCI)
                        {
                            ShowLoadingPage(2);
                            var updateWindow = new ForceUpdateWindow();
                            updateWindow.SetCustomWindowStyle(ForceUpdateWindow.CustomWindowStyle.AsciUpdateNotify);
                            updateWindow.Owner = Application.Current.MainWindow;
                            // The notify dialog's result is ignored; the update proceeds however
                            // the dialog is closed.
                            updateWindow.ShowDialog();
                            ShowLoadingPage(0);
                        }
                    }));

                    // Plugins are stopped only after the user has been asked or notified. The flag
                    // is set right after, so a later exception releases them.
                    await BroadcastStopPlugin();
                    isPluginStopped = true;
                    // When SendRPCUpdate returns false there is no waiting and no result dialog,
                    // and plugins are released straight away below.
                    if (UpdateManager.SendRPCUpdate(updateConfigObject))
                    {
                        await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            ShowLoadingPage(1, (DataContext as TranslationSource)["string3-36"]);
                        }));
                        // Waits for the update outcome while the loading page with the updating
                        // text stays up.
                        var isAsciUpdatingSuccess = await UpdateManager.IsAsciUpdatingSuccess();
                        LogManager.Log($"IsAsciUpdatingSuccess = {isAsciUpdatingSuccess}");
                        await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            if (isAsciUpdatingSuccess)
                            {
                                AsciUpdateSuccessAskRestartFlow();
                            }
                            else
                            {
                                // The config's update_version is passed so the timeout flow can
                                // store it for the next startup check.
                                AsciUpdateTimeoutFlow(updateConfigObject.update_version);
                            }
                            ShowLoadingPage(0);
                        }));
                    }
                    // Releases the plugins stopped above on the normal path; the catch block does
                    // the same on the exception path.
                    BroadcastStopPluginEnded();
                }
            }
            catch (Exception e)
            {
                // Plugins already told to stop are released again, and the loading page is
                // cleared.
                LogManager.Log($"Update ASCI exception, Message = {e.Message}, StackTrace = {e.StackTrace}", LogManager.LogLevel.Exception);
                if (isPluginStopped)
                {
                    BroadcastStopPluginEnded();
                }
                // Runs through the dispatcher like every other UI call in this method.
                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    ShowLoadingPage(0);
                }));
            }
            LogManager.Log($"End");
        }

        //Support check ASCI update in C#
        private async Task CheckAsciUpdateFlow()
        {
            // Startup check that reads the current ASCI update state and records the outcome in
            // asciCheckUpdateState and asciUpdateVersion instead of showing dialogs. States not
            // matched below leave asciCheckUpdateState unchanged.
            LogManager.Log("Start CheckAsciUpdateFlow");
            // Trigger Update Flow
            string updateConfigName = "UpdateConfig.json";
            // Unlike CheckAsciUpdate, only the config file depends on the device; no hardware ID
            // is needed here.
            if (configDeviceStatus == DeviceManager.TaldeNoDeviceStatus.BRIVERIA1000)
            {
                updateConfigName = "UpdateConfigV1.json";
            }
            else if (configDeviceStatus == DeviceManager.TaldeNoDeviceStatus.BRIVERIA2018 || configDeviceStatus == DeviceManager.TaldeNoDeviceStatus.NUC)
            {
                updateConfigName = "UpdateConfig.json";
            }
            else
            {
                LogManager.Log("End CheckAsciUpdateFlow");
                return;
            }

            try
            {
                var updateConfigObject = UpdateManager.ReadUpdateConfigJsonFile("", updateConfigName);
                if (updateConfigObject == null)
                {
                    LogManager.Log("updateConfigObject == null, return.");
                    return;
                }
                // asciUpdateVersion is set before any state check, so it holds the config version
                // even when no branch below matches.
                asciUpdateVersion = updateConfigObject.update_version;

                var asciUpdatingState = UpdateManager.GetAsciUpdatingState();
                LogManager.Log($"GetAsciUpdatingState = {asciUpdatingState}");
                if (asciUpdatingState == UpdateManager.UpdateState.Updating)
                {
                    try
                    {
                        // The loading window is updated through its own dispatcher; a failure
                        // there is logged and does not stop the wait for the result.
                        GlobalVariable.blueLoadingWindow.Dispatcher.Invoke(() =>
                        {
                            GlobalVariable.blueLoadingWindow.ShowLoadingText((DataContext as TranslationSource)["string3-36"]);
                        });

                    }
                    catch (Exception e)
                    {
                        LogManager.Log($"BlueLoadingWindow ShowUpdating, Message = {e.Message}, StackTrace = {e.StackTrace}", LogManager.LogLevel.Exception);
                    }

                    // An update already in progress is waited on here; success maps to
                    // FinishRestart and anything else to TimeoutFail.
                    var isAsciUpdatingSuccess = await UpdateManager.IsAsciUpdatingSuccess();
                    LogManager.Log($"IsAsciUpdatingSuccess = {isAsciUpdatingSuccess}");
                    if (isAsciUpdatingSuccess)
                    {
                        asciCheckUpdateState = UpdateManager.CheckUpdateStatus.FinishRestart;
                    }
                    else
                    {
                        asciCheckUpdateState = UpdateManager.CheckUpdateStatus.TimeoutFail;
                    }
                }
                else if (asciUpdatingState == UpdateManager.UpdateState.Timeout)
                {
                    var previousTimeoutVersion = UpdateManager.GetVersionInLocalSetting("PackageDriverTimeoutVersion");
                    if (previousTimeoutVersion == "" || UpdateManager.IsPar1VersionLessThanPar2Version(previousTimeoutVersion, updateConfigObject.update_version))
                    {
                        asciCheckUpdateState = UpdateManager.CheckUpdateStatus.TimeoutFail;
                    }
                }
                else if (asciUpdatingState == UpdateManager.UpdateState.Available)
                {
                    // A stored update version equal to the config version is treated as a finished
                    // install. The setting is cleared so the success event is written only once,
                    // and the state becomes FinishDoNothing either way.
                    var previousUpdateVersion = UpdateManager.GetVersionInLocalSetting("PackageDriverUpdateVersion");
                    if ((previousUpdateVersion != "") && (previousUpdateVersion == updateConfigObject.update_version))
                    {
                        LogManager.Log("PackageDriverUpdateVersion == update_version");
                        UpdateManager.SetVersionInLocalSetting("PackageDriverUpdateVersion", "");
                        WriteBI(102, "InstallSuccess", 11, 303, 1, -1);
                    }
                    asciCheckUpdateState = UpdateManager.CheckUpdateStatus.FinishDoNothing;
                }

            }
            catch (Exception e)
            {
                LogManager.Log($"Message = {e.Message}, StackTrace = {e.StackTrace}", LogManager.LogLevel.Exception);
            }
            LogManager.Log("End CheckAsciUpdateFlow");
        }

        /// <summary>
        /// Writes the install-success event and shows the success dialog; its result is ignored and
        /// any exception is only logged. CheckAsciUpdate calls it from a dispatcher delegate.
        /// </summary>
        private void AsciUpdateSuccessAskRestartFlow()
        {
            try
            {
                WriteBI(102, "InstallSuccess", 11, 303, 1, -1);
                var updateWindow = new ForceUpdateWindow();
                updateWindow.SetCustomWindowStyle(ForceUpdateWindow.CustomWindowStyle.AsciUpdateSuccess);
                updateWindow.Owner = Application.Current.MainWindow;
                updateWindow.ShowDialog();
            }
            catch (Exception e)
            {
                LogManager.Log($"Message = {e.Message}, StackTrace = {e.StackTrace}", LogManager.LogLevel.Exception);
            }
        }

        /// <summary>
        /// Records the failed version, writes an install-fail event and offers a retry that
        /// launches the self-update installer.
        /// </summary>
        private void AsciUpdateTimeoutFlow(string currentUpdateVersion)
        {
            try
            {
                // Stored first so the next CheckAsciUpdateFlow sees this version as already
                // reported and does not raise TimeoutFail for it again.
                UpdateManager.SetVersionInLocalSetting("PackageDriverTimeoutVersion", currentUpdateVersion);

                var asciErrorCode = UpdateManager.GetAsciUpdatingResult();
                LogManager.Log($"asciErrorCode = {asciErrorCode}");
                // A non-empty error code becomes part of the event category as InstallFail_ plus
                // the code; an empty code yields InstallFail_Timeout.
                if (asciErrorCode != "")
                {
                    WriteBI(102, "InstallFail_" + asciErrorCode, 19, 303, 1);
                }
                else
                {
                    WriteBI(102, "InstallFail_Timeout" + asciErrorCode, 19, 303, 1);
                }

                var updateWindow = new ForceUpdateWindow();
                updateWindow.SetCustomWindowStyle(ForceUpdateWindow.CustomWindowStyle.AsciUpdateFail);
                updateWindow.Owner = Application.Current.MainWindow;
                // .Value reads the dialog result; only an accepted dialog starts the installer.
                if (updateWindow.ShowDialog().Value)
                {
                    InstallAsciPackage();
                }
            }
            catch (Exception e)
            {
                LogManager.Log($"Message = {e.Message}, StackTrace = {e.StackTrace}", LogManager.LogLevel.Exception);
            }
        }

        /// <summary>
        /// Launches the device's self-update executable elevated from the SCI module folder with
        /// /SKIPSTORE=1; launch errors are caught and logged.
        /// </summary>
        private void InstallAsciPackage()
        {
            try
            {
                var path = Process.GetCurrentProcess().MainModule.FileName;
                // Keeps the executable's folder, including its trailing backslash, and appends a
                // relative path. For C:\App\bin\Main.exe the working directory becomes
                // C:\App\bin\..\ModuleDll\SCI\, which resolves to C:\App\ModuleDll\SCI\.
                var ModuleDLLRootPath = Path.Combine(path.Substring(0, path.LastIndexOf("\\") + 1), @"..\ModuleDll\SCI\");

                var selfUpdateExe = "SelfUpdate.exe";
                // Any status other than BRIVERIA1000 uses SelfUpdate.exe.
                if (configDeviceStatus == DeviceManager.TaldeNoDeviceStatus.BRIVERIA1000)
                {
                    selfUpdateExe = "SelfUpdateV1.exe";
                }
                else if (configDeviceStatus == DeviceManager.TaldeNoDeviceStatus.BRIVERIA2018 || configDeviceStatus == DeviceManager.TaldeNoDeviceStatus.NUC)
                {
                    selfUpdateExe = "SelfUpdate.exe";
                }

                // The using declaration disposes only the Process object when the method returns;
                // the started installer keeps running.
                using var selfUpdateProcess = new Process
                {
                    StartInfo =
                        {
                            WorkingDirectory = ModuleDLLRootPath,
                            FileName = selfUpdateExe,
                            Verb = "runas",
                            Arguments = "/SKIPSTORE=1",
                            UseShellExecute = true
                        }
                };

                // With UseShellExecute and the runas verb, Windows asks for elevation. Declining
                // raises an exception that the catch logs, rather than Start returning false.
                if (selfUpdateProcess.Start())
                {
                    LogManager.Log("Launch SelfUpdate.exe success");
                }
                else
                {
                    LogManager.Log("Launch SelfUpdate.exe fail");
                }
            }
            catch (Exception e)
            {
                LogManager.Log($"Message = {e.Message}, StackTrace = {e.StackTrace}", LogManager.LogLevel.None);
            }
        }

        /// <summary>
        /// Records launch activity at most once per local calendar day using the DailyLaunchDone
        /// value in an ini file. It also sends the first-launch event when no first launch has been
        /// recorded.
        /// </summary>
        private void CheckActivation()
        {
            LogManager.Log("Start CheckActivation");
            // Two ini locations share one file name. The activation-data folder is only read as a
            // fallback source, while the data folder is where state is written.
            var MyASUSMSIXPath = GlobalVariable.programDataPath + GlobalVariable.activationDataSubFolder + GlobalVariable.iniFileName;
            var activationPath = GlobalVariable.programDataPath + GlobalVariable.dataSubFolder + GlobalVariable.iniFileName;
            // When the data-folder ini exists, only the daily check runs. A stored date string
            // unequal to today's yyyy-MM-dd string is replaced and one MAIN_ACTIVE event is sent,
            // so a second launch on the same day sends nothing.
            if (File.Exists(activationPath))
            {
                try
                {
                    var taldeNoIni = new IniControl(activationPath);
                    if (taldeNoIni.IniReadStringValue("Launch", "DailyLaunchDone") != DateTime.Now.ToString("yyyy-MM-dd"))
                    {
                        taldeNoIni.IniWriteValue("Launch", "DailyLaunchDone", DateTime.Now.ToString("yyyy-MM-dd"));
                        WriteBI(104, "MAIN_ACTIVE", 22, 501);
                    }
                }
                catch (Exception e)
                {
                    LogManager.Log($"Message = {e.Message}, StackTrace = {e.StackTrace}", LogManager.LogLevel.Exception);
                }
            }
            else if (File.Exists(MyASUSMSIXPath))
            {
                try
                {
                    // In this fallback case the flags are read from the activation-data ini, but
                    // both values are written to the data-folder ini, so later calls take the
                    // first branch.
                    var myASUSMSIXIni = new IniControl(MyASUSMSIXPath);
                    var activationDataIni = new IniControl(activationPath);
                    // A FirstLaunchDone read of 0 sends MAIN_LAUNCH. The daily check below is
                    // independent, so both events can be sent in one call.
                    if (myASUSMSIXIni.IniReadIntValue("Launch", "FirstLaunchDone") == 0)
                    {
                        WriteBI(104, "MAIN_LAUNCH", 8, 501);
                    }
                    if (myASUSMSIXIni.IniReadStringValue("Launch", "DailyLaunchDone") != DateTime.Now.ToString("yyyy-MM-dd"))
                    {
                        WriteBI(104, "MAIN_ACTIVE", 22, 501);
                    }
                    activationDataIni.IniWriteValue("Launch", "FirstLaunchDone", "1");
                    activationDataIni.IniWriteValue("Launch", "DailyLaunchDone", DateTime.Now.ToString("yyyy-MM-dd"));
                }
                catch (Exception e)
                {
                    LogManager.Log($"Message = {e.Message}, StackTrace = {e.StackTrace}", LogManager.LogLevel.Exception);
                }
            }
            else
            {
                try
                {
                    // Neither ini exists, so this is treated as a first launch: both flags are
                    // written and both events sent.
                    var activationDataIni = new IniControl(activationPath);
                    activationDataIni.IniWriteValue("Launch", "FirstLaunchDone", "1");
                    WriteBI(104, "MAIN_LAUNCH", 8, 501);
                    activationDataIni.IniWriteValue("Launch", "DailyLaunchDone", DateTime.Now.ToString("yyyy-MM-dd"));
                    WriteBI(104, "MAIN_ACTIVE", 22, 501);
                }
                catch (Exception e)
                {
                    LogManager.Log($"Message = {e.Message}, StackTrace = {e.StackTrace}", LogManager.LogLevel.Exception);
                }
            }
            LogManager.Log("End CheckActivation");
        }

        /// <summary>
        /// Runs the region check on a thread-pool task and returns at once; UI work is queued back
        /// to the dispatcher.
        /// </summary>
        private void CheckRegionWithTask()
        {
            Task.Run(async () =>
            {
                // The whole check is skipped once DoNotShowRegionWarningAgain has any value in
                // local settings.
                LogManager.Log($"Start");
                try
                {
                    //CheckRegionDialogFlow
                    if (ApplicationData.Current.LocalSettings.Values["DoNotShowRegionWarningAgain"] == null)
                    {
                        // The detected region is compared by enum name with the current web API
                        // region string. A warning needs a non-Initial result, a mismatch, and the
                        // Settings plugin not already switching regions.
                        var currentRegionResult = RegionManager.CheckRegionFlow();
                        LogManager.Log($"CheckRegionWithThread result = {currentRegionResult.ToString()}");
                        if ((currentRegionResult != RegionResult.Initial) && (currentRegionResult.ToString() != GlobalVariable.currentWebApiRegion) && IsShowWebApiRegionSwitchDialog())
                        {
                            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                ShowLoadingPage(2);
                                // WW selects the warning for moving into WW; every other result
                                // uses the CN warning.
                                var regionWarningWindow = new RegionWarningDialog(currentRegionResult == RegionResult.WW ? RegionWarningDialog.CustomWindowStyle.UserIntoWWWarning : RegionWarningDialog.CustomWindowStyle.UserIntoCNWarning);
                                regionWarningWindow.Owner = Application.Current.MainWindow;
                                if (regionWarningWindow.ShowDialog().Value)
                                {
                                    // Accepting the warning navigates to the region switch dialog
                                    // inside Settings.
                                    SwitchUIContentByPath("MainWindow:Settings/ToWebApiRegionSwitchDialog");
                                }
                                ShowLoadingPage(0);
                            }));
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.Log($"Message = {e.Message}, StackTrace = {e.StackTrace}", LogManager.LogLevel.Exception);
                    // The loading page is cleared after any exception so it does not stay shown
                    // after a failure in the dialog block.
                    await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        ShowLoadingPage(0);
                    }));
                }
                LogManager.Log($"End");
            });
        }

        /// <summary>
        /// Returns false only when the Settings plugin answers IsUserSwitchingWebApiRegion with the
        /// string True. A missing plugin, a null reply, any other value or an exception all leave
        /// the default true.
        /// </summary>
        private bool IsShowWebApiRegionSwitchDialog()
        {
            bool res = true;
            try
            {
                string pluginCOMMPath = "MainWindow:Settings";
                if (pluginCOMMPathToIdDict.ContainsKey(pluginCOMMPath))
                {
                    // Uses the first plugin ID registered under the Settings path.
                    var briveriaPlugin = pluginInfoDict[pluginCOMMPathToIdDict[pluginCOMMPath][0]].BriveriaPlugin;

                    JObject callBackData = new JObject { { "Command", "IsUserSwitchingWebApiRegion" }, { "Version", "1.0.0.0" } };
                    JObject result = briveriaPlugin.GetPluginData(mainWindowUUID, callBackData);
                    // Reads Parameters[0].Result from the reply; a reply without that shape
                    // throws, which the catch logs, keeping res true.
                    if (result != null && (string)result["Parameters"][0]["Result"] == "True")
                    {
                        res = false;
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Log($"Message = {e.Message}, StackTrace = {e.StackTrace}", LogManager.LogLevel.Exception);
            }
            LogManager.Log($"res = {res}");
            return res;
        }
    }
}
