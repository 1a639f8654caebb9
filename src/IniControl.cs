using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace TaldeNo
{
    /// <summary>
    /// Thin wrapper over the Win32 profile functions; every call reopens the file at path, so no
    /// handle is held between calls.
    /// </summary>
    public class IniControl
    {
        public string path;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(string section, string key, int def, string filePath);

        /// <summary>
        /// Create/Read ini file
        /// </summary>
        /// <param name="iniPath">Path to save file</param>
        public IniControl(string iniPath)
        {
            // Needs at least one backslash, because the folder is cut at the last one; a path with
            // none makes LastIndexOf return -1 and Substring throw.
            path = iniPath;
            if (!File.Exists(path))
            {
                string dirPath = path.Substring(0, path.LastIndexOf("\\"));
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                // An empty file with a Unicode byte order mark is created first so that later
                // writes through the Unicode API store text as UTF-16 and non-ASCII values
                // survive.
                StreamWriter sw = new StreamWriter(path, false, Encoding.Unicode);
                sw.Close();
                LogManager.Log("Create Unicode file: " + path, LogManager.LogLevel.Critical);//create unicode file for write which language code
            }
        }

        /// <summary>
        /// IniWriteStringValue
        /// </summary>
        /// <param name="Section">Section name</param>
        /// <param name="Key">Key</param>
        /// <param name="Value">Value</param>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // Passing a null Value deletes the key, and a null Key deletes the whole section,
            // which is what CleanSection relies on.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// IniReadStringValue
        /// </summary>
        /// <param name="Section">Section name</param>
        /// <param name="Key">Key</param>
        /// <returns>string value</returns>
        public string IniReadStringValue(string Section, string Key)
        {
            // Values longer than 254 characters are cut short, since one slot is kept for the
            // terminating null.
            StringBuilder buffer = new StringBuilder(255);
            // A missing section, key or file gives an empty string, not an error.
            GetPrivateProfileString(Section, Key, "", buffer, 255, this.path);
            return buffer.ToString();
        }

        /// <summary>
        /// IniReadIntValue
        /// </summary>
        /// <param name="Section">Section name</param>
        /// <param name="Key">Key</param>
        /// <returns>int value</returns>
        public int IniReadIntValue(string Section, string Key)
        {
            // A missing key gives 0, so 0 cannot be told apart from "not set".
            return GetPrivateProfileInt(Section, Key, 0, this.path);
        }

        /// <summary>
        /// Clean specific section
        /// </summary>
        /// <param name="Section">Section name</param>
        /// <returns>bool</returns>
        public bool CleanSection(string Section)
        {
            // A null key removes the whole section and every key in it.
            if (WritePrivateProfileString(Section, null, null, this.path))
                return true;
            return false;
        }
    }
}
