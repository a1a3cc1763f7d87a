/*
 * Reads the Windows build number from the registry, and reads or writes integer and string values
 * under HKEY_CURRENT_USER. Each static method stands on its own. The setter creates a missing
 * subkey. The getters return -1 or an empty string when a key or value is absent.
 */
using Microsoft.Win32;
using System;

namespace Helper
{
    static class Tools
    {
        /// <summary>
        /// The result depends only on CurrentBuildNumber: a build of 22000 or higher gives true,
        /// e.g. 22631 gives true and 19045 false. An empty or non-numeric value makes
        /// Convert.ToInt32 throw, and the catch turns that into false.
        /// </summary>
        public static bool IsWin11OrAbove()
        {
            const string regTableStr = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            string productName = Registry.GetValue(regTableStr, @"productName", "").ToString();
            string releaseId = Registry.GetValue(regTableStr, @"ReleaseId", "").ToString();
            string osVersion = Environment.OSVersion.Version.ToString();
            bool is64Bit = Environment.Is64BitOperatingSystem;
            string CurrentBuildNumber = Registry.GetValue(regTableStr, @"CurrentBuildNumber", "").ToString();
            string UBR = Registry.GetValue(regTableStr, @"UBR", "").ToString();
            try
            {
                if (Convert.ToInt32(CurrentBuildNumber) >= 22000)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }

        }


        /// <summary>
        /// Opens the subkey read-only under HKEY_CURRENT_USER and converts whatever is stored with
        /// Convert.ToInt32, so a numeric string value also parses. A missing key or value yields
        /// -1.
        /// </summary>
        public static int GetRegistryDataInt(string lpSubKey, string lpValueName)
        {
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(lpSubKey);
            if (regKey != null)
            {
                object regData = regKey.GetValue(lpValueName);
                if (regData == null)
                {
                    return -1;
                }
                return Convert.ToInt32(regData);
            }
            return -1;
        }

        /// <summary>
        /// Tries to open the existing subkey as writable, falling back to CreateSubKey, and writes
        /// the value as a DWORD either way. Returns 0 on success and -1 only when CreateSubKey
        /// gives null.
        /// </summary>
        public static int SetRegistryDataInt(string lpSubKey, string lpValueName, object data)
        {
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(lpSubKey, true);
            if (regKey != null)
            {
                regKey.SetValue(lpValueName, data, RegistryValueKind.DWord);
            }
            else
            {
                regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(lpSubKey, true);
                if (regKey != null)
                {
                    regKey.SetValue(lpValueName, data, RegistryValueKind.DWord);
                }
                else
                {
                    return -1;
                }
            }

            return 0;

        }

        /// <summary>
        /// Uses the same lookup as GetRegistryDataInt but returns the value's ToString(), with an
        /// empty string for a missing key or value.
        /// </summary>
        public static string GetRegistryDataString(string lpSubKey, string lpValueName)
        {
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(lpSubKey);
            if (regKey != null)
            {
                object regData = regKey.GetValue(lpValueName);
                if (regData == null)
                {
                    return "";
                }
                return regData.ToString();
            }
            return "";
        }
    }
}
