/*
 * Shows one of eight update prompts in a dialog. The caller picks a style with
 * SetCustomWindowStyle, and the Loaded handler then reads it to fill the title, message and button
 * texts from the TranslationSource made in the constructor, set the Cancel button's visibility and
 * focus a button. The style must therefore be set before the window loads; if it never is, the
 * field keeps its default, UwpForceUpdate. OK closes with DialogResult true and Cancel with false,
 * so the caller learns the choice from ShowDialog's return value.
 */
using TaldeNo.Managers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace TaldeNo.MainPage.Elements
{
    /// <summary>
    /// Interaction logic for ForceUpdateWindow.xaml
    /// </summary>
    public partial class ForceUpdateWindow : Window
    {
        /// <summary>
        /// The member order fixes the enum values, and the first member, UwpForceUpdate, is what an
        /// unset style field holds.
        /// </summary>
        public enum CustomWindowStyle
        {
            UwpForceUpdate,
            UwpForceUpdateFirstSilent,
            UwpForceUpdateRetry,
            UwpForceUpdateFail,
            AsciUpdateNotify,
            AsciUpdateSuccess,                    
            AsciUpdateFail,
            AsciUpdateWarning,
        };

        /// <summary>
        /// Read only by the Loaded handler, so a change after the window has loaded does not alter
        /// what it shows.
        /// </summary>
        private CustomWindowStyle customWindowStyle;

        public ForceUpdateWindow()
        {
            InitializeComponent();
            // Each window gets its own TranslationSource for the language code current at
            // construction; the Loaded handler looks up every text in it.
            this.DataContext = new TranslationSource(GlobalVariable.currentLanguageCode);
            this.FlowDirection = GlobalVariable.currentFlowDirection;
        }

        /// <summary>
        /// Takes effect only if called before Loaded fires, for example between construction and
        /// ShowDialog.
        /// </summary>
        public void SetCustomWindowStyle(CustomWindowStyle style)
        {
            customWindowStyle = style;
        }

        public Visibility CancelBtnVisibility
        {
            get { return (Visibility)GetValue(CancelBtnVisibilityProperty); }
            set { SetValue(CancelBtnVisibilityProperty, value); }
        }
        /// <summary>
        /// Defaults to Visible. Three styles collapse it, and the other five set it to Visible
        /// explicitly.
        /// </summary>
        public static readonly DependencyProperty CancelBtnVisibilityProperty =
        DependencyProperty.Register("CancelBtnVisibility", typeof(Visibility), typeof(ForceUpdateWindow), new PropertyMetadata(Visibility.Visible));

        private void ForceUpdateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Relies on DataContext still holding the TranslationSource from the constructor;
            // anything else leaves vm null.
            TranslationSource vm = this.DataContext as TranslationSource;

            // Each case sets the title, the button labels and matching automation names, so screen
            // readers announce the same text the buttons show. Styles that collapse Cancel leave
            // its label unchanged.
            switch (customWindowStyle)
            {
                case CustomWindowStyle.UwpForceUpdate:
                    // Only the OK button is offered in this style.
                    CancelBtnVisibility = Visibility.Collapsed;
                    TitleName.Text = vm["string1-43"];
                    // The message is two translated entries on separate lines.
                    ContentName.Text = vm["string8-1"] + "\n" + vm["string8-1-3"];
                    OKBtn.Content = vm["string5-4"];
                    AutomationProperties.SetName(OKBtn, vm["string5-4"]);
                    OKBtn.Focus();
                    break;
                case CustomWindowStyle.UwpForceUpdateFirstSilent:
                    CancelBtnVisibility = Visibility.Visible;
                    TitleName.Text = vm["string1-43"];
                    ContentName.Text = vm["string8-1"] + "\n" + vm["string8-1-3"];
                    CancelBtn.Content = vm["string19-88-6"];
                    OKBtn.Content = vm["string3-18-2"];
                    AutomationProperties.SetName(CancelBtn, vm["string19-88-6"]);
                    AutomationProperties.SetName(OKBtn, vm["string3-18-2"]);
                    OKBtn.Focus();
                    break;
                case CustomWindowStyle.UwpForceUpdateRetry:
                    CancelBtnVisibility = Visibility.Visible;
                    TitleName.Text = vm["string1-43"];
                    ContentName.Text = vm["string3-45"];
                    CancelBtn.Content = vm["string0-18"];
                    OKBtn.Content = vm["string15-28-12"];
                    AutomationProperties.SetName(CancelBtn, vm["string0-18"]);
                    AutomationProperties.SetName(OKBtn, vm["string15-28-12"]);
                    OKBtn.Focus();
                    break;

                case CustomWindowStyle.UwpForceUpdateFail:
                    CancelBtnVisibility = Visibility.Visible;
                    TitleName.Text = vm["string3-3-3-2"];
                    ContentName.Text = vm["string0-12"];
                    CancelBtn.Content = vm["string7-14-1"];
                    OKBtn.Content = vm["string0-12-1"];
                    AutomationProperties.SetName(CancelBtn, vm["string7-14-1"]);
                    AutomationProperties.SetName(OKBtn, vm["string0-12-1"]);
                    OKBtn.Focus();
                    break;

                case CustomWindowStyle.AsciUpdateSuccess:
                    CancelBtnVisibility = Visibility.Collapsed;
                    TitleName.Text = vm["string1-43"];
                    ContentName.Text = vm["string3-2-2"];
                    OKBtn.Content = vm["string5-34-1"];
                    AutomationProperties.SetName(OKBtn, vm["string5-34-1"]);
                    OKBtn.Focus();
                    break;

                case CustomWindowStyle.AsciUpdateNotify:
                    CancelBtnVisibility = Visibility.Collapsed;
                    TitleName.Text = vm["string1-43"];
                    ContentName.Text = vm["string8-1-1"];
                    OKBtn.Content = vm["string5-34-1"];
                    AutomationProperties.SetName(OKBtn, vm["string5-34-1"]);
                    OKBtn.Focus();
                    break;
                case CustomWindowStyle.AsciUpdateFail:
                    CancelBtnVisibility = Visibility.Visible;
                    TitleName.Text = vm["string1-43"];
                    ContentName.Text = vm["string0-10"];
                    CancelBtn.Content = vm["string5-34-1"];
                    OKBtn.Content = vm["string15-27-6"];
                    AutomationProperties.SetName(CancelBtn, vm["string5-34-1"]);
                    AutomationProperties.SetName(OKBtn, vm["string15-27-6"]);                    
                    // AsciUpdateFail is the one style that focuses Cancel rather than OK, so
                    // keyboard activation lands on Cancel first.
                    CancelBtn.Focus();
                    break;
                case CustomWindowStyle.AsciUpdateWarning:
                    CancelBtnVisibility = Visibility.Visible;
                    TitleName.Text = vm["string1-43"];                   
                    CancelBtn.Content = vm["string7-14-1"];
                    OKBtn.Content = vm["string5-4"];
                    AutomationProperties.SetName(CancelBtn, vm["string7-14-1"]);
                    AutomationProperties.SetName(OKBtn, vm["string5-4"]);
                    OKBtn.Focus();
                    break;

            }
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog, and
            // the value becomes ShowDialog's return value.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // False here lets callers tell a Cancel click apart from OK.
            this.DialogResult = false;
            this.Close();
        }
    }
}
