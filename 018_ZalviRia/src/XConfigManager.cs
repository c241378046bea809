using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using ZalviRia.ServiceContracts;

namespace ZalviRia
{

    /// <summary>
    /// Manager of .Net Configuration elements
    /// </summary>
    public class XConfigManager : IConfigManager
    {
        /// <summary>
        /// Implements the Microsoft internal API to read the INI files.
        /// </summary>
        /// <param name="section">The section to be retrieved.</param>
        /// <param name="key">The key to retrieve the value of.</param>
        /// <param name="def">The default value.</param>
        /// <param name="retVal">The return value.</param>
        /// <param name="size">The size of <paramref name="retVal"/>.</param>
        /// <param name="filePath">The file path to read from.</param>
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Implements the Microsoft internal API to write the INI files.
        /// </summary>
        /// <param name="section">The section to be written to.</param>
        /// <param name="key">The key to be written to.</param>
        /// <param name="value">The value to write the key to.</param>
        /// <param name="filePath">The path to the INI file.</param>
        [DllImport("kernel32", SetLastError = true)]
        static extern int WritePrivateProfileString(string section, string key, string value, string filePath);

        /// <summary>
        /// Gets the collection of application settings in an entire assembly.
        /// </summary>
        /// <value>
        /// The application settings.
        /// </value>
        public Dictionary<string, string> AppSettings
        {
            get
            {
                // A new dictionary is built on every get, so edits to it never reach the
                // configuration.
                Dictionary<string, string> settings = new Dictionary<string, string>();
                foreach (string key in System.Configuration.ConfigurationManager.AppSettings.AllKeys)
                {
                    // AllKeys holds each key once, so Add cannot hit a duplicate key here.
                    settings.Add(key, System.Configuration.ConfigurationManager.AppSettings[key]);
                }
                return settings;
            }
        }

        /// <summary>
        /// Gets the sections and their keys in a nested dictionary.
        /// </summary>
        /// <value>
        /// The sections.
        /// </value>
        public Dictionary<string, Dictionary<string, string>> Sections
        {
            get
            {
                // Always null; callers must handle a null result.
                return null;
            }
        }

        /// <summary>
        /// Retrieve a value of the requested key from a profile INI file.
        /// </summary>
        /// <param name="section">The section name.</param>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="filePath">The file path of the INI file.</param>
        public string GetProfileValue(string section, string key, string defaultValue, string filePath)
        {
            // Relative paths resolve against the application base directory. If filePath is
            // rooted, Path.Combine returns it unchanged.
            filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath);
            StringBuilder sb = new StringBuilder(2048);
            // The return value is ignored. A missing file, section or key yields defaultValue, and
            // values longer than 2047 characters come back truncated to fit the 2048-character
            // buffer.
            GetPrivateProfileString(section, key, defaultValue, sb, 2048, filePath);
            return sb.ToString();
        }

        /// <summary>
        /// Write a value of the requested key to a profile INI file.
        /// </summary>
        /// <param name="section">The section name.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="filePath">The file path of the INI file.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public void WriteProfileValue(string section, string key, string value, string filePath)
        {
            // Relative paths resolve against the application base directory, as in
            // GetProfileValue; a rooted filePath is used as is.
            filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath);
            if (WritePrivateProfileString(section, key, value, filePath) == 0)
            {
                // A zero return means the write failed. SetLastError on the import makes the Win32
                // error code available, and its text becomes the exception message.
                throw new ArgumentException(new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message);
            }
        }
    }
}
