/*
 * Creates and restyles hamburger menu items, and stores whether the menu is open under the local
 * settings key IsHamburgerMenuOpen. CreateHamburgerMenuItem makes a blank item and hands it to
 * UpdateHamburgerMenuItem, which picks the light or dark palette by theme number. That call goes
 * on to UpdateHamburgerMenuItemContent with a 24x24 image and a 14-point font.
 * UpdateHamburgerMenuItemContent needs JSON whose Command is "GetIcon" and loads four icon files
 * through SetImageSourceByPath before it changes the item. Any failure along the way returns
 * false, which makes creation return null.
 */
using TaldeNo.MainPage.Elements;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Windows.Storage;

namespace TaldeNo
{
    internal class HamburgerMenuItemHelper
    {
        /// <summary>
        /// Returns true when the key has no stored value or reading or casting it throws, e.g. a
        /// non-bool stored value is caught and falls through to true.
        /// </summary>
        public static bool GetIsHamburgerMenuOpen()
        {
            try
            {
                var value = ApplicationData.Current.LocalSettings.Values[@"IsHamburgerMenuOpen"];
                if (value != null)
                {
                    bool isOpen = (bool)value;
                    LogManager.Log("GetIsHamburgerMenuOpen = " + isOpen.ToString(), LogManager.LogLevel.Critical);
                    return isOpen;
                }
            }
            catch (Exception e)
            {
                LogManager.Log(e.Message, LogManager.LogLevel.Exception);
            }
            return true;
        }

        /// <summary>
        /// Errors are logged and swallowed, so the caller cannot tell whether the value was saved.
        /// </summary>
        public static void SetIsHamburgerMenuOpen(bool isOpen)
        {
            try
            {
                ApplicationData.Current.LocalSettings.Values["IsHamburgerMenuOpen"] = isOpen;
                LogManager.Log("SetIsHamburgerMenuOpen = " + isOpen.ToString(), LogManager.LogLevel.None);
            }
            catch (Exception ex)
            {
                LogManager.Log(ex.Message, LogManager.LogLevel.Exception);
            }
        }

        /// <summary>
        /// Returns null for a theme number that is neither Light nor Dark, or for icon JSON that is
        /// bad; the click handler is attached only when the update succeeds.
        /// </summary>
        public static HamburgerMenuItem CreateHamburgerMenuItem(
            int theme,
            int pluginID,
            string pluginName,
            JObject jsonIconPath,
            EventHandler clickEventHandler
            )
        {
            HamburgerMenuItem createdHamburgerMenuItem = new HamburgerMenuItem();

            if (!UpdateHamburgerMenuItem(
                createdHamburgerMenuItem, 
                theme,
                pluginID,
                pluginName,
                jsonIconPath,
                clickEventHandler
                ))
            {
                return null;
            }

            return createdHamburgerMenuItem;
        }

        /// <summary>
        /// Any other theme value returns false without touching the item; with the default null
        /// handler an existing item is restyled without adding another click handler.
        /// </summary>
        public static bool UpdateHamburgerMenuItem(
            HamburgerMenuItem hamburgerMenuItem,
            int theme,
            int pluginID,
            string pluginName,
            JObject jsonIconPath,
            EventHandler clickEventHandler = null
            )
        {
            if (theme == (int)Managers.DeviceTheme.Light)
            {
                return UpdateLightThemeHamburgerMenuItem(
                    hamburgerMenuItem,
                    pluginID,
                    pluginName,
                    jsonIconPath,
                    clickEventHandler
                    );
            }
            else if(theme == (int)Managers.DeviceTheme.Dark)
            {
                return UpdateDarkThemeHamburgerMenuItem(
                    hamburgerMenuItem,
                    pluginID,
                    pluginName,
                    jsonIconPath,
                    clickEventHandler
                    );
            }

            return false;
        }

