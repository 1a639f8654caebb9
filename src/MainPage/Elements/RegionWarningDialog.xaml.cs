/*
 * Warns the user about the region they are entering, with wording chosen by the style passed to
 * the constructor. The Loaded handler fills in the message. Either button first stores
 * DoNotShowRegionWarningAgain as true in the app's local settings if the check box is ticked, then
 * closes the dialog with DialogResult true for OK or false for Cancel.
 */
using Windows.Storage;
using TaldeNo.Managers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TaldeNo.MainPage.Elements
{
    /// <summary>
    /// Interaction logic for RegionWarningDialog.xaml
    /// </summary>
    public partial class RegionWarningDialog : Window
    {
        public enum CustomWindowStyle
        {
            UserIntoWWWarning,
			UserIntoCNWarning,
        };

        /// <summary>
        /// Fixed by the constructor and read once, when the window loads.
        /// </summary>
        private CustomWindowStyle m_CustomWindowStyle;

        public RegionWarningDialog(CustomWindowStyle style)
        {
            InitializeComponent();
            m_CustomWindowStyle = style;
            this.DataContext = new TranslationSource(GlobalVariable.currentLanguageCode);
            this.FlowDirection = GlobalVariable.currentFlowDirection;
        }

        private void RegionWarningDialog_Loaded(object sender, RoutedEventArgs e)
        {
            TranslationSource vm = this.DataContext as TranslationSource;
            // The text contains the placeholder "<%TaldeNo%>". WW gets the literal product name
            // in its place, and every other style gets the text of key "string6-31-4".
            String ContentString = vm.GetOriginString("string0-31-1");

            if (m_CustomWindowStyle == CustomWindowStyle.UserIntoWWWarning)
            {
                ContentName.Text = ContentString.Replace("<%TaldeNo%>", "TaldeNo");
            }
            else
            {
                ContentName.Text = ContentString.Replace("<%TaldeNo%>", vm.GetOriginString("string6-31-4"));
            }
            OKBtn.Focus();
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate box counts as unchecked. Only true
            // is ever written, so leaving the box unchecked keeps any earlier saved value.
            if (DoNotShowCheckBox.IsChecked == true)
                ApplicationData.Current.LocalSettings.Values["DoNotShowRegionWarningAgain"] = true;
            this.DialogResult = true;
            this.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DoNotShowCheckBox.IsChecked == true)
                ApplicationData.Current.LocalSettings.Values["DoNotShowRegionWarningAgain"] = true;
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// This class never assigns it, so it stays Visible unless something else sets it.
        /// </summary>
        public Visibility CancelBtnVisibility
        {
            get { return (Visibility)GetValue(CancelBtnVisibilityProperty); }
            set { SetValue(CancelBtnVisibilityProperty, value); }
        }
        public static readonly DependencyProperty CancelBtnVisibilityProperty =
        DependencyProperty.Register("CancelBtnVisibility", typeof(Visibility), typeof(RegionWarningDialog), new PropertyMetadata(Visibility.Visible));
    }
}
