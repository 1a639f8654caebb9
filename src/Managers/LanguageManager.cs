/*
 * Maps a language code to a WPF ResourceDictionary that points at one of the app's localized
 * string files. Only the part after the first comma is matched. Any code without its own case,
 * including a known code written in a different letter case, gets the English file.
 */
using System;
using System.Windows;

namespace TaldeNo.Managers

{
    public class LanguageManager
    {
        /// <summary>
        /// languageCode must not be null, because IndexOf is called on it first. Example:
        /// "en-US,fr-FR" becomes "fr-FR", but a comma at index 0 is not stripped, so ",fr-FR" falls
        /// through to the default case.
        /// </summary>
        public static ResourceDictionary GetResourceDictionary(string languageCode)
        {
            int commaIndex = languageCode.IndexOf(",");

            if (commaIndex > 0)
            {
                languageCode = languageCode.Substring(commaIndex + 1);
            }

            // Every branch, the default included, sets Source, so the returned dictionary always
            // refers to a language file.
            var dict = new ResourceDictionary();

            // Matching is exact and case-sensitive. "de-DE" loads German, while "de-de" or a bare
            // "de" loads the English default.
            switch (languageCode)
            {
                // TranslationSource adds direction marks around the product name when the current
                // language code contains ar-SA or he-IL, which pairs with the Arabic and Hebrew
                // files selected here.
                case "ar-SA":
                    // The pack URIs refer to resource files built into the application under
                    // Resources/Language.
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Arabic.xaml");
                    LogManager.Log("SetLanguageDictionary: Arabic", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "cs-CZ":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Czech.xaml");
                    LogManager.Log("SetLanguageDictionary: Czech", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "da-DK":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Danish.xaml");
                    LogManager.Log("SetLanguageDictionary: Danish", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "de-DE":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.German.xaml");
                    LogManager.Log("SetLanguageDictionary: German", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "el-GR":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Greek.xaml");
                    LogManager.Log("SetLanguageDictionary: Greek", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                // en-US and the default case load the same EditedEnglish file, so unknown codes
                // show US English text.
                case "en-US":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.EditedEnglish.xaml");
                    LogManager.Log("SetLanguageDictionary: English", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "es-ES":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Spanish.xaml");
                    LogManager.Log("SetLanguageDictionary: Spanish", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "fi-FI":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Finnish.xaml");
                    LogManager.Log("SetLanguageDictionary: Finnish", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "fr-FR":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.French.xaml");
                    LogManager.Log("SetLanguageDictionary: French", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "hu-HU":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Hungarian.xaml");
                    LogManager.Log("SetLanguageDictionary: Hungarian", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "id-ID":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Indonesian.xaml");
                    LogManager.Log("SetLanguageDictionary: Indonesian", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "it-IT":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Italian.xaml");
                    LogManager.Log("SetLanguageDictionary: Italian", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                // he-IL is out of alphabetical order, which has no effect, because each string
                // label in the switch is matched exactly.
                case "he-IL":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Hebrew.xaml");
                    LogManager.Log("SetLanguageDictionary: Hebrew", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "ja-JP":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Japanese.xaml");
                    LogManager.Log("SetLanguageDictionary: Japanese", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "ko-KR":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Korean.xaml");
                    LogManager.Log("SetLanguageDictionary: Korean", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "nl-NL":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Dutch.xaml");
                    LogManager.Log("SetLanguageDictionary: Dutch", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                // Norwegian is matched only as nb-NO. Any other Norwegian code falls to English.
                case "nb-NO":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Norwegian.xaml");
                    LogManager.Log("SetLanguageDictionary: Norwegian", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "pl-PL":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Polish.xaml");
                    LogManager.Log("SetLanguageDictionary: Polish", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                // Portuguese has two separate files, one for pt-BR and one for pt-PT. A bare pt
                // code gets English.
                case "pt-BR":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.PortugueseBrazilian.xaml");
                    LogManager.Log("SetLanguageDictionary: Portuguese-BR", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "pt-PT":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.PortugueseEurope.xaml");
                    LogManager.Log("SetLanguageDictionary: Portuguese", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "ro-RO":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Romanian.xaml");
                    LogManager.Log("SetLanguageDictionary: Romanian", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "ru-RU":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Russian.xaml");
                    LogManager.Log("SetLanguageDictionary: Russian", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "sk-SK":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Slovak.xaml");
                    LogManager.Log("SetLanguageDictionary: Slovak", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "sv-SE":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Swedish.xaml");
                    LogManager.Log("SetLanguageDictionary: Swedish", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "th-TH":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Thai.xaml");
                    LogManager.Log("SetLanguageDictionary: Thai", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "tr-TR":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Turkish.xaml");
                    LogManager.Log("SetLanguageDictionary: Turkish", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "uk-UA":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Ukrainian.xaml");
                    LogManager.Log("SetLanguageDictionary: Ukrainian", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "vi-VN":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.Vietnamese.xaml");
                    LogManager.Log("SetLanguageDictionary: Vietnanmese", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                // Chinese is split by script: zh-CN loads Simplified and zh-TW loads Traditional.
                // Other Chinese region codes fall to the English default.
                case "zh-CN":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.SimplifiedChinese.xaml");
                    LogManager.Log("SetLanguageDictionary: SimplifiedChinese", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                case "zh-TW":
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.TraditionalChinese.xaml");
                    LogManager.Log("SetLanguageDictionary: TraditionalChinese", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
                // Every language log in this method uses LogLevel.None, unlike the Critical level
                // used by the device and settings code.
                default:
                    dict.Source = new Uri("pack://application:,,,/Resources/Language/StringResources.EditedEnglish.xaml");
                    LogManager.Log("SetLanguageDictionary: default", LogManager.LogLevel.None, "GetResourceDictionary");
                    break;
            }
            // A new dictionary is built on each call, so each TranslationSource holds its own
            // instance.
            return dict;
        }
    }
}