        /// <summary>
        /// The light palette uses dark text (38,38,38) for normal and hover and light text
        /// (245,245,245) on the blue selected background (0,108,225).
        /// </summary>
        public static bool UpdateLightThemeHamburgerMenuItem(
            HamburgerMenuItem hamburgerMenuItem,
            int pluginID,
            string pluginName,
            JObject jsonIconPath,
            EventHandler clickEventHandler
            )
        {
            return UpdateHamburgerMenuItemContent(
                hamburgerMenuItem,
                pluginID,
                pluginName,
                24,
                24,
                jsonIconPath,
                14,
                new SolidColorBrush(Color.FromArgb(255, 38, 38, 38)),   //ButtonTextNormal
                new SolidColorBrush(Colors.Gray),   //ButtonTextDisable
                new SolidColorBrush(Color.FromArgb(255, 38, 38, 38)),   //ButtonTextHover
                new SolidColorBrush(Color.FromArgb(255, 245, 245, 245)),   //ButtonTextSelect
                new SolidColorBrush(Colors.Transparent), //ButtonNormalColor
                new SolidColorBrush(Colors.Transparent), //ButtonDisableColor
                new SolidColorBrush(Color.FromArgb(255, 0, 108, 225)),  //ButtonSelectColor
                HamburgerMenuItem.ItemStatus.Normal,
                clickEventHandler
                );
        }

        /// <summary>
        /// The dark palette differs from the light one only in its normal and hover text, which are
        /// light (245,245,245) instead of dark.
        /// </summary>
        public static bool UpdateDarkThemeHamburgerMenuItem(
            HamburgerMenuItem hamburgerMenuItem,
            int pluginID,
            string pluginName,
            JObject jsonIconPath,
            EventHandler clickEventHandler
            )
        {
            return UpdateHamburgerMenuItemContent(
                hamburgerMenuItem,
                pluginID,
                pluginName,
                24,
                24,
                jsonIconPath,
                14,
                new SolidColorBrush(Color.FromArgb(255, 245, 245, 245)),   //ButtonTextNormal
                new SolidColorBrush(Colors.Gray),   //ButtonTextDisable
                new SolidColorBrush(Color.FromArgb(255, 245, 245, 245)),   //ButtonTextHover
                new SolidColorBrush(Color.FromArgb(255, 245, 245, 245)),   //ButtonTextSelect
                new SolidColorBrush(Colors.Transparent), //ButtonNormalColor
                new SolidColorBrush(Colors.Transparent), //ButtonDisableColor
                new SolidColorBrush(Color.FromArgb(255, 0, 108, 225)),  //ButtonSelectColor
                HamburgerMenuItem.ItemStatus.Normal,
                clickEventHandler
                );
        }

