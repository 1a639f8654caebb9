/*
 * A loading window whose position, size and state are bound two-way to the saved settings, and
 * which are saved again when it closes. Callers switch its content between a plain message and a
 * percentage value. Closing it before plugin initialization finishes ends the whole process.
 */
namespace TaldeNo
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using TaldeNo.Managers;
    using TaldeNo.Properties;

    /// <summary>
    /// BlueLoadingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class BlueLoadingWindow : Window
    {
        public BlueLoadingWindow()
        {
            InitializeComponent();
            // Binds the window's text to translations for the current language code.
            DataContext = new TranslationSource(GlobalVariable.currentLanguageCode);
        }

        /// <summary>
        /// Closes the window and then shuts down the Dispatcher that owns it, which stops the
        /// message loop of every window on that thread.
        /// </summary>
        public void CloseWindow()
        {
            Close();
            Dispatcher.InvokeShutdown();
        }

        public void ShowLoadingText(string text)
        {
            // The plain message and the percentage panel are never visible together; each setter
            // hides the other one.
            this.LoadingPercentageSP.Visibility = Visibility.Collapsed;
            this.LoadingText.Visibility = Visibility.Visible;
            this.LoadingText.Text = text;
        }

        public void ShowLoadingPercentageText(string text)
        {
            this.LoadingText.Visibility = Visibility.Collapsed;
            this.LoadingPercentageSP.Visibility = Visibility.Visible;
            // The leading space separates the value from the label before it; "42" is shown as "
            // 42".
            this.LoadingPercentageText.Text = " " + text;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the saved state is Minimized, Left, Top, Width and Height stay unbound, so
                // the saved bounds are neither applied nor overwritten while minimized.
                if (Settings.Default.WindowState != WindowState.Minimized)
                {
                    this.SetBinding(LeftProperty, new Binding { Source = Settings.Default, Path = new PropertyPath("Left"), Mode = BindingMode.TwoWay });
                    this.SetBinding(TopProperty, new Binding { Source = Settings.Default, Path = new PropertyPath("Top"), Mode = BindingMode.TwoWay });
                    this.SetBinding(WidthProperty, new Binding { Source = Settings.Default, Path = new PropertyPath("Width"), Mode = BindingMode.TwoWay });
                    this.SetBinding(HeightProperty, new Binding { Source = Settings.Default, Path = new PropertyPath("Height"), Mode = BindingMode.TwoWay });
                }

                // Bound in every case, so minimizing, maximizing and restoring write back to
                // Settings and are saved when the window closes.
                this.SetBinding(WindowStateProperty, new Binding { Source = Settings.Default, Path = new PropertyPath("WindowState"), Mode = BindingMode.TwoWay });
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                LogManager.Log("Message = " + ex.Message + ", StackTrace = " + ex.StackTrace, LogManager.LogLevel.Exception);
            }

            // Closing before plugin initialization has finished exits the whole process with code
            // 0, not just this window.
            if (!GlobalVariable.isInitPluginFinish)
            {
                System.Environment.Exit(0);
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            try
            {
                // Only one of Restore and Maximize is visible at a time, matching the current
                // state; a maximized window also gets an 8-pixel border.
                if (this.WindowState == WindowState.Maximized)
                {
                    this.MainWindowBorder.BorderThickness = new Thickness(8);
                    this.RestoreButton.Visibility = Visibility.Visible;
                    this.MaximizeButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.MainWindowBorder.BorderThickness = new Thickness(0);
                    this.RestoreButton.Visibility = Visibility.Collapsed;
                    this.MaximizeButton.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex.Message);
            }
        }

        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Every window command bound to this handler can always run.
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Minimize(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void CommandBinding_Executed_Maximize(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void CommandBinding_Executed_Restore(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }
        private void CommandBinding_Executed_Close(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
    }
}
