using System;
using Microsoft.Win32;
using System.Globalization;
using Evritra.EvritraPatchUtility.Util.Logging;
using System.Security;

namespace Evritra.EvritraPatchUtility.Util
{
    /// <summary>
    /// A Lib Class provide for registry operation wrappers
    /// </summary>
    class RegistryUtil
    {
        /// <summary>
        /// Get value from registry
        /// </summary>
        /// <typeparam name="T">data type</typeparam>
        /// <param name="hive">hive</param>
        /// <param name="key">key</param>
        /// <param name="name">name</param>
        /// <param name="kind">value kind</param>
        /// <param name="data">value</param>
        /// <returns>true if succeed, otherwise false</returns>
        public static bool GetRegistryValue<T>(RegistryHive hive, string key, string name, RegistryValueKind kind, out T data)
        {
            bool fResult = false;
            data = default(T);

            // With the default view, a 32-bit process on 64-bit Windows reads HKLM\Software from
            // the WOW6432Node branch.
            using (RegistryKey regKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                if (regKey == null) return fResult;

                // A missing key opens as null and is reported as false.
                using (RegistryKey regSubKey = regKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (regSubKey == null) return fResult;

                    // A missing value leaves data at default(T); callers must rely on the return
                    // value, not on data.
                    object regData = regSubKey.GetValue(name, null);
                    if (regData == null) return fResult;

                    RegistryValueKind regKind = regSubKey.GetValueKind(name);
                    // The kind must match exactly; for example, an ExpandString value requested as
                    // String is rejected.
                    if (kind != regKind) return fResult;

                    // An incompatible T throws from ChangeType, and this is not caught here.
                    data = (T)Convert.ChangeType(regData, typeof(T), CultureInfo.InvariantCulture);
                    fResult = true;
                }
            }

            return fResult;
        }

        /// <summary>
        /// Set value into registry
        /// </summary>
        /// <typeparam name="T">data type</typeparam>
        /// <param name="hive">hive</param>
        /// <param name="key">key</param>
        /// <param name="name">value nae</param>
        /// <param name="kind">value kind</param>
        /// <param name="data">value</param>
        /// <returns>true if succeed, otherwise false</returns>
        public static bool SetRegistryValue<T>(RegistryHive hive, string key, string name, RegistryValueKind kind, T data)
        {
            bool fResult = false;

            // Null data writes nothing and returns false.
            if (data != null)
            {
                using (RegistryKey regKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                {
                    if (regKey == null) return fResult;

                    // Missing parents are created so the read-write open below can succeed. If
                    // creation fails it is only logged, the open returns null and false is
                    // returned.
                    CreateRegistryKey(regKey, key);

                    try
                    {
                        using (RegistryKey regSubKey = regKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree))
                        {
                            if (regSubKey == null) return fResult;
                            regSubKey.SetValue(name, data, kind);
                            fResult = true;
                        }
                    }
                    catch (Exception e)
                    {
                        EventLogger.WriteException(string.Format("Failed to set value {0} to registry key {1}. Error message: {2}",
                            data.ToString(), hive.ToString() + "\\" + key + "\\" + name, e.Message));
                    }
                }
            }

            return fResult;
        }

        /// <summary>
        /// Create a registry key if not exist from a given RegistryKey instance
        /// </summary>
        /// <param name="key">Specified a given RegistryKey instance</param>
        /// <param name="stringSubKey">Specified a sub key relative to the given RegistryKey instance</param>
        private static void CreateRegistryKey(RegistryKey key, string stringSubKey)
        {
            if (key != null && !string.IsNullOrEmpty(stringSubKey))
            {
                try
                {
                    // Opened read-only just to test existence. It is closed whether it was opened
                    // or created.
                    RegistryKey subKey = key.OpenSubKey(stringSubKey);
                    if (subKey == null)
                    {
                        subKey = key.CreateSubKey(stringSubKey);
                    }
                    if (subKey != null)
                    {
                        subKey.Close();
                    }
                }
                catch (SecurityException e)
                {
                    EventLogger.WriteException(string.Format("Failed to create registry key {0}. Error message: {1}",
                        key.Name + "\\" + stringSubKey, e.Message));
                }
                catch (Exception e)
                {
                    EventLogger.WriteException(string.Format("Failed to create registry key {0}. Error message: {1}",
                        key.Name + "\\" + stringSubKey, e.Message));
                }
            }
        }
    }
}
