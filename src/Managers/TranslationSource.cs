/*
 * Supplies localized strings by key from the dictionary that LanguageManager returns, with a
 * placeholder replaced by the product name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace TaldeNo.Managers
{
    public class TranslationSource : INotifyPropertyChanged
    {
        private ResourceDictionary currentLangDict;

        /// <summary>
        /// The event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public TranslationSource()
        {
            this.currentLangDict = LanguageManager.GetResourceDictionary("en-US");
        }

        public TranslationSource(string languageCode)
        {
            this.currentLangDict = LanguageManager.GetResourceDictionary(languageCode);
        }

        /// <summary>
        /// Outside the WW region, the name comes from the entry string6-31-4. For ar-SA or he-IL it
        /// is wrapped in the U+200E and U+200F direction marks. A missing key yields null, and
        /// Replace then throws.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (GlobalVariable.currentWebApiRegion == "WW")
                {
                    return ((string)currentLangDict[key]).Replace("<%TaldeNo%>", "TaldeNo");
                }
                else
                {
                    string productName = (string)currentLangDict["string6-31-4"];
                    if (GlobalVariable.currentLanguageCode.Contains("ar-SA") || GlobalVariable.currentLanguageCode.Contains("he-IL"))
                        productName = "\u200E" + productName + "\u200F";

                    return ((string)currentLangDict[key]).Replace("<%TaldeNo%>", productName);
                }
            }
        }
        /// <summary>
        /// Returns the entry with the placeholder left in place.
        /// </summary>
        public string GetOriginString(string key)
        {
            return ((string)currentLangDict[key]);
        }
    }
}
