/*
 * Side menu control that toggles between expanded and collapsed, plays an open or close
 * storyboard, and records each toggle as a BI event and a log line. The open state is stored in
 * HamburgerMenuItemHelper and read back into IsMenuExpand when the control loads. SetThemeStatus
 * swaps the menu button's icon by theme. A Down-key handler moves focus from the last entry of one
 * item panel to the first entry of another once the list is scrolled to the bottom. The file also
 * holds a converter that picks one of two strings by a flag, and a TextBlock whose tooltip opens
 * only for text much wider than the block.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using BRIVERIAPluginInterface.CustomControls.CustomScrollViewer;
using System.Diagnostics;
using BRIVERIAPluginInterface;
using System.Windows.Input;

namespace TaldeNo.MainPage.Elements
{
    /// <summary>
    /// HamburgerMenu.xaml 的互動邏輯
    /// </summary>
    public partial class HamburgerMenu : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// The default is a vertical gradient from opaque white at the top to a pale blue-gray at
        /// the bottom. This one brush instance is the default for every HamburgerMenu that sets no
        /// brush of its own.
        /// </summary>
        public static readonly DependencyProperty MenuBackgroundProperty =
            DependencyProperty.Register("MenuBackground", typeof(LinearGradientBrush), typeof(HamburgerMenu),
            new PropertyMetadata(new LinearGradientBrush(Color.FromArgb(255, 255, 255, 255), Color.FromArgb(255, 223, 233, 243), new Point(0.5, 0), new Point(0.5, 1))));
        public LinearGradientBrush MenuBackground
        {
            get { return (LinearGradientBrush)GetValue(MenuBackgroundProperty); }
            set { SetValue(MenuBackgroundProperty, value); }
        }

        public static readonly DependencyProperty MenuWidthProperty =
            DependencyProperty.Register("MenuWidth", typeof(int), typeof(HamburgerMenu),
            new PropertyMetadata(200));
        public int MenuWidth
        {
            get { return (int)GetValue(MenuWidthProperty); }
            set { SetValue(MenuWidthProperty, value); }
        }

        public static readonly DependencyProperty MaxScrollHeightProperty =
        DependencyProperty.Register("MaxScrollHeight", typeof(double), typeof(HamburgerMenu),
            new PropertyMetadata(1000.0));
        public double MaxScrollHeight
        {
            get { return (double)GetValue(MaxScrollHeightProperty); }
            set { SetValue(MaxScrollHeightProperty, value); }
        }

        /// <summary>
        /// The false default lasts only until Loaded, which overwrites the flag from
        /// HamburgerMenuItemHelper.
        /// </summary>
        public static readonly DependencyProperty IsMenuExpandProperty =
            DependencyProperty.Register("IsMenuExpand", typeof(bool), typeof(HamburgerMenu),
            new PropertyMetadata(false));
        public bool IsMenuExpand
        {
            get { return (bool)GetValue(IsMenuExpandProperty); }
            set { SetValue(IsMenuExpandProperty, value); }
        }

        public static readonly DependencyProperty UserIconProperty =
            DependencyProperty.Register("UserIcon", typeof(ImageSource), typeof(HamburgerMenu),
                new PropertyMetadata(null));
        public ImageSource UserIcon
        {
            get { return (ImageSource)GetValue(UserIconProperty); }
            set { SetValue(UserIconProperty, value); }
        }

        public static readonly DependencyProperty UserNameProperty =
            DependencyProperty.Register("UserName", typeof(string), typeof(HamburgerMenu),
                new PropertyMetadata("Hello there!"));
        public string UserName
        {
            get { return (string)GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        public static readonly DependencyProperty GreetingProperty =
            DependencyProperty.Register("Greeting", typeof(string), typeof(HamburgerMenu),
                new PropertyMetadata(string.Empty));
        public string Greeting
        {
            get { return (string)GetValue(GreetingProperty); }
            set { SetValue(GreetingProperty, value); }
        }

        #endregion

        /// <summary>
        /// Raised after each toggle and after the new state has been saved, with the menu as sender
        /// and the button's own args passed on.
        /// </summary>
        public event EventHandler MenuButtonClick;

        public HamburgerMenu()
        {
            InitializeComponent();


        }

        private void ucHamburgerMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the flag is restored here; neither storyboard is started.
            IsMenuExpand = HamburgerMenuItemHelper.GetIsHamburgerMenuOpen();
        }

        /// <summary>
        /// Sets the current, normal and hover images to one picture, so hovering does not change
        /// the icon. Light gets the _n image; any other value, including an unknown one, gets the
        /// _p image.
        /// </summary>
        public void SetThemeStatus(int theme)
        {
            if (theme == (int)Managers.DeviceTheme.Light)
            {
                this.MenuButton.ItemImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/MainPageIcons/briveria_ico_hamburger_n.png"));
                this.MenuButton.ItemImageNormalSource = new BitmapImage(new Uri("pack://application:,,,/Images/MainPageIcons/briveria_ico_hamburger_n.png"));
                this.MenuButton.ItemImageHoverSource = new BitmapImage(new Uri("pack://application:,,,/Images/MainPageIcons/briveria_ico_hamburger_n.png"));
            }
            else
            {
                this.MenuButton.ItemImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/MainPageIcons/briveria_ico_hamburger_p.png"));
                this.MenuButton.ItemImageNormalSource = new BitmapImage(new Uri("pack://application:,,,/Images/MainPageIcons/briveria_ico_hamburger_p.png"));
                this.MenuButton.ItemImageHoverSource = new BitmapImage(new Uri("pack://application:,,,/Images/MainPageIcons/briveria_ico_hamburger_p.png"));
            }
        }

        #region button

        /// <summary>
        /// The BI category and the storyboard follow the state being left: an expanded menu logs
        /// MAIN_SIDEMENU_COLLAPSE and plays MenuCloseStoryboard, and a collapsed one logs
        /// MAIN_SIDEMENU_EXTEND and plays MenuOpenStoryboard.
        /// </summary>
        private void MenuButton_Click(object sender, EventArgs e)
        {
            if (IsMenuExpand == true)
            {
                WriteBI(104, "MAIN_SIDEMENU_COLLAPSE", 3, 501, 1);
                IsMenuExpand = false;
                Storyboard storyboard = this.FindResource("MenuCloseStoryboard") as Storyboard;
                storyboard.Begin();
            }
            else
            {
                WriteBI(104, "MAIN_SIDEMENU_EXTEND", 3, 501, 1);
                IsMenuExpand = true;
                Storyboard storyboard = this.FindResource("MenuOpenStoryboard") as Storyboard;
                storyboard.Begin();
            }

            // Saved after the flip, so the next Loaded restores the state the user left.
            HamburgerMenuItemHelper.SetIsHamburgerMenuOpen(IsMenuExpand);
            MenuButtonClick?.Invoke(this, e);

        }

        #endregion

        /// <summary>
        /// Write BI event
        /// </summary>
        /// <param name="subject">Action Subject</param>
        /// <param name="category">Action Event Category</param>
        /// <param name="action">Action</param>
        /// <param name="page">Action Event Page</param>
        /// <param name="count">Action Event Count</param>
        private void WriteBI(int subject, string category, int action, int page, uint count = 1)
        {
            // The send runs on the thread pool and is not awaited, so this method returns at once.
            // The log line below is written whether or not the send succeeds, and a failure inside
            // the task does not reach this caller.
            Task.Run(async () => await GlobalVariable.BILogger.BISendEvent(subject, category, action, page, count, -1));
            LogManager.Log($"Write BI, subject = {subject}, category = {category}, action = {action}, page = {page}, count = {count}",
                LogManager.LogLevel.Critical);
        }

        /// <summary>
        /// The Preview event runs before the scroll viewer's own key handling, which is why marking
        /// it handled below can replace the normal Down behaviour.
        /// </summary>
        private void HamburgerMenuScrollViewer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                // Assumes the handler is attached to a CustomScrollViewer; any other sender gives
                // null here.
                BRIVERIAPluginInterface.CustomControls.CustomScrollViewer.CustomScrollViewer scrollViewer = sender as BRIVERIAPluginInterface.CustomControls.CustomScrollViewer.CustomScrollViewer;
                // Any focused element other than a Button with Content gives null, which matches
                // no entry.
                string buttonText = (e.OriginalSource as Button)?.Content?.ToString();

                // The match is on display text, so two entries with the same text in that section
                // would both trigger the jump. An empty second section has no last entry to
                // jump from.
                if (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight && this.HamburgerMenuIndex1StackPanel.Children.Count > 0 && buttonText == ((HamburgerMenuItem)this.HamburgerMenuIndex1StackPanel.Children[this.HamburgerMenuIndex1StackPanel.Children.Count - 1]).TextContent)
                {
                    // The bottom test is an exact comparison. When the content fits without
                    // scrolling, VerticalOffset and ScrollableHeight are both 0, so the jump
                    // happens with no scrolling at all. The second panel needs at least one entry
                    // whose template has a Button named HamburgerMenuItemButton.
                    Button firstItemButton = (Button)((HamburgerMenuItem)this.HamburgerMenuIndex2StackPanel.Children[0]).FindName("HamburgerMenuItemButton");
                    firstItemButton.Focus();
                    // Stops the scroll viewer from acting on the same key press.
                    e.Handled = true;
                }

            }
        }
    }

    /// <summary>
    /// With three values it returns values[0] when values[2] is true and values[1] otherwise. With
    /// four values it puts values[0] and a space before the same choice, made by values[3] between
    /// values[1] and values[2].
    /// </summary>
    public class HamburgerMenuConverter : IMultiValueConverter
    {
        /// <summary>
        /// Any other count, or a failed cast such as a null or non-bool flag, leaves the empty
        /// string; the exception is only logged.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = "";

            try
            {
                if (values.Length == 3)
                {
                    string textConst = (string)values[0];
                    string textChange = (string)values[1];
                    str = (bool)values[2] ? textConst : textChange;
                }
                else if (values.Length == 4)
                {
                    string textFront = (string)values[0];
                    string textConst = (string)values[1];
                    string textChange = (string)values[2];
                    // For example, "Menu", "Close", "Open" and false give "Menu Open".
                    str = (bool)values[3] ? textFront + " " + textConst : textFront + " " + textChange;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log($"Message = {ex.Message}, StackTrace = {ex.StackTrace}", LogManager.LogLevel.Exception);
            }

            return str;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }

    /// <summary>
    /// If TextTrimming is None, the tooltip opens as usual. Otherwise the tooltip opens only when
    /// the text is much wider than the block.
    /// </summary>
    public class GreetingToolTipTextBlock : TextBlock
    {
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            if (this.TextTrimming != TextTrimming.None)
            {
                // Handled cancels the tooltip, so it is cancelled exactly when IsTextTrimmed
                // returns false.
                e.Handled = !IsTextTrimmed();
            }
        }

        private bool IsTextTrimmed()
        {
            // Measures the whole Text on one line, using the block's font settings and the DPI
            // scale of its display.
            var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            var formatText = new FormattedText(
                this.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                this.FlowDirection,
                typeface,
                this.FontSize,
                this.Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // The threshold is a ratio of three. Text 650 wide in an ActualWidth of 200 gives 3.25
            // and shows the tooltip; 500 wide gives 2.5 and hides it.
            return (formatText.Width / this.ActualWidth) > 3.0;
        }
    }
}
