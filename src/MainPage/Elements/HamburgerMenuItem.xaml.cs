/*
 * One side-menu entry: a button with an image, a label, an optional notification symbol and a set
 * of brushes for each state. It raises its own Click when the inner button is clicked. Each state
 * keeps its image and colors in separate properties. SetItemStatus copies the chosen set into the
 * displayed ItemImageSource, TextColor and ButtonColor, and also sets opacity, enabled state or
 * visibility. After every status change the accessible name is rebuilt from the label, with
 * translated suffixes added when the notification symbol is visible or the item is selected.
 * HamburgerMenu finds the inner button by the name HamburgerMenuItemButton to move focus to it.
 */
using System;
using System.Linq;


using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;

using TaldeNo.Managers;

namespace TaldeNo.MainPage.Elements
{
    /// <summary>
    /// HamburgerMenuItem.xaml 的互動邏輯
    /// </summary>
    public partial class HamburgerMenuItem : UserControl
    {
        /// <summary>
        /// Select and Hide change only part of the item's look, so the result of applying them
        /// depends on the state applied before.
        /// </summary>
        public enum ItemStatus
        {
            Normal,
            Disable,
            Select,
            Hide
        }

        #region Dependency Properties

        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register("ItemHeight", typeof(int), typeof(HamburgerMenuItem),
                new PropertyMetadata(42));
        public int ItemHeight
        {
            get { return (int)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        /// <summary>
        /// A plain CLR property, not a dependency property, so it cannot be the target of a XAML
        /// binding and raises no change notification.
        /// </summary>
        public int ItemID { get; set; }

        public static readonly DependencyProperty ImageWidthProperty =
        DependencyProperty.Register("ImageWidth", typeof(int), typeof(HamburgerMenuItem),
            new PropertyMetadata(48));
        public int ImageWidth
        {
            get { return (int)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public static readonly DependencyProperty ImageHeightProperty =
        DependencyProperty.Register("ImageHeight", typeof(int), typeof(HamburgerMenuItem),
            new PropertyMetadata(48));
        public int ImageHeight
        {
            get { return (int)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        /// <summary>
        /// The image actually shown. SetItemStatus replaces it with the Normal, Disable or Select
        /// image as it is at that moment. Changing one of those later has no effect until
        /// SetItemStatus runs again.
        /// </summary>
        public static readonly DependencyProperty ItemImageSourceProperty =
            DependencyProperty.Register("ItemImageSource", typeof(ImageSource), typeof(HamburgerMenuItem),
                new PropertyMetadata(null));
        public ImageSource ItemImageSource
        {
            get { return (ImageSource)GetValue(ItemImageSourceProperty); }
            set { SetValue(ItemImageSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemImageNormalSourceProperty =
            DependencyProperty.Register("ItemImageNormalSource", typeof(ImageSource), typeof(HamburgerMenuItem),
                new PropertyMetadata(null));
        public ImageSource ItemImageNormalSource
        {
            get { return (ImageSource)GetValue(ItemImageNormalSourceProperty); }
            set { SetValue(ItemImageNormalSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemImageDisableSourceProperty =
            DependencyProperty.Register("ItemImageDisableSource", typeof(ImageSource), typeof(HamburgerMenuItem),
                new PropertyMetadata(null));
        public ImageSource ItemImageDisableSource
        {
            get { return (ImageSource)GetValue(ItemImageDisableSourceProperty); }
            set { SetValue(ItemImageDisableSourceProperty, value); }
        }

        /// <summary>
        /// SetItemStatus never reads this image.
        /// </summary>
        public static readonly DependencyProperty ItemImageHoverSourceProperty =
            DependencyProperty.Register("ItemImageHoverSource", typeof(ImageSource), typeof(HamburgerMenuItem),
                new PropertyMetadata(null));
        public ImageSource ItemImageHoverSource
        {
            get { return (ImageSource)GetValue(ItemImageHoverSourceProperty); }
            set { SetValue(ItemImageHoverSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemImageSelectSourceProperty =
            DependencyProperty.Register("ItemImageSelectSource", typeof(ImageSource), typeof(HamburgerMenuItem),
                new PropertyMetadata(null));
        public ImageSource ItemImageSelectSource
        {
            get { return (ImageSource)GetValue(ItemImageSelectSourceProperty); }
            set { SetValue(ItemImageSelectSourceProperty, value); }
        }

        public static readonly DependencyProperty ImageFlowDirectionProperty =
        DependencyProperty.Register("ImageFlowDirection", typeof(FlowDirection), typeof(HamburgerMenuItem),
            new PropertyMetadata(FlowDirection.LeftToRight));
        public FlowDirection ImageFlowDirection
        {
            get { return (FlowDirection)GetValue(ImageFlowDirectionProperty); }
            set { SetValue(ImageFlowDirectionProperty, value); }
        }


        /// <summary>
        /// The label text. It is also the base of the accessible name, and HamburgerMenu compares
        /// it with a focused button's Content for its Down-key jump.
        /// </summary>
        public static readonly DependencyProperty TextContentProperty =
            DependencyProperty.Register("TextContent", typeof(string), typeof(HamburgerMenuItem),
                new PropertyMetadata(""));
        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }

        /// <summary>
        /// A computed value. UpdateItemTextContentAutomationPropertiesName overwrites it, so a
        /// value set directly is lost at the next status change.
        /// </summary>
        public static readonly DependencyProperty TextContentAutomationPropertiesNameProperty =
            DependencyProperty.Register("TextContentAutomationPropertiesName", typeof(string), typeof(HamburgerMenuItem),
                new PropertyMetadata(""));
        public string TextContentAutomationPropertiesName
        {
            get { return (string)GetValue(TextContentAutomationPropertiesNameProperty); }
            set { SetValue(TextContentAutomationPropertiesNameProperty, value); }
        }

        public static readonly DependencyProperty TextFontSizeProperty =
           DependencyProperty.Register("TextFontSize", typeof(int), typeof(HamburgerMenuItem),
               new PropertyMetadata(14));
        public int TextFontSize
        {
            get { return (int)GetValue(TextFontSizeProperty); }
            set { SetValue(TextFontSizeProperty, value); }
        }

        /// <summary>
        /// The text brush actually shown, taken by SetItemStatus from the Normal, Disable or Select
        /// color. Every text color defaults to black.
        /// </summary>
        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register("TextColor", typeof(SolidColorBrush), typeof(HamburgerMenuItem),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public SolidColorBrush TextColor
        {
            get { return (SolidColorBrush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public static readonly DependencyProperty TextNormalColorProperty =
            DependencyProperty.Register("TextNormalColor", typeof(SolidColorBrush), typeof(HamburgerMenuItem),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public SolidColorBrush TextNormalColor
        {
            get { return (SolidColorBrush)GetValue(TextNormalColorProperty); }
            set { SetValue(TextNormalColorProperty, value); }
        }

        public static readonly DependencyProperty TextDisableColorProperty =
            DependencyProperty.Register("TextDisableColor", typeof(SolidColorBrush), typeof(HamburgerMenuItem),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public SolidColorBrush TextDisableColor
        {
            get { return (SolidColorBrush)GetValue(TextDisableColorProperty); }
            set { SetValue(TextDisableColorProperty, value); }
        }

        public static readonly DependencyProperty TextHoverColorProperty =
            DependencyProperty.Register("TextHoverColor", typeof(SolidColorBrush), typeof(HamburgerMenuItem),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public SolidColorBrush TextHoverColor
        {
            get { return (SolidColorBrush)GetValue(TextHoverColorProperty); }
            set { SetValue(TextHoverColorProperty, value); }
        }

        public static readonly DependencyProperty TextSelectColorProperty =
            DependencyProperty.Register("TextSelectColor", typeof(SolidColorBrush), typeof(HamburgerMenuItem),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public SolidColorBrush TextSelectColor
        {
            get { return (SolidColorBrush)GetValue(TextSelectColorProperty); }
            set { SetValue(TextSelectColorProperty, value); }
        }

        public static readonly DependencyProperty TextVisibilityProperty =
        DependencyProperty.Register("TextVisibility", typeof(Visibility), typeof(HamburgerMenuItem),
            new PropertyMetadata(Visibility.Visible));
        public Visibility TextVisibility
        {
            get { return (Visibility)GetValue(TextVisibilityProperty); }
            set { SetValue(TextVisibilityProperty, value); }
        }

        /// <summary>
        /// The button brush actually shown, filled by SetItemStatus the same way as TextColor. The
        /// normal color defaults to Transparent, and the hover, disable and select colors default
        /// to black.
        /// </summary>
        public static readonly DependencyProperty ButtonColorProperty =
        DependencyProperty.Register("ButtonColor", typeof(SolidColorBrush), typeof(HamburgerMenuItem),
            new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
        public SolidColorBrush ButtonColor
        {
            get { return (SolidColorBrush)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }

        public static readonly DependencyProperty ButtonNormalColorProperty =
            DependencyProperty.Register("ButtonNormalColor", typeof(SolidColorBrush), typeof(HamburgerMenuItem),
                new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
        public SolidColorBrush ButtonNormalColor
        {
            get { return (SolidColorBrush)GetValue(ButtonNormalColorProperty); }
            set { SetValue(ButtonNormalColorProperty, value); }
        }

        /// <summary>
        /// Like the hover image, SetItemStatus never reads this brush.
        /// </summary>
        public static readonly DependencyProperty ButtonHoverColorProperty =
            DependencyProperty.Register("ButtonHoverColor", typeof(SolidColorBrush), typeof(HamburgerMenuItem),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public SolidColorBrush ButtonHoverColor
        {
            get { return (SolidColorBrush)GetValue(ButtonHoverColorProperty); }
            set { SetValue(ButtonHoverColorProperty, value); }
        }

        public static readonly DependencyProperty ButtonDisableColorProperty =
            DependencyProperty.Register("ButtonDisableColor", typeof(SolidColorBrush), typeof(HamburgerMenuItem),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public SolidColorBrush ButtonDisableColor
        {
            get { return (SolidColorBrush)GetValue(ButtonDisableColorProperty); }
            set { SetValue(ButtonDisableColorProperty, value); }
        }

        public static readonly DependencyProperty ButtonSelectColorProperty =
            DependencyProperty.Register("ButtonSelectColor", typeof(SolidColorBrush), typeof(HamburgerMenuItem),
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public SolidColorBrush ButtonSelectColor
        {
            get { return (SolidColorBrush)GetValue(ButtonSelectColorProperty); }
            set { SetValue(ButtonSelectColorProperty, value); }
        }

        /// <summary>
        /// Changing this alone does not rebuild the accessible name.
        /// UpdateItemTextContentAutomationPropertiesName or SetItemStatus has to run afterwards.
        /// </summary>
        public static readonly DependencyProperty NotificationSymbolVisibilityProperty =
            DependencyProperty.Register("NotificationSymbolVisibility", typeof(Visibility), typeof(HamburgerMenuItem),
            new PropertyMetadata(Visibility.Collapsed));
        public Visibility NotificationSymbolVisibility
        {
            get { return (Visibility)GetValue(NotificationSymbolVisibilityProperty); }
            set { SetValue(NotificationSymbolVisibilityProperty, value); }
        }

        #endregion


        #region Variable
        /// <summary>
        /// Holds the last status passed to SetItemStatus. It starts as Normal, though no Normal
        /// visuals are applied until SetItemStatus is first called.
        /// </summary>
        private ItemStatus itemStatus = ItemStatus.Normal;

        #endregion

        /// <summary>
        /// Raised with this item as sender and empty args, not the inner button, when the inner
        /// button is clicked.
        /// </summary>
        public event EventHandler Click;

        public HamburgerMenuItem()
        {
            InitializeComponent();

        }

        /// <summary>
        /// The status is stored first because the accessible-name update at the end reads it.
        /// </summary>
        public void SetItemStatus(ItemStatus status)
        {
            itemStatus = status;

            switch (status)
            {
                // Normal is the only case here that restores opacity, enabled state and
                // visibility, so it is the way back from Disable or Hide.
                case ItemStatus.Normal:
                    this.Opacity = 1.0f;
                    this.IsEnabled = true;
                    this.Visibility = Visibility.Visible;

                    this.ItemImageSource = this.ItemImageNormalSource;
                    this.TextColor = this.TextNormalColor;
                    this.ButtonColor = this.ButtonNormalColor;
                    break;

                // Visibility is left as it was, so an item hidden earlier stays collapsed while
                // being disabled.
                case ItemStatus.Disable:
                    this.Opacity = 0.6f;
                    this.IsEnabled = false;
                    this.ItemImageSource = this.ItemImageDisableSource;
                    this.TextColor = this.TextDisableColor;
                    this.ButtonColor = this.ButtonDisableColor;
                    break;

                // Only the image and colors change. After Disable the item stays disabled at 0.6
                // opacity, and after Hide it stays collapsed.
                case ItemStatus.Select:
                    this.ItemImageSource = this.ItemImageSelectSource;
                    this.TextColor = this.TextSelectColor;
                    this.ButtonColor = this.ButtonSelectColor;
                    break;

                // The image and colors keep the previous state's values, and they show again once
                // Normal makes the item visible.
                case ItemStatus.Hide:
                    this.Visibility = Visibility.Collapsed;
                    break;
            }
            // Runs for every status, including Hide, so the name matches the stored status.
            UpdateItemTextContentAutomationPropertiesName();
        }

        /// <summary>
        /// Returns the stored value, not one read back from Opacity or Visibility, so direct
        /// changes to those are not reflected.
        /// </summary>
        public ItemStatus GetItemStatus()
        {
            return itemStatus;
        }

        #region button
        /// <summary>
        /// The null check keeps a click with no subscribers from throwing.
        /// </summary>
        private void HamburgerMenuItemButton_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
        #endregion
        /// <summary>
        /// Public so callers can refresh the name after changing TextContent or the notification
        /// symbol, since neither change triggers this by itself.
        /// </summary>
        public void UpdateItemTextContentAutomationPropertiesName()
        {
            // Example: TextContent "Settings" with the symbol visible and the item selected gives
            // "Settings", a space and the translation of string15-45-02, then a space and the
            // translation of string0-40, in that order.
            string automationName = TextContent;
            if (this.NotificationSymbolVisibility == Visibility.Visible)
            {
                // DataContext must be a TranslationSource whenever a suffix is added, because with
                // any other DataContext the as-cast yields null and the call throws. When neither
                // suffix applies, DataContext is not read.
                automationName += " " + (this.DataContext as TranslationSource).GetOriginString("string15-45-02");
            }
            if (itemStatus == ItemStatus.Select)
            {
                automationName += " " + (this.DataContext as TranslationSource).GetOriginString("string0-40");
            }
            TextContentAutomationPropertiesName = automationName;
        }
    }
}
