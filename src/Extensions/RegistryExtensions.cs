/*
 * Stores, reads and deletes string settings under an TORVIZO key below SOFTWARE in the current
 * user's registry hive. Each method opens SOFTWARE and then the TORVIZO subkey, and disposes both
 * before returning. Exceptions are swallowed and reported as false or null instead of being
 * thrown.
 */
using Microsoft.Win32;

namespace BelreRen.Extensions
{
    internal static class RegistryExtensions
    {
        private static readonly string SubKeySoftware = "SOFTWARE";
        private static readonly string SubKeyTorviZo = "TORVIZO";

        /// <summary>
        /// Returns true once the value is written, and false if SOFTWARE cannot be opened or any
        /// registry call throws.
        /// </summary>
        public static bool RegSetValue(string name, string value)
        {
            var output = false;
            try
            {
                using (var softKey = Registry.CurrentUser.OpenSubKey(SubKeySoftware, true))
                {
                    if (softKey != null)
                    {
                        using (var torviZoKey = softKey.OpenSubKey(SubKeyTorviZo, true))
                        {
                            if (torviZoKey != null)
                            {
                                torviZoKey.SetValue(name, value);
                                output = true;
                            }
                        }

                        // Reached only when the TORVIZO key could not be opened, so the first write
                        // creates that key with write access and stores the value in it.
                        if (!output)
                        {
                            using (var newKey = softKey.CreateSubKey(SubKeyTorviZo, true))
                            {
                                if (newKey != null)
                                {
                                    newKey.SetValue(name, value);
                                    output = true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                output = false;
            }

            return output;
        }

        /// <summary>
        /// Opens both keys read-only. Returns null when either key or the value is absent, or on
        /// any exception; otherwise returns the stored value converted with ToString.
        /// </summary>
        public static string RegGetValue(string valueName)
        {
            string output = null;
            try
            {
                using (var softKey = Registry.CurrentUser.OpenSubKey(SubKeySoftware))
                {
                    if (softKey != null)
                    {
                        using (var torviZoKey = softKey.OpenSubKey(SubKeyTorviZo))
                        {
                            if (torviZoKey != null)
                                output = torviZoKey.GetValue(valueName, null)?.ToString();
                        }
                    }
                }
            }
            catch { }

            return output;
        }

        /// <summary>
        /// Returns true whenever the TORVIZO key exists, even if the value was never there, because
        /// DeleteValue is called with throwOnMissingValue set to false.
        /// </summary>
        public static bool RegDeleteValue(string valueName)
        {
            var output = false;
            try
            {
                using (var softKey = Registry.CurrentUser.OpenSubKey(SubKeySoftware, true))
                {
                    if (softKey != null)
                    {
                        using (var torviZoKey = softKey.OpenSubKey(SubKeyTorviZo, true))
                        {
                            if (torviZoKey != null)
                            {
                                torviZoKey.DeleteValue(valueName, false);
                                output = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                output = false;
            }

            return output;
        }
    }
}