        /// <summary>
        /// All four icons are read before any property is written, so a JSON error returns false
        /// and leaves the item exactly as it was.
        /// </summary>
        public static bool UpdateHamburgerMenuItemContent(
            HamburgerMenuItem hamburgerMenuItem,
            int ItemID,
            string TextContent,
            int ImageWidth,
            int ImageHeight,
            JObject jsonIconPath,
            int TextFontSize,
            SolidColorBrush TextNormalColor,
            SolidColorBrush TextDisableColor,
            SolidColorBrush TextHoverColor,
            SolidColorBrush TextSelectColor,
            SolidColorBrush ButtonNormalColor,
            SolidColorBrush ButtonDisableColor,
            SolidColorBrush ButtonSelectColor,
            HamburgerMenuItem.ItemStatus itemStatus,
            EventHandler clickEventHandler
            )
        {
            ImageSource tmpImageNormalSource = null;
            ImageSource tmpImageDisableSource = null;
            ImageSource tmpImageHoverSource = null;
            ImageSource tmpImageSelectSource = null;

            try
            {
                // A null jsonIconPath throws here and is caught as false; a missing Command reads
                // as null and also returns false.
                if ((string)jsonIconPath["Command"] != "GetIcon") 
                {
                    return false;
                }

                // Paths come from the first element of the Parameters array; a missing path sends
                // null to SetImageSourceByPath, which logs the error and leaves that image null,
                // yet the update still succeeds.
                SetImageSourceByPath(ref tmpImageNormalSource, (string)jsonIconPath["Parameters"][0]["ImageNormalPath"]);
                SetImageSourceByPath(ref tmpImageDisableSource, (string)jsonIconPath["Parameters"][0]["ImageDisablePath"]);
                SetImageSourceByPath(ref tmpImageHoverSource, (string)jsonIconPath["Parameters"][0]["ImageHoverPath"]);
                SetImageSourceByPath(ref tmpImageSelectSource, (string)jsonIconPath["Parameters"][0]["ImageSelectPath"]);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }

            //ItemID
            hamburgerMenuItem.ItemID = ItemID;

            //Image
            hamburgerMenuItem.ImageWidth = ImageWidth;
            hamburgerMenuItem.ImageHeight = ImageHeight;
            hamburgerMenuItem.ItemImageNormalSource = tmpImageNormalSource;
            hamburgerMenuItem.ItemImageDisableSource = tmpImageDisableSource;
            hamburgerMenuItem.ItemImageHoverSource = tmpImageHoverSource;
            hamburgerMenuItem.ItemImageSelectSource = tmpImageSelectSource;

            //TextBlock
            hamburgerMenuItem.TextContent = TextContent;

            //ButtonAutomation
            hamburgerMenuItem.TextContentAutomationPropertiesName = TextContent;

            //TextColor
            hamburgerMenuItem.TextFontSize = TextFontSize;
            hamburgerMenuItem.TextNormalColor = TextNormalColor;
            hamburgerMenuItem.TextDisableColor = TextDisableColor;
            hamburgerMenuItem.TextHoverColor = TextHoverColor;
            hamburgerMenuItem.TextSelectColor = TextSelectColor;

            //ButtonColor
            hamburgerMenuItem.ButtonNormalColor = ButtonNormalColor;
            hamburgerMenuItem.ButtonDisableColor = ButtonDisableColor;
            // The hover background is not taken from a parameter; it is a dynamic resource
            // reference, so it follows whatever value the key
            // Style_HamburgerMenuButtonHoverBGColor currently resolves to.
            hamburgerMenuItem.SetResourceReference(HamburgerMenuItem.ButtonHoverColorProperty, @"Style_HamburgerMenuButtonHoverBGColor");
            hamburgerMenuItem.ButtonSelectColor = ButtonSelectColor;

            // Runs after every colour and image is assigned, so the status is applied with the
            // full set of brushes in place.
            hamburgerMenuItem.SetItemStatus(itemStatus);

            // Click uses +=, so each call with a non-null handler adds it again, and one click
            // then runs it once per call.
            if (clickEventHandler != null) 
            {
                hamburgerMenuItem.Click += clickEventHandler;
            }

            return true;
        }

        /// <summary>
        /// Expects exactly eight hex digits, AARRGGBB, after '#' is removed, e.g. "#FF0066E1" gives
        /// a=255, r=0, g=102, b=225; a six-digit "#RRGGBB" makes Substring(6,2) throw, and nothing
        /// here catches that or a FormatException.
        /// </summary>
        public static SolidColorBrush GetSolidColorBrush(string hex)
        {
            hex = hex.Replace("#", string.Empty);
            byte a = (byte)(Convert.ToUInt32(hex.Substring(0, 2), 16));
            byte r = (byte)(Convert.ToUInt32(hex.Substring(2, 2), 16));
            byte g = (byte)(Convert.ToUInt32(hex.Substring(4, 2), 16));
            byte b = (byte)(Convert.ToUInt32(hex.Substring(6, 2), 16));
            return new SolidColorBrush(Color.FromArgb(a, r, g, b));
        }

        public static void SetImageSourceByPath(ref ImageSource imageSource, string imagePath)
        {
            try
            {
                using (FileStream fileStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read))
                {
                    BitmapImage bitmapImage = new BitmapImage();

                    bitmapImage.BeginInit();
                    // OnLoad makes EndInit decode the whole file right away, so the bitmap stays
                    // usable after the using block disposes the stream.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = fileStream;
                    bitmapImage.EndInit();

                    imageSource = bitmapImage;
                }
            }
            catch (Exception e)
            {
                // On any failure (null or missing path, unreadable image) the error is logged and
                // imageSource keeps its prior value.
                LogManager.Log(e.Message, LogManager.LogLevel.Exception);
            }
        }
    }
}
