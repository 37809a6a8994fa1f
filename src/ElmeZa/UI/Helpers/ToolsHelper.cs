using System;
using Microsoft.Win32;

namespace ElmeZa.UI.Helpers
{
    /// <summary>
    /// Reads and writes values under HKEY_CURRENT_USER; a value that is absent or cannot be read
    /// gives "" or 0.
    /// </summary>
    public static class ToolsHelper
    {
        public static string GetRegistryDataString(string subKey, string name)
        {
            try
            {
                using RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey);
                return key?.GetValue(name)?.ToString() ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static int GetRegistryDataInt(string subKey, string name)
        {
            return int.TryParse(GetRegistryDataString(subKey, name), out int value) ? value : 0;
        }

        /// <summary>
        /// Returns 0 when the value was written and -1 when it was not.
        /// </summary>
        public static int SetRegistryDataInt(string subKey, string name, int value)
        {
            try
            {
                using RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey);
                key.SetValue(name, value, RegistryValueKind.DWord);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
