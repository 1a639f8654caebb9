/*
 * Connects the main window to the user-center plugin and drives three pieces of the hamburger
 * menu: the user name, a register tip and a rotating greeting. GetUserProfile asks the plugin on
 * the MainWindow:UserCenterRoot comm path for the profile, binds the name and reports whether
 * nobody is logged in. CheckCRMQuickTipsShow combines that answer with a show count and last-shown
 * time kept in app local settings to decide whether CreateQuickTips adds the tip, and the tip's
 * buttons update the same settings. GreetingAPIFlow prefers a greeting string from
 * GreetingManager; otherwise CheckGreetingShow fills greetingList with resource keys, and
 * GreetingTask binds one key per three-minute GreetingTimer tick. The file also builds the
 * window's visual tree in code and writes a registry value through a loopback manager reached by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Windows.Services.Store;
using BRIVERIAPluginInterface;
using BRIVERIAPluginInterface.CustomControls.LoadingView;
using BRIVERIAPluginInterface.CustomControls.QuickTips;
using System.ComponentModel;
using TaldeNo.Managers;
using QRCoder;
using IniParser;
using IniParser.Model;
using System.Security.Cryptography;
using System.Globalization;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using TaldeNo.MainPage.Elements;
using Newtonsoft.Json;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.System;
using Windows.UI.Notifications;
using Windows.Storage;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Reflection;
using Microsoft.Win32;
using System.Net.Http;
using Windows.Storage.Streams;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json.Converters;
using System.ServiceProcess;
using System.Management;

namespace TaldeNo
{
    public partial class MainWindow : Window
    {
        #region Define Structure
        /// <summary>
        /// One loaded plugin, with its name, its communication path and where it was loaded from.
        /// </summary>
        private class PluginInfo
        {
            /// <summary>
            /// The plugin instance itself; GetUserProfile calls GetPluginData on this object
            /// directly.
            /// </summary>
            public IASUSPlugin BriveriaPlugin { get; set; }
            public string PluginName { get; set; }
            public string PluginCommunicationPath { get; set; }
            /// <summary>
            /// The dll path as configured, which is also the key of pluginPathToIdDict.
            /// </summary>
            public string PluginPath { get; set; }
            public bool IsTempPlugin { get; set; }
            public string ParentPluginName { get; set; }
        }

        /// <summary>
        /// Bundles one request to a plugin: the sender id, the receiving comm path, the JSON body
        /// and the callback that takes the reply.
        /// </summary>
        private class PluginRequest
        {
            public int SenderID { get; set; }
            public string ReceiverPath { get; set; }
            public JObject JsonRequest { get; set; }
            public EventHandlerReceivePluginData ReceiveEvent { get; set; }
        }
        #endregion

        #region Config Json Parameter
        /// <summary>
        /// Both fields are filled once, by ConfigManager, when the MainWindow type is first
        /// initialised, and they are shared by every instance.
        /// </summary>
        private static String currentFolderPath = ConfigManager.GetCurrentFolderPath();
        private static ConfigJsonObject configJsonObject = ConfigManager.GetConfigJsonObject();
        #endregion

        /// <summary>
        /// Initial and maximum count of 1, so at most one caller holds it at a time; being static,
        /// it is shared by all MainWindow instances.
        /// </summary>
        private static readonly SemaphoreSlim Locker = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Returns true only when the plugin answers and the profile's Login is an empty string,
        /// meaning nobody is logged in; it returns false when the plugin is absent, when the reply
        /// is null, and when a user is logged in. The name binding is queued on the dispatcher, so
        /// it is applied after this method returns. A reply without Parameters throws here, and the
        /// caller has to catch it.
        /// </summary>
        private bool GetUserProfile()
        {
            JObject jsonRegisterUserProfileChanged = new JObject()
            {
                { "Command", "RegisterDataChangeEvent" },
                { "Version", "1.0.0.0" },
                { "Parameters", new JArray() }
            };

            // Asks the plugin to report profile changes as a UserProfileChanged command sent to
            // the MainWindow comm path.
            JObject loginInitData = new JObject()
            {
                { "RegisteredData", "RegisterUserProfileChange" },
                { "Command", "UserProfileChanged" },
                { "Version", "1.0.0.0" },
                { "CommPath", "MainWindow" }
            };

            ((JArray)jsonRegisterUserProfileChanged["Parameters"]).Add(loginInitData);

            // When no plugin is registered on this comm path, nothing is sent and the method falls
            // through to return false.
            if (pluginCOMMPathToIdDict.ContainsKey("MainWindow:UserCenterRoot"))
            {
                // Only the first id listed for the comm path is used.
                IASUSPlugin plugin = pluginInfoDict[pluginCOMMPathToIdDict["MainWindow:UserCenterRoot"][0]].BriveriaPlugin;
                // Sent before GetUserProfile so the registration is in place before the profile is
                // read; its reply is not read.
                plugin.GetPluginData(mainWindowUUID, jsonRegisterUserProfileChanged);
                JObject jsonGetUserProfile = new JObject()
                {
                    { "Command", "GetUserProfile" },
                    { "Version", "1.0.0.0" },
                    { "Parameters", new JArray() }
                };
                JObject jsonResponse = plugin.GetPluginData(mainWindowUUID, jsonGetUserProfile);

                if (jsonResponse == null)
                {
                    LogManager.Log("GetUserProfile from UserCenter return null", LogManager.LogLevel.Critical);
                    return false;
                }
                else
                {
                    // A missing Login token casts to null, and null is not equal to "", so a reply
                    // without Login is handled as a logged-in user.
                    if ((string)jsonResponse["Parameters"][0]["Login"] != "")
                    {
                        LogManager.Log("User already log in", LogManager.LogLevel.Critical);
                        // Kept for CheckGreetingShow, which compares its month and day with
                        // today's.
                        userBirthday = (string)jsonResponse["Parameters"][0]["Birthdate"];
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            if ((string)jsonResponse["Parameters"][0]["NickName"] != "")
                            {
                                // The nickname is passed as the converter parameter, and the
                                // indexer path selects the greeting resource that the converter is
                                // applied to.
                                Binding bindingUserName = new Binding()
                                {
                                    Path = new PropertyPath("[Greeting_USERNAME_FROM_NAME]"),
                                    Mode = BindingMode.OneWay,
                                    Converter = new GreetingNameReplaceConverter(),
                                    ConverterParameter = (string)jsonResponse["Parameters"][0]["NickName"],
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                };

                                MainHamburgerMenu.SetBinding(HamburgerMenu.UserNameProperty, bindingUserName);
                            }
                            else
                            {
                                // An empty nickname falls back to the plain greeting text without
                                // a name.
                                Binding bindingUserName = new Binding()
                                {
                                    Path = new PropertyPath("[Greeting_USERNAME]"),
                                    Mode = BindingMode.OneWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                };

                                MainHamburgerMenu.SetBinding(HamburgerMenu.UserNameProperty, bindingUserName);
                            }
                        }));
                        // Logged in, so the result is false and CheckCRMQuickTipsShow does not
                        // offer the register tip.
                        return false;
                    }
                    else
                    {
                        LogManager.Log("User not log in", LogManager.LogLevel.Critical);

                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            Binding bindingUserName = new Binding()
                            {
                                Path = new PropertyPath("[Greeting_USERNAME]"),
                                Mode = BindingMode.OneWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            };

                            MainHamburgerMenu.SetBinding(HamburgerMenu.UserNameProperty, bindingUserName);
                        }));

                        return true;
                    }
                }
            }
            return false;
        }

        #region UserCenter Event
        /// <summary>
        /// Handles profile changes from the user center. Only a non-empty Login updates the UI: the
        /// register tip is removed and the name binding is rebuilt by the same rules as in
        /// GetUserProfile. An empty Login, such as a logout, leaves the current name and tip
        /// unchanged here.
        /// </summary>
        private void OnUserProfileChanged(object senderID, JObject jsonRequest)
        {
            try
            {
                if ((string)jsonRequest["Parameters"][0]["Login"] != "")
                {
                    LogManager.Log("User log in", LogManager.LogLevel.Critical);
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // The tip is taken away once the user has logged in, since it only asks
                        // for registration.
                        if (CRMQuickTipsGrid.Children.Count != 0)
                        {
                            CRMQuickTipsGrid.Children.Remove(quickTips);
                        }

                        if ((string)jsonRequest["Parameters"][0]["NickName"] != "")
                        {
                            Binding bindingUserName = new Binding()
                            {
                                Path = new PropertyPath("[Greeting_USERNAME_FROM_NAME]"),
                                Mode = BindingMode.OneWay,
                                Converter = new GreetingNameReplaceConverter(),
                                ConverterParameter = (string)jsonRequest["Parameters"][0]["NickName"],
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            };

                            MainHamburgerMenu.SetBinding(HamburgerMenu.UserNameProperty, bindingUserName);
                        }
                        else
                        {
                            Binding bindingUserName = new Binding()
                            {
                                Path = new PropertyPath("[Greeting_USERNAME]"),
                                Mode = BindingMode.OneWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            };

                            MainHamburgerMenu.SetBinding(HamburgerMenu.UserNameProperty, bindingUserName);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not passed on, so a malformed notification does not
                // reach the plugin that sent it.
                LogManager.Log(String.Format("Message = {0}, StackTrace = {1}", ex.Message, ex.StackTrace), LogManager.LogLevel.Exception);
            }
        }
        #endregion

        #region Load Crm Quick Tips
        /// <summary>
        /// Shows the tip at most three times, at most once per day, and only when nobody is logged
        /// in and isRunBackgroundWorkFlow is set. For example, with a stored count of 2 and a last
        /// check 30 hours ago, the count becomes 3 and the tip is shown; a later call then only
        /// logs. GetUserProfile is called first, so the profile request and the name binding also
        /// happen here.
        /// </summary>
        private void CheckCRMQuickTipsShow()
        {
            try
            {
                if (GetUserProfile() && isRunBackgroundWorkFlow)
                {
                    var CRMQuickTipsShowCountValue = ApplicationData.Current.LocalSettings.Values["CRMQuickTipsShowCount"];
                    if (CRMQuickTipsShowCountValue != null)
                    {
                        // The value is stored as an int by this class; a stored value of another
                        // type would make this cast throw, which the catch below logs.
                        int CRMQuickTipsShowCount = (int)CRMQuickTipsShowCountValue;
                        if (CRMQuickTipsShowCount < 3)
                        {
                            var CRMQuickTipsCheckDateValue = ApplicationData.Current.LocalSettings.Values["CRMQuickTipsCheckDate"];
                            if (CRMQuickTipsCheckDateValue != null)
                            {
                                DateTimeOffset CRMQuickTipsCheckDate = (DateTimeOffset)CRMQuickTipsCheckDateValue;
                                TimeSpan ts = DateTimeOffset.Now.Subtract(CRMQuickTipsCheckDate);

                                LogManager.Log("Last check date is " + CRMQuickTipsCheckDate.ToString() + ", time span = " + ts.ToString(), LogManager.LogLevel.Critical);

                                // A whole day is needed: 23 hours after the last showing the tip
                                // stays hidden and nothing in the settings changes.
                                if (ts.TotalDays >= 1)
                                {
                                    LogManager.Log("Time span is greater than one day, show quick tips", LogManager.LogLevel.Critical);
                                    ApplicationData.Current.LocalSettings.Values["CRMQuickTipsShowCount"] = (CRMQuickTipsShowCount + 1);
                                    ApplicationData.Current.LocalSettings.Values["CRMQuickTipsCheckDate"] = DateTimeOffset.Now;
                                    CreateQuickTips();
                                }
                            }
                            else
                            {
                                // A count without a check date is handled as due now.
                                ApplicationData.Current.LocalSettings.Values["CRMQuickTipsShowCount"] = (CRMQuickTipsShowCount + 1);
                                ApplicationData.Current.LocalSettings.Values["CRMQuickTipsCheckDate"] = DateTimeOffset.Now;
                                CreateQuickTips();
                            }
                        }
                        else
                        {
                            LogManager.Log("This mahcine is already show quick tips 3 times", LogManager.LogLevel.Critical);
                        }
                    }
                    else
                    {
                        // First run on this machine: the tip is shown and both settings are
                        // created.
                        ApplicationData.Current.LocalSettings.Values["CRMQuickTipsShowCount"] = 1;
                        ApplicationData.Current.LocalSettings.Values["CRMQuickTipsCheckDate"] = DateTimeOffset.Now;
                        CreateQuickTips();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(String.Format("Message = {0}, StackTrace = {1}", ex.Message, ex.StackTrace), LogManager.LogLevel.Exception);
            }
        }

        /// <summary>
        /// Builds the tip on the dispatcher and places it in CRMQuickTipsGrid beside the menu. The
        /// new instance replaces the quickTips field that the button and checkbox handlers use.
        /// </summary>
        private void CreateQuickTips()
        {
            LogManager.Log("Start", LogManager.LogLevel.Critical);
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    quickTips = new QuickTips();
                    quickTips.Width = 392;
                    quickTips.Height = 148;
                    quickTips.LeftTriangleVisibility = Visibility.Visible;
                    quickTips.TriangleVerticalAlignment = VerticalAlignment.Center;
                    quickTips.TitleFontSize = 14;
                    quickTips.DescriptionVisibility = Visibility.Collapsed;
                    quickTips.AcceptBtnVisibility = Visibility.Collapsed;
                    quickTips.CancelBtnFontSize = 14;
                    quickTips.CancelBtnHorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    // The handlers act on the quickTips field, so they refer to the tip most
                    // recently created.
                    quickTips.CancelButton_Click += new RoutedEventHandler(CRMQuickTips_CancelButton_Click);
                    quickTips.NSCheckBoxVisibility = Visibility.Visible;
                    quickTips.NeverShowCheckBox_Checked += new RoutedEventHandler(CRMQuickTips_NeverShowCheckBox_Checked);
                    quickTips.NeverShowCheckBox_UnChecked += new RoutedEventHandler(CRMQuickTips_NeverShowCheckBox_UnChecked);

                    Binding bindingTitle = new Binding()
                    {
                        Path = new PropertyPath("[CRMQuickTipsTitle_RegisterAndGetRewards]"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    quickTips.SetBinding(QuickTips.TitleProperty, bindingTitle);

                    Binding bindingCancelBtnText = new Binding()
                    {
                        Path = new PropertyPath("[Title_CRMQuickTipsSkip]"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    quickTips.SetBinding(QuickTips.CancelBtnTextProperty, bindingCancelBtnText);

                    Binding bindingNeverShowCheckBoxText = new Binding()
                    {
                        Path = new PropertyPath("[Title_CRMQuickTipsNeverShow]"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    quickTips.SetBinding(QuickTips.NSCheckBoxTextProperty, bindingNeverShowCheckBoxText);

                    CRMQuickTipsGrid.Children.Add(quickTips);
                    // Locates the second item of the menu's HamburgerMenuIndex2StackPanel in
                    // MainPageGrid coordinates, so this runs only after the tip is added and that
                    // item exists.
                    Point pos = MainHamburgerMenu.HamburgerMenuIndex2StackPanel.Children[1].TranslatePoint(new Point(), MainPageGrid);
                    // Centres the tip vertically on that menu item: with pos.Y = 200, a tip height
                    // of 148 and an ItemHeight of 40, the top margin is 200 - 74 + 20 = 146.
                    CRMQuickTipsGrid.Margin = new Thickness(0, pos.Y - (quickTips.Height / 2) + (MainHamburgerMenu.HamburgerMenuIndex2StackPanel.Children[1] as TaldeNo.MainPage.Elements.HamburgerMenuItem).ItemHeight / 2, 0, 0);
                }
                catch (Exception ex)
                {
                    LogManager.Log(String.Format("Message = {0}, StackTrace = {1}", ex.Message, ex.StackTrace), LogManager.LogLevel.Exception);
                }
            }));
        }

        /// <summary>
        /// Records which choice the user made, then removes the tip; the removal is outside the
        /// try, so it happens even when the settings write or WriteBI throws.
        /// </summary>
        private void CRMQuickTips_CancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isNeverShowAgainCheck)
                {
                    // Three is the limit CheckCRMQuickTipsShow tests, so the tip is never offered
                    // again on this machine.
                    ApplicationData.Current.LocalSettings.Values["CRMQuickTipsShowCount"] = 3;
                    LogManager.Log("CRM quick tips never show again", LogManager.LogLevel.Critical);
                    WriteBI(104, "RegisterTips_NeverShowAgain", 3, 501, 1, -1);
                }
                else
                {
                    WriteBI(104, "RegisterTips_Skip", 3, 501, 1, -1);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(String.Format("Message = {0}, StackTrace = {1}", ex.Message, ex.StackTrace), LogManager.LogLevel.Exception);
            }

            CRMQuickTipsGrid.Children.Remove(quickTips);
        }

        /// <summary>
        /// While the checkbox is ticked, the cancel button reads as an OK button and a click stores
        /// the never-show choice.
        /// </summary>
        private void CRMQuickTips_NeverShowCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            isNeverShowAgainCheck = true;
            Binding bindingCancelBtnText = new Binding()
            {
                Path = new PropertyPath("[Title_XXX_Bubble_OK]"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            quickTips.SetBinding(QuickTips.CancelBtnTextProperty, bindingCancelBtnText);
        }

        /// <summary>
        /// Unticking restores the skip text, and a click then only records a skip.
        /// </summary>
        private void CRMQuickTips_NeverShowCheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            isNeverShowAgainCheck = false;
            Binding bindingCancelBtnText = new Binding()
            {
                Path = new PropertyPath("[Title_CRMQuickTipsSkip]"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            quickTips.SetBinding(QuickTips.CancelBtnTextProperty, bindingCancelBtnText);
        }
        #endregion


        /// <summary>
        /// Shows a greeting from GreetingManager when it returns one, stopping any rotation first
        /// so a later tick cannot overwrite it. Otherwise a stopped timer is restarted: an existing
        /// list resumes, and an empty list is built by CheckGreetingShow. A running timer is left
        /// alone.
        /// </summary>
        private void GreetingAPIFlow()
        {
            string languageTWCN = "";
            // Only the text after the first comma is passed on, for example "a,b" gives "b"; with
            // no comma, or a comma at index 0, an empty string is passed.
            int commaIndex = GlobalVariable.currentLanguageCode.IndexOf(",");
            if (commaIndex > 0)
            {
                languageTWCN = GlobalVariable.currentLanguageCode.Substring(commaIndex + 1);
            }
            string greetingString = GreetingManager.GetGreeting(languageTWCN);
            if (!String.IsNullOrEmpty(greetingString))
            {
                if (GreetingTimer.IsEnabled)
                    GreetingTimer.Stop();
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    MainHamburgerMenu.Greeting = greetingString;
                }));
            }
            else
            {
                if (!GreetingTimer.IsEnabled)
                {
                    // A list left from an earlier run resumes rotation with a fresh tick now.
                    // GreetingTask is taken off Tick before it is added, so repeated runs still
                    // fire it once per tick.
                    if (greetingList.Count > 0)
                    {
                        GreetingTimer.Tick -= GreetingTask;
                        GreetingTimer.Tick += GreetingTask;
                        GreetingTimer.Interval = TimeSpan.FromMinutes(3);
                        GreetingTimer.Start();
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // greetingState is not reset here, so the rotation continues from the
                            // entry it last reached.
                            GreetingTask(GreetingTimer, new EventArgs());
                        }));
                    }
                    else
                    {
                        CheckGreetingShow();

                    }
                }                  
            }                     
        }

        /// <summary>
        /// Fills greetingList with resource keys for today and starts the rotation, or binds the
        /// default greeting when no key applies. The backup reminder is due when the last switch
        /// time is more than 30 days old and differs from the stored check time, or, with no switch
        /// time recorded, when the check time is more than 30 days old and the reminder was never
        /// shown. Convert.ToDateTime returns DateTime.MinValue for a null setting, so a missing
        /// check time counts as very old.
        /// </summary>
        private void CheckGreetingShow()
        {           
            try
            {
                if (!isRunBackgroundWorkFlow)
                {
                    // Stamping the check time as now means the no-switch-time test below cannot
                    // reach 30 days on this run.
                    ApplicationData.Current.LocalSettings.Values["CheckGreetingBackupTime"] = DateTime.Now.ToString(new CultureInfo("en-us"));
                    greetingList.Add("Greeting_ONLY_TIMING_UPDATE");
                }
                object checkGreetingBackupTimeValue = ApplicationData.Current.LocalSettings.Values["CheckGreetingBackupTime"];
                object switchBackupTimeValue = ApplicationData.Current.LocalSettings.Values["SwitchBackupTime"];

                if (switchBackupTimeValue != null)
                {
                    // Equal times mean GreetingTask already recorded this switch time after
                    // showing the reminder, so it is not shown again.
                    if (Convert.ToDateTime(checkGreetingBackupTimeValue, new CultureInfo("en-us")) != Convert.ToDateTime(switchBackupTimeValue, new CultureInfo("en-us")))
                    {
                        if (DateTime.Now.Subtract(Convert.ToDateTime(switchBackupTimeValue, new CultureInfo("en-us"))).TotalDays > 30)
                        {
                            isShowBackupGreeting = true;
                        }
                    }
                }
                else
                {                        
                    if (ApplicationData.Current.LocalSettings.Values["bIsAlreadyShowBackupGreeting"] == null)
                    {
                        if (DateTime.Now.Subtract(Convert.ToDateTime(checkGreetingBackupTimeValue, new CultureInfo("en-us"))).TotalDays > 30)
                        {
                            isShowBackupGreeting = true;
                        }
                    }

                }

                if (!String.IsNullOrEmpty(userBirthday))
                {
                    // Only month and day are compared, so the birthday greeting appears every year
                    // on that date.
                    if (DateTime.Today.ToString("MM-dd",
                           new CultureInfo("en-us")) ==
                           DateTime.Parse(userBirthday,
                           new CultureInfo("en-us")).ToString("MM-dd"))
                    {
                        greetingList.Add("Greeting_NOTICE_HAPPY_BIRTHDAY");
                    }
                }

                if (DateTime.Today.ToString("MM-dd", new CultureInfo("en-us")) == "01-01")
                {
                    greetingList.Add("Greeting_NOTICE_HAPPY_NEW_YEARS");
                }

                if (isShowBackupGreeting)
                {
                    greetingList.Add("Greeting_NOTICE_BACKUP_ONEWEEK");
                }


                // The list and the timer are handled on the dispatcher, in the same order as the
                // data above was gathered.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (greetingList.Count == 0)
                    {
                        // The default key is also added to the list, so a later GreetingAPIFlow
                        // finds a non-empty list and does not run this method again.
                        greetingList.Add("Greeting_OTHER_BRAND_YEARS");
                        Binding bindingGreeting = new Binding()
                        {
                            Path = new PropertyPath("[Greeting_OTHER_BRAND_YEARS]"),
                            Mode = BindingMode.OneWay,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        };

                        MainHamburgerMenu.SetBinding(HamburgerMenu.GreetingProperty, bindingGreeting);
                    }
                    else
                    {
                        GreetingTimer.Tick -= GreetingTask;
                        GreetingTimer.Tick += GreetingTask;
                        GreetingTimer.Interval = TimeSpan.FromMinutes(3);
                        GreetingTimer.Start();
                        // Shows the first entry at once instead of waiting three minutes for the
                        // first tick.
                        GreetingTask(GreetingTimer, new EventArgs());
                    }
                }));
            }
            catch (Exception ex)
            {
                LogManager.Log(String.Format("Message = {0}, StackTrace = {1}", ex.Message, ex.StackTrace), LogManager.LogLevel.Exception);
            }
        }
        /// <summary>
        /// Each call binds the next key in greetingList and asks plugins to play the greeting
        /// animation. With two keys the first shows at once, the second after three minutes, and
        /// the call after six minutes picks the final text and stops the timer. Callers start the
        /// timer only with a non-empty list, so greetingState is at least 1 on the final path.
        /// </summary>
        private void GreetingTask(object sender, EventArgs e)
        {
            try
            {
                if (greetingState < greetingList.Count)
                {
                    Binding bindingGreeting = new Binding()
                    {
                        Path = new PropertyPath("[" + greetingList[greetingState] + "]"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    MainHamburgerMenu.SetBinding(HamburgerMenu.GreetingProperty, bindingGreeting);

                    greetingState++;

                    JObject jsonShowGreetingAnimation = new JObject()
                    {
                       { "Command", "ShowGreetingAnimation" },
                       { "Version", "1.0.0.0" },
                    };

                    // Every plugin is told to animate whenever the greeting text changes.
                    InvokeEventBroadcastDataToPlugin(mainWindowUUID, jsonShowGreetingAnimation, false);
                }
                else
                {
                    // After the backup reminder has been shown, the final text is the default
                    // greeting and the reminder is marked as handled.
                    if (isShowBackupGreeting)
                    {
                        Binding bindingGreeting = new Binding()
                        {
                            Path = new PropertyPath("[Greeting_OTHER_BRAND_YEARS]"),
                            Mode = BindingMode.OneWay,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        };
                        MainHamburgerMenu.SetBinding(HamburgerMenu.GreetingProperty, bindingGreeting);

                         object switchBackupTimeValue = ApplicationData.Current.LocalSettings.Values["SwitchBackupTime"];
                         if (switchBackupTimeValue != null)
                         {
                             // Copying the switch time makes the two times equal, so
                             // CheckGreetingShow skips the reminder until a new switch time is
                             // stored.
                             ApplicationData.Current.LocalSettings.Values["CheckGreetingBackupTime"] = switchBackupTimeValue;
                         }
                         else
                         {
                             ApplicationData.Current.LocalSettings.Values["CheckGreetingBackupTime"] = DateTime.Now.ToString(new CultureInfo("en-us"));
                             // With no switch time, this flag keeps the 30-day test in
                             // CheckGreetingShow from running again.
                             ApplicationData.Current.LocalSettings.Values["bIsAlreadyShowBackupGreeting"] = true;
                         }

                    }
                    else
                    {
                        // Otherwise the last key shown stays in place.
                        Binding bindingGreeting = new Binding()
                        {
                            Path = new PropertyPath("[" + greetingList[greetingState - 1] + "]"),
                            Mode = BindingMode.OneWay,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        };

                        MainHamburgerMenu.SetBinding(HamburgerMenu.GreetingProperty, bindingGreeting);
                    }

                    GreetingTimer.Stop();
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(String.Format("Message = {0}, StackTrace = {1}", ex.Message, ex.StackTrace), LogManager.LogLevel.Exception);
            }
        }

        /// <summary>
        /// Calls WriteRegistry_Generic on the loopback manager by reflection, expecting it to
        /// return Task&lt;bool&gt;, and waits at most 60 seconds. It returns false on timeout, on
        /// any exception, or when the write task faults, since t.Result then throws inside the
        /// continuation and bResult is never set. After a timeout the write may still finish later,
        /// but the value returned here stays false.
        /// </summary>
        private async Task<bool> WriteIsHelloRegistry(string path, object value, RegistryValueKind valueKind)
        {
            bool bResult = false;
            try
            {
                if (loopbackManager == null)
                {
                    // The manager is fetched on first use and kept for later calls.
                    loopbackManager = GlobalVariable.BILogger.GetLoopbackManagerInstance();
                }

                // A missing method leaves this null, and the Invoke below then throws into the
                // catch, giving false.
                MethodInfo method = loopbackManager.GetType().GetMethod("WriteRegistry_Generic");
                var taskWriteRegistry = ((Task<bool>)method.Invoke(loopbackManager,
                                   new object[] { path, value, valueKind })).ContinueWith(t => bResult = t.Result);

                // WhenAny only reports which task finished first; the delay task keeps running and
                // is not cancelled.
                if (await Task.WhenAny(taskWriteRegistry, Task.Delay(60000)) != taskWriteRegistry)
                {
                    LogManager.Log("WriteIsHelloRegistry timeout", LogManager.LogLevel.Critical);
                }

                return bResult;
            }
            catch (Exception ex)
            {
                LogManager.Log(String.Format("Message = {0}, StackTrace = {1}", ex.Message, ex.StackTrace), LogManager.LogLevel.Exception);
            }

            return bResult;
        }

        internal MainWindow MainWindowName;
        internal Grid TutorialPageGrid;
        internal Frame TutorialFrame;
        internal Grid MainPageGrid;
        internal Grid VirtualMainHamburgerMenuGrid;
        internal Grid FrameGrid;
        internal Button BackButton;
        internal Frame MainPageFrame;
        internal StackPanel UpdatingStatus;
        internal TranslateTransform OpacityTransform;
        internal Image UpdatingIcon;
        internal TextBlock UpdatingTB;
        internal HamburgerMenu MainHamburgerMenu;
        internal Grid CRMQuickTipsGrid;
        internal Grid PopupBgGrid;
        internal Grid LoadingPageGrid;
        internal LoadingView LoadingViewName;
        private bool _contentLoaded;

        /// <summary>
        /// Builds the whole window in code, and the _contentLoaded flag makes every call after the
        /// first return at once. The root grid's children are added in drawing order, so the
        /// loading page added last covers the tutorial page, the main page and the popup background
        /// until it is hidden. Named elements are stored in the fields above so that the methods in
        /// this file, such as CreateQuickTips, can reach them.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            MainWindowName = this;
            MainWindowName.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            MainWindowName.Closing += new CancelEventHandler(MainWindow_Closing);
            MainWindowName.SizeChanged += new SizeChangedEventHandler(MainWindowName_SizeChanged);
            // App finds the running instance by this title.
            Title = "TaldeNo";
            // InitWindowPosition centres the window with these before the Loaded bindings exist.
            Width = Properties.Settings.Default.Width;
            Height = Properties.Settings.Default.Height;
            // Off until InitMainWindowPositionAndCloseBlueLoadingWindow shows the main frame.
            ShowInTaskbar = false;
            TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo();
            FrameworkElementFactory badge = new FrameworkElementFactory(typeof(Ellipse));
            badge.SetValue(Shape.FillProperty, Brushes.Red);
            TaskbarItemOverlay.SetTemplate(TaskbarItemInfo, new DataTemplate { VisualTree = badge });

            Grid rootGrid = new Grid();

            TutorialPageGrid = new Grid();
            TutorialPageGrid.Visibility = Visibility.Collapsed;
            TutorialFrame = new Frame();
            TutorialPageGrid.Children.Add(TutorialFrame);
            rootGrid.Children.Add(TutorialPageGrid);

            // Column 0 holds the placeholder that keeps the page beside the menu; the menu spans
            // both columns so that, wider than the placeholder, it lies over the page.
            MainPageGrid = new Grid();
            MainPageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            MainPageGrid.ColumnDefinitions.Add(new ColumnDefinition());
            VirtualMainHamburgerMenuGrid = new Grid();
            MainPageGrid.Children.Add(VirtualMainHamburgerMenuGrid);

            FrameGrid = new Grid();
            Grid.SetColumn(FrameGrid, 1);
            FrameGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            FrameGrid.RowDefinitions.Add(new RowDefinition());
            BackButton = new Button { Content = "\u2190", HorizontalAlignment = HorizontalAlignment.Left, Visibility = Visibility.Collapsed };
            BackButton.Click += new RoutedEventHandler(OnHamburgerBackButtonClick);
            FrameGrid.Children.Add(BackButton);
            MainPageFrame = new Frame { NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden };
            Grid.SetRow(MainPageFrame, 1);
            FrameGrid.Children.Add(MainPageFrame);

            UpdatingStatus = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top, Visibility = Visibility.Collapsed };
            Grid.SetRowSpan(UpdatingStatus, 2);
            UpdatingStatus.SetBinding(Panel.BackgroundProperty, new Binding("Background") { Source = this });
            OpacityTransform = new TranslateTransform();
            UpdatingStatus.RenderTransform = OpacityTransform;
            UpdatingIcon = new Image();
            UpdatingStatus.Children.Add(UpdatingIcon);
            UpdatingTB = new TextBlock();
            UpdatingStatus.Children.Add(UpdatingTB);
            FrameGrid.Children.Add(UpdatingStatus);
            MainPageGrid.Children.Add(FrameGrid);

            MainHamburgerMenu = new HamburgerMenu { HorizontalAlignment = HorizontalAlignment.Left };
            Grid.SetColumnSpan(MainHamburgerMenu, 2);
            MainHamburgerMenu.MenuButtonClick += new EventHandler(MainHamburgerMenu_MenuButtonClick);
            MainPageGrid.Children.Add(MainHamburgerMenu);
            // The tip sits right of the menu; CreateQuickTips sets its top margin.
            CRMQuickTipsGrid = new Grid { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            Grid.SetColumn(CRMQuickTipsGrid, 1);
            MainPageGrid.Children.Add(CRMQuickTipsGrid);
            rootGrid.Children.Add(MainPageGrid);

            PopupBgGrid = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), Visibility = Visibility.Collapsed };
            PopupBgGrid.PreviewMouseDown += new MouseButtonEventHandler(PopupBgGrid_PreviewMouseDown);
            rootGrid.Children.Add(PopupBgGrid);

            // Shown from the start, hiding the page behind the window background, until ShowLoadingPage(0).
            LoadingPageGrid = new Grid();
            LoadingPageGrid.SetBinding(Panel.BackgroundProperty, new Binding("Background") { Source = this });
            LoadingViewName = new LoadingView();
            LoadingPageGrid.Children.Add(LoadingViewName);
            rootGrid.Children.Add(LoadingPageGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// The window is built in code, so no connection id ever arrives here.
        /// </summary>
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Setting the flag makes any later InitializeComponent call return without building
            // anything.
            _contentLoaded = true;
        }
    }
}
