/*
 * Holds process-wide state as public static fields that any code can read or overwrite at any
 * time. Folder values come from the common and local application data folders, plus fixed
 * subfolder and file-name fragments. Other fields hold the language, layout direction, web region
 * and plugin-init status. The theme section lists theme and style-file names, with two resource
 * lists for the light and dark themes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Windows.Storage;
using TaldeNo.MainPage.Elements;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;

namespace TaldeNo
{
    public class GlobalVariable
    {
        public static bool isFormalRelease = true;

        //Singleton
        public static BlueLoadingWindow blueLoadingWindow;
        public static string startupArg = string.Empty;        
        /// <summary>
        /// Both base folders are resolved once, when the class is first used, and are not refreshed
        /// afterwards.
        /// </summary>
        public static string programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        public static string localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// The subfolder and file-name fragments start with a backslash, so appending one to a base
        /// folder string already includes the separator, e.g. localAppDataPath + dataSubFolder.
        /// </summary>
        public static string dataSubFolder = @"\BRIVERIA\TaldeNo";
        public static string activationDataSubFolder = @"\BRIVERIA\BRIVERIA System Control Interface\BriveriaSystemDiagnosis";
        public static string iniFileName = @"\UWPValue.ini";
        public static string currentLanguageCode = string.Empty;            //Global variable for switch language in InitPlugin Run()call only
        public static FlowDirection currentFlowDirection = FlowDirection.LeftToRight;
        public static string currentWebApiRegion = string.Empty;          //Call this to get get which region currently is
        /// <summary>
        /// Starts false and stays false until some code assigns it.
        /// </summary>
        public static bool isInitPluginFinish = false;

        #region Theme related global variable
        /// <summary>
        /// Two names, in light-then-dark order.
        /// </summary>
        public static List<string> ThemeTypes = new List<string>()
        {
            "LightTheme",
            "DarkTheme"
        };

        /// <summary>
        /// Only file names are stored here, with no folder or theme part.
        /// </summary>
        public static List<string> StyleNames = new List<string>()
        {
            "Style_BackgroundColor.xaml",
            "Style_BackgroundPattern.xaml",
            "Style_CheckBox.xaml",
            "Style_CommonDialog.xaml",
            "Style_CSButton.xaml",
            "Style_CSToggleButton.xaml",
            "Style_CSToolTips.xaml",
            "Style_CustomCard.xaml",
            "Style_DatePicker.xaml",
            "Style_DropDownMenu.xaml",
            "Style_ExpandAllButton.xaml",
            "Style_Hyperlink.xaml",
            "Style_IconField.xaml",
            "Style_LoadingButton.xaml",
            "Style_LoadingView.xaml",
            "Style_PasswordField.xaml",
            "Style_ProgressBtnSolid.xaml",
            "Style_ProgressBar.xaml",
            "Style_QuickTips.xaml",
            "Style_RadioBtn.xaml",
            "Style_RadioBtnDB.xaml",
            "Style_ScrollBarDB.xaml",
            "Style_ScrollViewer.xaml",
            "Style_SearchBox.xaml",
            "Style_Slider.xaml",
            "Style_Tab.xaml",
            "Style_TextArea.xaml",
            "Style_TextBtnHollow.xaml",
            "Style_TextBtnSolid.xaml",
            "Style_TextBtnSolid2.xaml",
            "Style_TextBtnSolid3.xaml",
            "Style_TextField.xaml",
            "Style_ToggleBtn.xaml",
            "Style_WarningBar.xaml"
        };

        /// <summary>
        /// Both theme resource lists start empty.
        /// </summary>
        public static List<ResourceDictionary> LightThemeResources = new List<ResourceDictionary>();

        public static List<ResourceDictionary> DarkThemeResources = new List<ResourceDictionary>();

        #endregion

        /// <summary>
        /// Stays null until assigned, so any use must check for null first.
        /// </summary>
        public static BI.BIMain BILogger = null;
    }
}
