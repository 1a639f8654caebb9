/*
 * Builds and starts the application's main window. The constructor restores the saved position,
 * sets language, Web API region and theme, and starts BI setup and a separate loading window. It
 * then starts InitMainPageAsync without waiting for it. That async chain reads the device status,
 * loads the plugin groups in turn, builds the hamburger menu and reports progress from 10 to 100,
 * then shows this window, closes the loading one, runs the update check and, unless a tutorial
 * loaded, the background work flow. Fields carry results between steps: themeStatus feeds the
 * title bar color, currentFlowDirection the loading window, and isRunBackgroundWorkFlow the final
 * steps. Window placement is bound to user settings while open and saved on closing, and the Adobe
 * status is cached for a day before it is sent to every plugin.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json.Linq;
using BRIVERIAPluginInterface;
using BRIVERIAPluginInterface.CustomControls.LoadingView;
using BRIVERIAPluginInterface.CustomControls.QuickTips;
using TaldeNo.BI;
using TaldeNo.Helpers;
using TaldeNo.MainPage.Elements;
using TaldeNo.Managers;
using System.Net.Http;
using Microsoft.Win32;

namespace TaldeNo
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        //Set static value to point to special object.
        private int pluginCommunicationUUID;
        /// <summary>
        /// Passed as the first argument of SetPluginData when this window sends data to plugins, as
        /// in CheckAdobeStatus.
        /// </summary>
        private const int mainWindowUUID = 0;
        //Set static value to point to TaldeNo plugin.
        private const int taldeNoStyle = 0;
        //Set status tracing variables.
        private int themeStatus;
        private int popupBgGridCount;
        private int taskbarItemCount;
        private bool isBusyStringIncludeSWMG;
        private bool isQueuePluginRequest;
        //Set MainWindow's hamburger menu status.
        private HamburgerMenuStatus hamburgerMenuStatus;
        //Set to record last selected Hamburger menu item ID.
        private int lastSelectedItemID;
        //Set to record extra CommonPlugin info. 
        private JObject jsonDeviceStatus;
        //Set the general variable to show other animation by call functions in Home.xaml.cs
        private QuickTips quickTips;
        private bool isNeverShowAgainCheck;
        //Set to record the current greeting state.(Background, StartTheDay, Morning, Afternoon, Night)
        private int greetingState;
        //Set a flag to record whether is showing the back-up greeting image
        private bool isShowBackupGreeting;
        //Set to track the theme is record manully or not.
        private bool isDefaultTheme;
        private object loopbackManager;
        /// <summary>
        /// 74 is the standard Windows message number of WM_COPYDATA.
        /// </summary>
        private const int WM_COPYDATA = 74;
        private const int LaunchByURI = 7001;

        private event EventHandler<string> EventPluginLanguageChange;
        private event EventHandlerReceivePluginData EventBroadcastDataToPlugin;
        private event EventHandlerReceivePluginUI EventBroadcastUIToPlugin;
        private event EventHandlerUIThemeChange EventPluginUIThemeChange;

        //Set to record plugin info.
        private Dictionary<int, PluginInfo> pluginInfoDict = new Dictionary<int, PluginInfo>();
        /// <summary>
        /// Each path string maps to a list of ints, so one path can hold several ids; the
        /// dictionary below has the same shape.
        /// </summary>
        private Dictionary<string, List<int>> pluginPathToIdDict = new Dictionary<string, List<int>>();
        private Dictionary<string, List<int>> pluginCOMMPathToIdDict = new Dictionary<string, List<int>>();
        private List<string> allHamburgerPluginPathList = new List<string>();
        private object _lock = new object();

        //Set to record check update status, then we can know whether want to check only once.
        private UpdateManager.CheckUpdateStatus asciCheckUpdateState = UpdateManager.CheckUpdateStatus.FinishDoNothing;
        /// <summary>
        /// Stays empty until set; it is handed to AsciUpdateTimeoutFlow when the update check ends
        /// in TimeoutFail.
        /// </summary>
        private string asciUpdateVersion = "";
        //Set to record busy descriptions
        private List<string> busyDescriptionList = new List<string>();
        //Set to record forward and backward page.
        private Stack<string> backwardCOMMPathStack = new Stack<string>();

        //Set the plugin queue.
        ConcurrentQueue<PluginRequest> pluginRequestQueue = new ConcurrentQueue<PluginRequest>();
        List<string> pluginRequestNonQueueCommandList = new List<string>() { "GetMainWindowObject" };

        //Set the Hamburger menu button enable
        private bool isHamburgerBtnCanClick = true;
        //Set Hamburger menu animation timer
        private DispatcherTimer hamburgerBtnTimer = new DispatcherTimer();

        //Set to record the config device type.
        private DeviceManager.TaldeNoDeviceStatus configDeviceStatus = DeviceManager.TaldeNoDeviceStatus.NonBRIVERIA;
        /// <summary>
        /// Starts true, and InitMainPageAsync sets it false only when a tutorial plugin loads. That
        /// one flag both skips BackgroundWorkFlow and makes
        /// InitMainWindowPositionAndCloseBlueLoadingWindow write its registry value, so the
        /// tutorial check must finish before either reads it.
        /// </summary>
        private bool isRunBackgroundWorkFlow = true;
        //Set to record the birthday of the first user account
        private string userBirthday = "";
        //Set to record all greeting images.
        private List<string> greetingList = new List<string>();
        DispatcherTimer GreetingTimer = new DispatcherTimer();
        /// <summary>
        /// MinValue means no start time has been recorded yet. MainWindow_Closing writes the
        /// stay-time event only once this holds a time in the past.
        /// </summary>
        DateTime startTime = DateTime.MinValue;

        /// <summary>
        /// The order of calls matters. InitLanguage sets the flow direction that the loading window
        /// reads, InitWebApiRegion sets the region that the BI task reads, and RegisterThemeStatus
        /// sets the themeStatus that ChangeTitleBarColor reads.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            InitWindowPosition();

            //Clear the key binding (Forward = Alt + RIGHT | ←; Backward = Alt + LEFT | →) for main window.
            NavigationCommands.BrowseBack.InputGestures.Clear();
            NavigationCommands.BrowseForward.InputGestures.Clear();

            //Init Hamburger Menu UI
            InitHamburgerMenuUIWithTask();

            //Setting language for main window
            InitLanguage();
            //Setting WebApi region for main window
            InitWebApiRegion();

            // Runs on a thread pool thread and reads GlobalVariable.currentWebApiRegion, so
            // InitWebApiRegion has to be called before this.
            InitBIWithTask();

            //Create blue loading window
            CreateBlueLoadingWindowWithThread();
            // This is the first progress step; InitMainPageAsync continues from 20 up to 100.
            ShowLoadingPercentage(10);

            //Check ThemeStatus
            RegisterThemeStatus();
            // EnsureHandle inside creates the native window handle, so the title bar color can be
            // set before the window is first shown.
            ChangeTitleBarColor();

            //Init home page
            InitMainPageAsync();
        }

        /// <summary>
        /// Binds Left, Top, Width, Height and WindowState two-way to the user settings, so every
        /// move or resize updates the settings object. These values reach disk only through the
        /// Save call in MainWindow_Closing. A failure is logged, and the window then keeps its
        /// unbound placement.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //Restore the height and width of main window.
                this.SetBinding(LeftProperty, new Binding { Source = Properties.Settings.Default, Path = new PropertyPath("Left"), Mode = BindingMode.TwoWay });
                this.SetBinding(TopProperty, new Binding { Source = Properties.Settings.Default, Path = new PropertyPath("Top"), Mode = BindingMode.TwoWay });
                this.SetBinding(WidthProperty, new Binding { Source = Properties.Settings.Default, Path = new PropertyPath("Width"), Mode = BindingMode.TwoWay });
                this.SetBinding(HeightProperty, new Binding { Source = Properties.Settings.Default, Path = new PropertyPath("Height"), Mode = BindingMode.TwoWay });
                this.SetBinding(WindowStateProperty, new Binding { Source = Properties.Settings.Default, Path = new PropertyPath("WindowState"), Mode = BindingMode.TwoWay });
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                LogManager.Log(string.Format("WindowState = {0}", Properties.Settings.Default.WindowState), LogManager.LogLevel.Critical);
                // A minimized state is stored as Normal, so the next launch does not open
                // minimized.
                if (Properties.Settings.Default.WindowState == WindowState.Minimized)
                {
                    Properties.Settings.Default.WindowState = WindowState.Normal;
                }

                //Save the window size setting
                Point screenPoint = this.PointToScreen(new Point(Properties.Settings.Default.Width / 2, Properties.Settings.Default.Height / 2));
                // ScreenPoint is the window's center in screen coordinates, found by converting
                // half the saved width and height from window coordinates. For example, a 1000x700
                // window at left 200, top 100 on a 96 DPI screen gives roughly (700, 450).
                // InitWindowPosition later checks that this point still lies on a monitor.
                Properties.Settings.Default.ScreenPoint = screenPoint;
                Properties.Settings.Default.Save();

                //Write BI
                if (startTime != DateTime.MinValue && DateTime.Now > startTime)
                {
                    // The stay time is in whole seconds: Convert.ToUInt32 rounds, so 90.6 seconds
                    // becomes 91. The time check before this keeps the difference from being
                    // negative.
                    WriteBI(104, "MAIN_APP_STAY_TIME", 12, 501, Convert.ToUInt32(DateTime.Now.Subtract(startTime).TotalSeconds), -1);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
            }

            //Close BI
            if (GlobalVariable.BILogger != null)
            {
                // Placed after the try block, so the BI logger is closed even when saving settings
                // or writing the stay time throws. The null check covers the case where
                // InitBIWithTask has not yet created the logger.
                GlobalVariable.BILogger.CloseBI();
            }
        }

        private void InitWindowPosition()
        {
            try
            {
                double left = Properties.Settings.Default.Left;
                double top = Properties.Settings.Default.Top;

                // Flag 0 asks for no fallback monitor, so IntPtr.Zero means the saved center point
                // lies on no current monitor. The position is then reset to 100,100, which
                // triggers the centering below.
                if (WindowsApi.MonitorFromPoint(new WindowsApi.POINT((int)Properties.Settings.Default.ScreenPoint.X, (int)Properties.Settings.Default.ScreenPoint.Y), 0x0) == IntPtr.Zero)
                {
                    left = 100; top = 100;
                }

                //Init the main window position.
                if (left == 100 && top == 100)
                {
                    Properties.Settings.Default.Left = SystemParameters.PrimaryScreenWidth < this.Width ? 0 : (SystemParameters.PrimaryScreenWidth - this.Width) / 2;
                    Properties.Settings.Default.Top = SystemParameters.PrimaryScreenHeight < this.Height ? 0 : (SystemParameters.PrimaryScreenHeight - this.Height) / 2;
                    Properties.Settings.Default.Save();
                }
                LogManager.Log(string.Format("WindowState = {0}", Properties.Settings.Default.WindowState), LogManager.LogLevel.Critical);
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
            }
        }
        /// <summary>
        /// Configures the click-guard timer on a pool thread, then posts the width setup to the UI
        /// dispatcher at Background priority. The setup therefore runs only after higher-priority
        /// work already queued on that dispatcher.
        /// </summary>
        private void InitHamburgerMenuUIWithTask()
        {
            Task.Run(() =>
            {
                LogManager.Log("Start", LogManager.LogLevel.Critical);
                //Setup the timer to enable the hamburger menu button again.
                hamburgerBtnTimer.Tick += (s, ea) =>
                {
                    isHamburgerBtnCanClick = true;
                    hamburgerBtnTimer.Stop();
                };
                hamburgerBtnTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);

                Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            //Init the status of hamburger menu
                            if (HamburgerMenuItemHelper.GetIsHamburgerMenuOpen())
                            {
                                MainHamburgerMenu.MenuWidth = 248;
                                if (Width > 640)
                                {
                                    VirtualMainHamburgerMenuGrid.Width = 248;
                                }
                                else
                                {
                                    VirtualMainHamburgerMenuGrid.Width = 56;
                                }
                            }
                            else
                            {
                                MainHamburgerMenu.MenuWidth = 56;
                                VirtualMainHamburgerMenuGrid.Width = 56;
                            }
                        }
                        catch (Exception exc)
                        {
                            LogManager.Log("Set Hamburger menu status Message = " + exc.Message + ", StackTrace = " + exc.StackTrace, LogManager.LogLevel.Exception);
                        }

                    })
                );
                LogManager.Log("End", LogManager.LogLevel.Critical);
            });
        }
        private void InitLanguage()
        {
            LogManager.Log("Start", LogManager.LogLevel.Critical);

            string currentCulture = CultureInfo.CurrentCulture.Name;
            try
            {
                // A stored language code replaces the system culture. A missing key or a failed
                // read keeps CultureInfo.CurrentCulture.Name.
                object regionLanguageCode = Windows.Storage.ApplicationData.Current.LocalSettings.Values["TaldeNoLanguageCode"];
                if (regionLanguageCode != null)
                {
                    currentCulture = (string)regionLanguageCode;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
            }

            // Contains matches any culture name that includes these strings. Only these two switch
            // this window and the shared currentFlowDirection to right-to-left, and the loading
            // window reads that value when it is created.
            if (currentCulture.Contains("ar-SA") || currentCulture.Contains("he-IL"))
            {
                FlowDirection = FlowDirection.RightToLeft;
                GlobalVariable.currentFlowDirection = FlowDirection.RightToLeft;
            }

            GlobalVariable.currentLanguageCode = currentCulture;
            DataContext = new TranslationSource(GlobalVariable.currentLanguageCode);
            LogManager.Log("GlobalVariable.currentLanguageCode = " + GlobalVariable.currentLanguageCode + ", end", LogManager.LogLevel.Critical);
        }

        private void InitWebApiRegion()
        {
            LogManager.Log("Start", LogManager.LogLevel.Critical);
            //You could set the WebApi region following RegionManager
            string currentWebApiRegion = string.Empty;

            //if already set region in setting
            try
            {
                object currentRegionValue = Windows.Storage.ApplicationData.Current.LocalSettings.Values["WebApiRegion"];
                if (currentRegionValue != null)
                {
                    currentWebApiRegion = (string)currentRegionValue;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
            }

            if (string.IsNullOrEmpty(currentWebApiRegion))
            {
                // With no stored region, CN is chosen only when all three RegionManager checks
                // return true. The && chain stops at the first false check, and every other case
                // gives WW.
                currentWebApiRegion = RegionManager.IsAutoTimeZoneEnable() && RegionManager.IsTimeZoneCN() && RegionManager.IsSystemRegionCN() ? "CN" : "WW";
            }

            GlobalVariable.currentWebApiRegion = currentWebApiRegion;
            LogManager.Log("GlobalVariable.currentWebApiRegion = " + GlobalVariable.currentWebApiRegion, LogManager.LogLevel.Critical);
        }

        /// <summary>
        /// WPF windows need an STA thread. Giving the loading window its own thread and dispatcher
        /// keeps it drawing while the main UI thread is busy with startup. Dispatcher.Run blocks
        /// until that dispatcher shuts down, so End is logged only afterwards.
        /// </summary>
        private void CreateBlueLoadingWindowWithThread()
        {
            Thread blueLoadingWindowThread = new Thread(() =>
            {
                LogManager.Log("Start", LogManager.LogLevel.Critical);
                try
                {
                    GlobalVariable.blueLoadingWindow = new BlueLoadingWindow();
                    GlobalVariable.blueLoadingWindow.FlowDirection = GlobalVariable.currentFlowDirection;
                    GlobalVariable.blueLoadingWindow.Show();
                    Dispatcher.Run();
                }
                catch (Exception exc)
                {
                    LogManager.Log("Message = " + exc.Message + ", StackTrace = " + exc.StackTrace, LogManager.LogLevel.Exception);
                }
                LogManager.Log("End", LogManager.LogLevel.Critical);
            });

            blueLoadingWindowThread.SetApartmentState(ApartmentState.STA);
            blueLoadingWindowThread.Start();
        }

        private void InitMainWindowPositionAndCloseBlueLoadingWindow()
        {
            Task.Run(() =>
            {
                LogManager.Log("Start", LogManager.LogLevel.Critical);

                Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new Action(() =>
                    {
                        //show task bar
                        ShowInTaskbar = true;

                        //show window
                        Show();
                        // Called on the UI thread through the posted action; ShowInTaskbar is set
                        // first, so the window appears in the taskbar as it is shown.
                        Activate();

                        //close blue loading window
                        try
                        {
                            // The loading window belongs to its own thread, so it must be closed
                            // through its own dispatcher. Invoke makes the UI thread wait until
                            // CloseWindow has returned there.
                            GlobalVariable.blueLoadingWindow.Dispatcher.Invoke(() =>
                            {
                                GlobalVariable.blueLoadingWindow.CloseWindow();
                            });
                        }
                        catch (Exception exc)
                        {
                            LogManager.Log("Message = " + exc.Message + ", StackTrace = " + exc.StackTrace, LogManager.LogLevel.Exception);
                        }
                    })
                );

                // The pool task only posts the show step, so this total-time line can be logged
                // before the window is actually on screen.
                LogManager.Log(string.Format("===== Show the main frame, total time = {0} =====", DateTime.Now - System.Diagnostics.Process.GetCurrentProcess().StartTime), LogManager.LogLevel.Critical);            
            });

            // isRunBackgroundWorkFlow is false only after a tutorial loaded. In that case a DWORD
            // value of 2 is written under the given registry path on a pool thread, without
            // blocking the caller.
            if (!isRunBackgroundWorkFlow)
            {
                Task.Run(async () =>
                {
                    await WriteIsHelloRegistry("SOFTWARE\\BRIVERIA\\BRIVERIA System Control Interface\\BriveriaSoftwareManager\\isHello", 2, RegistryValueKind.DWord).ContinueWith((task) =>
                    {
                        return 2;
                    });
                });
            }
        }
        private void RegisterThemeStatus()
        {
            LogManager.Log("Start", LogManager.LogLevel.Critical);
            //Get theme status and modify TaldeNo UI
            try
            {
                object storedThemeStatus = Windows.Storage.ApplicationData.Current.LocalSettings.Values["ThemeStatus"];
                // A missing key and a stored DefaultWindowMode both mean the app follows the
                // Windows theme. Any other stored value is used as the theme and clears
                // isDefaultTheme. These casts need the stored value to be a boxed int.
                if (storedThemeStatus == null)
                {
                    isDefaultTheme = true;
                    themeStatus = (int)ThemeDetectManager.GetWindowsTheme();
                }
                else if ((int)storedThemeStatus == (int)DeviceTheme.DefaultWindowMode)
                {
                    isDefaultTheme = true;
                    themeStatus = (int)ThemeDetectManager.GetWindowsTheme();
                }
                else
                {
                    isDefaultTheme = false;
                    themeStatus = (int)storedThemeStatus;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
                // A failed read or cast falls back to the Windows theme, just as when nothing is
                // stored.
                isDefaultTheme = true;
                themeStatus = (int)ThemeDetectManager.GetWindowsTheme();
            }

            // Applied here, before the constructor calls ChangeTitleBarColor, which reads the same
            // themeStatus.
            ChangeUIWithTheme(themeStatus);

            //Register for theme chaged
            ThemeDetectManager themeDetectManager = new ThemeDetectManager();
            // From here on, changes of the Windows theme are reported to OnDefaultThemeChanged.
            themeDetectManager.ThemeChanged += OnDefaultThemeChanged;
            themeDetectManager.StartDetectThemeChanged();
            LogManager.Log("End", LogManager.LogLevel.Critical);
        }

        private void InitBIWithTask()
        {
            Task.Run(() =>
            {
                LogManager.Log("Start", LogManager.LogLevel.None);
                // The logger is created on a pool thread. GlobalVariable.BILogger therefore stays
                // null until this line runs, which is why MainWindow_Closing checks it before
                // closing.
                GlobalVariable.BILogger = new BIMain();
                GlobalVariable.BILogger.InitBIFunction();
                GlobalVariable.BILogger.SetBIServerByRegion(GlobalVariable.currentWebApiRegion);
                GlobalVariable.BILogger.SendUpdateEventToAppDeals += OnSendUpdateEvent;
                CheckActivation();
                LogManager.Log("End", LogManager.LogLevel.None);
            });
        }

        private void ChangeTitleBarColor()
        {
            //Write background color to System.
            WindowInteropHelper wih = new WindowInteropHelper(System.Windows.Window.GetWindow(this));
            IntPtr hWnd = wih.EnsureHandle();
            // Light gives white, 0xFFFFFF; any other theme value gives dark gray, 0x262626.
            int bgColor = themeStatus == (int)DeviceTheme.Light ? 0xFFFFFF : 0x262626;
            // When SetTitleBarColor returns false, the title bar is set from the theme value
            // instead, and the window is hidden and shown again.
            if (!WindowsApi.SetTitleBarColor(hWnd, bgColor))
            {
                WindowsApi.SetTitleBarWithTheme(hWnd, themeStatus);
                this.Hide(); this.Show();
            }
        }

        //(Hamburger Menu) Workaround for WindowState = Max to restore
        private void MainWindowName_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // At a width of 640 or less, the menu collapses to 56 and the closed state is saved,
            // so the next InitHamburgerMenuUIWithTask also starts closed. Widening the window
            // again does not reopen the menu.
            if (e.NewSize.Width <= 640)
            {
                WriteBI(104, "MAIN_SIDEMENU_COLLAPSE", 3, 501, 1, -1);
                MainHamburgerMenu.IsMenuExpand = false;
                (MainHamburgerMenu.FindResource("MenuCloseStoryboard") as Storyboard).Begin();
                VirtualMainHamburgerMenuGrid.Width = 56;
                HamburgerMenuItemHelper.SetIsHamburgerMenuOpen(MainHamburgerMenu.IsMenuExpand);
            }
        }
        /// <summary>
        /// This is async void: the constructor starts it and continues without waiting. Everything
        /// up to the first await runs inside the constructor, and exceptions are logged here
        /// because no caller can observe them.
        /// </summary>
        private async void InitMainPageAsync()
        {
            LogManager.Log("Start", LogManager.LogLevel.Critical);
            try
            {
                ShowLoadingPercentage(20);
                // The device status comes first, so jsonDeviceStatus is built before any plugin
                // group loads.
                await InitDeviceStatus();

                ShowLoadingPercentage(30);
                DateTime loadStartTime = DateTime.Now;
                LogManager.Log("Start load all dll", LogManager.LogLevel.Critical);                
                await LoadPreloadPlugin();
                ShowLoadingPercentage(40);                
                await LoadCommonPlugin();
                ShowLoadingPercentage(50);

                if (IsTutorialNeedsToShow())
                {
                    // A tutorial that loads turns the background work flow off for this run; if
                    // LoadTutorialPlugin returns false, the flow stays on.
                    isRunBackgroundWorkFlow = !await LoadTutorialPlugin();
                }
                else
                {
                    isRunBackgroundWorkFlow = true;
                }
                ShowLoadingPercentage(60);
                await LoadHamburgerMenuPlugins();
                TimeSpan loadTime = DateTime.Now - loadStartTime;
                LogManager.Log($"End load all dll, total time = {loadTime}", LogManager.LogLevel.Critical);
                ShowLoadingPercentage(70);
                await InitMainPageHamburgerMenuItemAsync();
                //Subscribed once the plugins listen and the first page shows: a toast click that started the app arrives as soon as this is subscribed.
                //A toast click arrives on a background thread; NotificationSwitchUIEvent moves to the UI thread itself.
                ToastNotificationManagerCompat.OnActivated += toastArgs => NotificationSwitchUIEvent(this, new NotificationEventArgs { InvokedArgs = toastArgs.Argument });
                ShowLoadingPercentage(100);
                //Init the main page and main window                
                InitMainWindowPositionAndCloseBlueLoadingWindow();
                RunPluginBackgroundInitial();

                // The update check runs after the window is shown. FinishRestart leads to the
                // restart prompt and TimeoutFail to the timeout prompt with asciUpdateVersion.
                // Each prompt sits between ShowLoadingPage(2) and ShowLoadingPage(0), and any
                // other state skips both.
                await CheckAsciUpdateFlow();               
                if (asciCheckUpdateState == UpdateManager.CheckUpdateStatus.FinishRestart)
                {
                    ShowLoadingPage(2, "", false);
                    AsciUpdateSuccessAskRestartFlow();
                    ShowLoadingPage(0, "", false);
                }
                else if (asciCheckUpdateState == UpdateManager.CheckUpdateStatus.TimeoutFail)
                {
                    ShowLoadingPage(2, "", false);
                    AsciUpdateTimeoutFlow(asciUpdateVersion);
                    ShowLoadingPage(0, "", false);
                }

                // Runs last, after any update prompt has been handled.
                if (isRunBackgroundWorkFlow)
                {
                    BackgroundWorkFlow();
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
            }
            LogManager.Log("End", LogManager.LogLevel.Critical);
        }

        private async Task InitDeviceStatus()
        {
            LogManager.Log("Start", LogManager.LogLevel.Critical);

            try
            {
                //Get whether BRIVERIA device or not
                configDeviceStatus = await DeviceManager.GetDeviceStatusAsync();

                //Init JsonDeviceStatus
                JObject jsonConfigArg = new JObject
                                {
                                    { "Command", "BriveriaDeviceStatus" },
                                    { "Version", "1.0.0.0" },
                                    { "Parameters", new JArray() }
                                };

                // S Mode devices are reported as "BRIVERIA2018" with SMode "1". All other devices send
                // their enum name with SMode "0".
                if (configDeviceStatus == DeviceManager.TaldeNoDeviceStatus.SMode)
                {
                    ((JArray)jsonConfigArg["Parameters"]).Add(new JObject
                                                                {
                                                                    { "Device", "BRIVERIA2018" },
                                                                    { "SMode", "1" }
                                                                });
                }
                else
                {
                    ((JArray)jsonConfigArg["Parameters"]).Add(new JObject
                                                                {
                                                                    { "Device", configDeviceStatus.ToString() },
                                                                    { "SMode", "0" }
                                                                });
                }

                jsonDeviceStatus = jsonConfigArg;
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
            }
            LogManager.Log("End", LogManager.LogLevel.Critical);
        }

        private async void CheckAdobeStatus()
        {
            LogManager.Log("Start", LogManager.LogLevel.Critical);
            string adobeStatusJSON = string.Empty;
            // A status checked less than a day ago is read from LocalSettings. Otherwise it is
            // fetched over HTTP and cached with the check time. When the reply is empty, the last
            // cached value is used instead, so a failed fetch still sends the previous status.
            if (IsCheckedAdobeStatus())
            {
                //Read from local setting
                try
                {
                    LogManager.Log("IsCheckedAdobeStatus == true, read from local setting.", LogManager.LogLevel.Critical);
                    object AdobeStatus = Windows.Storage.ApplicationData.Current.LocalSettings.Values["AdobeStatus"];
                    if (AdobeStatus != null)
                    {
                        adobeStatusJSON = (string)AdobeStatus;
                        LogManager.Log("AdobeStatus = " + adobeStatusJSON, LogManager.LogLevel.Critical);
                    }
                }
                catch (Exception exc)
                {
                    LogManager.Log("Message = " + exc.Message + ", StackTrace = " + exc.StackTrace, LogManager.LogLevel.Exception);
                }
            }
            else
            {
                //Read from Https

                adobeStatusJSON = await AdobeUtils.CheckAdobeQualificationByHttp(configDeviceStatus);
                if (!string.IsNullOrEmpty(adobeStatusJSON))
                {
                    //Store the date string to LocalSettings
                    try
                    {
                        // The check time is stored as a local DateTimeOffset, and
                        // IsCheckedAdobeStatus subtracts it from Now to decide whether to fetch
                        // again.
                        Windows.Storage.ApplicationData.Current.LocalSettings.Values["AdobeCheckDate"] = DateTimeOffset.Now;
                        LogManager.Log(string.Format("AdobeCheckDate = {0}", DateTimeOffset.UtcNow), LogManager.LogLevel.Critical);

                        Windows.Storage.ApplicationData.Current.LocalSettings.Values["AdobeStatus"] = adobeStatusJSON;
                        LogManager.Log("[Read from Https] AdobeStatus = " + adobeStatusJSON, LogManager.LogLevel.Critical);
                    }
                    catch (Exception exc)
                    {
                        LogManager.Log("Message = " + exc.Message + ", StackTrace = " + exc.StackTrace, LogManager.LogLevel.Exception);
                    }
                }
                else
                {
                    //Read from local setting
                    try
                    {
                        LogManager.Log("Can not get status from http, then read from local setting.", LogManager.LogLevel.Critical);
                        object AdobeStatus = Windows.Storage.ApplicationData.Current.LocalSettings.Values["AdobeStatus"];
                        if (AdobeStatus != null)
                        {
                            adobeStatusJSON = (string)AdobeStatus;
                            LogManager.Log("AdobeStatus = " + adobeStatusJSON, LogManager.LogLevel.Critical);
                        }
                    }
                    catch (Exception exc)
                    {
                        LogManager.Log("Message = " + exc.Message + ", StackTrace = " + exc.StackTrace, LogManager.LogLevel.Exception);
                    }
                }
            }

            // An empty status is not sent. When it is sent, every loaded plugin gets the same
            // BriveriaAdobeStatus command, and a failure in one plugin is logged without stopping the
            // rest.
            if (!string.IsNullOrEmpty(adobeStatusJSON))
            {
                //Send to plugins
                JObject jsonConfigArg = new JObject
                                {
                                    { "Command", "BriveriaAdobeStatus" },
                                    { "Version", "1.0.0.0" },
                                    { "Parameters", new JArray(){JObject.Parse(adobeStatusJSON) }}
                                };
                // Every plugin receives the same JObject instance, with mainWindowUUID (0) as the
                // first argument.
                foreach (var pluginInfo in pluginInfoDict)
                {
                    try
                    {
                        pluginInfo.Value.BriveriaPlugin.SetPluginData(mainWindowUUID, jsonConfigArg, null);
                    }
                    catch (Exception exc)
                    {
                        LogManager.Log("Message = " + exc.Message + ", StackTrace = " + exc.StackTrace, LogManager.LogLevel.Exception);
                    }
                }
            }

            LogManager.Log("End", LogManager.LogLevel.Critical);
        }

        private bool IsCheckedAdobeStatus()
        {
            //If the adobe status is checked, return true, else return false.

            bool isChecked = false;
            try
            {
                //Read local setting
                object AdobeCheckDate = Windows.Storage.ApplicationData.Current.LocalSettings.Values["AdobeCheckDate"];
                // Returns true only when a stored date exists and less than one day has passed.
                // For example, a check 20 hours ago gives TotalDays of about 0.83 and skips the
                // fetch, while 30 hours gives 1.25 and fetches. A missing date, or a failed read
                // or cast, returns false.
                if (AdobeCheckDate != null)
                {
                    DateTimeOffset checkDate = (DateTimeOffset)AdobeCheckDate;
                    TimeSpan Difference = DateTimeOffset.Now.Subtract(checkDate);
                    LogManager.Log("Last check date is " + checkDate.ToString() + " time span = " + Difference.ToString(), LogManager.LogLevel.Critical);
                    //DateDiff compare to one day.
                    if (Difference.TotalDays < 1)
                    {
                        LogManager.Log("time span is less then one day", LogManager.LogLevel.Critical);
                        isChecked = true;
                    }
                }
            }
            catch (Exception exc)
            {
                LogManager.Log("Message = " + exc.Message + ", StackTrace = " + exc.StackTrace, LogManager.LogLevel.Exception);
            }

            LogManager.Log(string.Format("IsCheckedAdobeStatus = {0}", isChecked), LogManager.LogLevel.Critical);
            return isChecked;
        }
    }
}
