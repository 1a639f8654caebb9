/*
 * Handles application startup as a single-instance gate built on a named mutex. The first instance
 * sets up startup profiling, reads its launch flag, loads theme dictionaries and creates
 * MainWindow. A later instance finds the running window by title through Win32 calls, brings it
 * forward, passes a URI launch argument to it as a WM_COPYDATA message, and then shuts down. Both
 * the app-domain and dispatcher unhandled-exception handlers log the exception and an error code
 * through LogManager; only the dispatcher one marks the exception handled.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using TaldeNo.Helpers;
using TaldeNo.Properties;
using Windows.Services.Store;

namespace TaldeNo
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        // FindWindow
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        // IsIconic
        // 如果視窗縮到最小（Minimize）的時候，IsIconic回傳值=1。如果不是，則回傳值=0。
        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        // ShowWindow
        [DllImport("user32.dll")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);
        /// <summary>
        /// Win32 ShowWindow command that restores a minimized window to its earlier size and
        /// position.
        /// </summary>
        private const int SW_RESTORE = 9;

        // SetWindowPos
        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        /// <summary>
        /// Special insert-after handles for SetWindowPos: -1 places the window above all
        /// non-topmost windows and -2 takes it back out of the topmost group.
        /// </summary>
        private const int HWND_TOPMOST = -1;
        private const int HWND_NOTOPMOST = -2;
        /// <summary>
        /// SetWindowPos flags that keep the current position and size, so only the z-order changes
        /// and the zero X, Y, cx and cy arguments are ignored.
        /// </summary>
        private const uint SWP_NOMOVE = 2;
        private const uint SWP_NOSIZE = 1;

        // SendMessageTimeout
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SendMessageTimeout(
            IntPtr hWnd,
            int Msg,
            int wParam,
            ref COPYDATASTRUCT lParam,
            uint fuFlags,
            uint uTimeout,
            out IntPtr lpdwResult
        );
        /// <summary>
        /// Message id for WM_COPYDATA, which carries a COPYDATASTRUCT to another process's window.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        private const int SMTO_ABORTIFHUNG = 0x0002;
        private const int SMTO_BLOCK = 0x0001;
        private const int SMTO_NORMAL = 0x0000;
        private const int SMTO_NOTIMEOUTIFNOTHUNG = 0x0008;
        private const int SMTO_ERRORONEXIT = 0x00000020;
        /// <summary>
        /// Sent in wParam of WM_COPYDATA so the receiving window can tell this request is a URI
        /// launch.
        /// </summary>
        private const int LaunchByURI = 7001;

        /// <summary>
        /// Field order follows the Win32 COPYDATASTRUCT layout, so the struct can be passed by ref
        /// to SendMessageTimeout.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;                          // 傳遞的值
            public int cbData;                             // 字串長度
            /// <summary>
            /// Marshaled as a null-terminated ANSI string, so cbData has to count its bytes plus
            /// the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)] public string lpData; // 字串
        }

        /// <summary>
        /// Created with initiallyOwned true; only the instance that creates the mutex owns it, and
        /// later launches see createNewMutex set to false.
        /// </summary>
        private Mutex instanceMutex;

        /// <summary>
        /// Apply the app's implicit styles to Window, UserControl and Page types. An implicit style
        /// keyed by a base type does not reach derived classes such as MainWindow, so it is set as
        /// the default style metadata. FindResource throws if a style is missing.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Set Window style
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata
            {
                DefaultValue = FindResource(typeof(Window))
            });

            // Set usercontrol style
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(UserControl), new FrameworkPropertyMetadata
            {
                DefaultValue = FindResource(typeof(UserControl))
            });

            // Set page style
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Page), new FrameworkPropertyMetadata
            {
                DefaultValue = FindResource(typeof(Page))
            });

            // Binding event to show control's focus border
            EventManager.RegisterClassHandler(typeof(Control), Keyboard.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler((s, _) =>
            {
                // Class handler runs for every Control that gets keyboard focus, anywhere in the
                // app.
                if (s is Control control)
                {
                    Style replaceFocusVisualStyle = TryFindResource("CommonFocusStyle") as Style;
                    if (control.FocusVisualStyle != replaceFocusVisualStyle)
                    {
                        // A resource reference, not a fixed value, so the focus style follows
                        // later changes to the resource dictionaries.
                        control.SetResourceReference(FrameworkElement.FocusVisualStyleProperty, "CommonFocusStyle");
                    }
                }
            }));

            // Binding event to show linkButton's focus border
            EventManager.RegisterClassHandler(typeof(Hyperlink), Keyboard.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler((s, _) =>
            {
                if (s is Hyperlink hyperlink)
                {
                    Style replaceFocusVisualStyle = TryFindResource("CommonFocusStyle") as Style;
                    if (hyperlink.FocusVisualStyle != replaceFocusVisualStyle)
                    {
                        hyperlink.SetResourceReference(FrameworkContentElement.FocusVisualStyleProperty, "CommonFocusStyle");
                    }
                }
            }));

            // Registered before the instance check, so failures in the rest of startup are logged
            // as well.
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledExceptionEventHandler;

            // Only the first command-line argument is kept; with no arguments the value is empty.
            GlobalVariable.startupArg = e.Args.Length == 0 ? string.Empty : e.Args[0];

            LogManager.Log("####################################################################################################", LogManager.LogLevel.Critical);
            LogManager.Log("GlobalVariable.startupArg = " + GlobalVariable.startupArg, LogManager.LogLevel.Critical);
            // The mutex name is machine-wide, so createNewMutex is false whenever another process
            // already holds it.
            instanceMutex = new Mutex(true, "TaldeNoWin32", out bool createNewMutex);
            if (!createNewMutex)
            {
                IntPtr taldeNoHandle = this.FindTaldeNoWindow();
                // TaldeNo 程式已啟動過
                if (taldeNoHandle != IntPtr.Zero)
                {
                    // TaldeNo 視窗最小化
                    if (IsIconic(taldeNoHandle))
                    {
                        ShowWindow(taldeNoHandle, SW_RESTORE);
                    }
                    else
                    {
                        // TaldeNo 視窗關閉後重啟，如果沒有下面這兩行，TaldeNo 可能會被置放在另一個 Window 底下，導致使用者看不到 TaldeNo 視窗
                        SetWindowPos(taldeNoHandle, new IntPtr(HWND_TOPMOST), 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
                        // 50 ms pause between setting topmost and clearing it.
                        Thread.Sleep(50);
                        SetWindowPos(taldeNoHandle, new IntPtr(HWND_NOTOPMOST), 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
                    }

                    // Forward the launch URI to the running instance only when the argument
                    // contains the URI scheme prefix.
                    if (GlobalVariable.startupArg != string.Empty && GlobalVariable.startupArg.IndexOf("briveria-support:") != -1)
                    {
                        SendMessageTimeoutEx(taldeNoHandle, LaunchByURI, GlobalVariable.startupArg);
                    }

                    // This instance did not create the mutex, so it drops the reference and exits.
                    instanceMutex = null;
                    Current.Shutdown();
                }
                else
                {
                    // 找不到 TaldeNo 的視窗，可能是例外狀況，把現存的 process 刪除後，再繼續執行，以免「TaldeNo 停止運作」沒治好
                    Process currProcess = Process.GetCurrentProcess();
                    // Skips the current process so only other processes with that name are killed.
                    foreach (Process aProcess in Process.GetProcessesByName("SellaTra"))
                    {
                        if (aProcess.Id != currProcess.Id)
                        {
                            aProcess.Kill();
                        }
                    }

                    // This path carries on as a first launch, but without BoostStartup.
                    this.InitialGlobalFlag();
                    new MainWindow();
                }
            }
            else
            {
                // Profiling is set up before the flags and windows are created, so the startup
                // profile can cover their JIT work.
                this.BoostStartup();
                this.InitialGlobalFlag();

                // 啟動後的初始動作移動到 MainWindow 的 Window_Loaded
                new MainWindow();
            }
        }

        private void CurrentDomain_UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject is cast without a check; the log lines below read Message and
            // StackTrace from it.
            Exception ex = (Exception)args.ExceptionObject;
            LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
            LogManager.Log($"Runtime terminating: {args.IsTerminating}", LogManager.LogLevel.Exception);

            var errorCode = ErrorHandler.ErrorCode.Main_UnhandledException_01;
            // Logs the enum name and its numeric value in hex, for example
            // [Main_UnhandledException_01][0x...], at ErrorCode level, which LogManager writes to
            // the separate error-code file.
            LogManager.Log($"[{errorCode}][0x{errorCode:x}]", LogManager.LogLevel.ErrorCode);
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            LogManager.Log("Message = " + args.Exception.Message + ", StackTrace = " + args.Exception.StackTrace, LogManager.LogLevel.Exception);

            var errorCode = ErrorHandler.ErrorCode.Main_UnhandledException_02;
            LogManager.Log($"[{errorCode}][0x{errorCode:x}]", LogManager.LogLevel.ErrorCode);
            // Marking the exception handled keeps the dispatcher running, so the app continues
            // after a UI-thread exception.
            args.Handled = true;
        }

        private void InitialGlobalFlag()
        {
            // Applies only to an exact match of this URI. When a full-screen overlay is active,
            // the saved window state becomes Minimized, and BlueLoadingWindow applies that state
            // through its binding.
            if (GlobalVariable.startupArg == "briveria-support://SellaTra/OneHourLaunch")
            {
                (string name, int isOverlay) = FullScreenDetectionHelper.IsWallpaperOverLay(WindowsApi.GetDesktopWindow());

                LogManager.Log($"isOverlay = {isOverlay}", LogManager.LogLevel.Critical);
                LogManager.Log("name = " + name, LogManager.LogLevel.Critical);

                if (isOverlay == (int)Enums.FullScreenType.Activate)
                {
                    Settings.Default.WindowState = WindowState.Minimized;
                }

                // The argument is cleared, so a later InitialGlobalFlag call does not repeat the
                // full-screen check.
                GlobalVariable.startupArg = string.Empty;
            }

            LoadDefaultResourceDictionary();
        }

        /// <summary>
        /// For each theme type, first adds every plugin-library style and then the app's own theme
        /// file to a list. Any theme type other than "LightTheme" goes to the dark list. Each call
        /// adds new dictionaries, so calling it twice duplicates the entries.
        /// </summary>
        public static void LoadDefaultResourceDictionary()
        {
            foreach (string themeType in GlobalVariable.ThemeTypes)
            {
                // Load Plugin Lib Style
                foreach (string styleName in GlobalVariable.StyleNames)
                {
                    ResourceDictionary style = new ResourceDictionary();
                    // Example: themeType "DarkTheme" and style "X.xaml" give
                    // .../Styles/DarkTheme/X.xaml inside the plugin assembly.
                    style.Source = new Uri(string.Format("pack://application:,,,/BRIVERIAPluginInterface;component/Styles/{0}/{1}", themeType, styleName));
                    if (themeType == "LightTheme")
                    {
                        GlobalVariable.LightThemeResources.Add(style);
                    }
                    else
                    {
                        GlobalVariable.DarkThemeResources.Add(style);
                    }
                }

                // Load TaldeNo Style
                ResourceDictionary resource = new ResourceDictionary();
                // The app's own theme file is named after the theme type, for example
                // Resources/Style/LightTheme.xaml.
                resource.Source = new Uri(string.Format("pack://application:,,,/SellaTra;component/Resources/Style/{0}.xaml", themeType));
                if (themeType == "LightTheme")
                {
                    GlobalVariable.LightThemeResources.Add(resource);
                }
                else
                {
                    GlobalVariable.DarkThemeResources.Add(resource);
                }
            }
        }

        /// <summary>
        /// Turns on multicore JIT profiling, which records JIT activity in Startup.Profile under
        /// the data folder. Later starts use that file to compile methods ahead of time on
        /// background threads. The folder must exist first, and any failure is logged without
        /// stopping startup.
        /// </summary>
        private void BoostStartup()
        {
            string folderPath = GlobalVariable.programDataPath + GlobalVariable.dataSubFolder;
            try
            {
                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }

                System.Runtime.ProfileOptimization.SetProfileRoot(folderPath);
                System.Runtime.ProfileOptimization.StartProfile("Startup.Profile");
            }
            catch (Exception ex)
            {
                LogManager.Log(ex.Message, LogManager.LogLevel.Exception);
            }
        }

        /// <summary>
        /// Tries the two known window titles in order, passing a null class so any window class
        /// matches. Returns the first non-zero handle, or IntPtr.Zero when neither title is found.
        /// </summary>
        private IntPtr FindTaldeNoWindow()
        {
            IntPtr taldeNoHandle = IntPtr.Zero;

            string[] taldeNoWindowNames = new string[] { "TaldeNo", "华硕管家（TaldeNo）" };
            foreach (string winName in taldeNoWindowNames)
            {
                taldeNoHandle = FindWindow(null, winName);
                if (taldeNoHandle != IntPtr.Zero)
                {
                    break;
                }
            }

            return taldeNoHandle;
        }

        /// <summary>
        /// Sends the string with WM_COPYDATA and waits up to 1000 ms. The reply result is
        /// discarded. A non-zero last Win32 error is logged at level None, so it reaches only the
        /// trace output.
        /// </summary>
        private static void SendMessageTimeoutEx(IntPtr targetHandle, int functionId, string data, int id = 0)
        {
            int cbSize = Encoding.Default.GetBytes(data).Length;

            COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)id;        // 給自訂資料用的值
            cds.lpData = data;              // 要傳送的字串內容
            // Adds one byte for the null terminator that ANSI marshaling appends. For example,
            // "abc" is 3 bytes, so cbData is 4.
            cds.cbData = cbSize + 1;        // 要傳送字串的長度
            SendMessageTimeout(targetHandle, WM_COPYDATA, functionId, ref cds, SMTO_NORMAL, 1000, out _);

            int lastError = Marshal.GetLastWin32Error();
            if (lastError != 0)
            {
                LogManager.Log("SendMessageTimeoutEX Error : " + lastError.ToString());
            }
        }
    }
}
