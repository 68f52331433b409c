/*
 * The program's settings: AppSettings holds what the whole program shares, ConfigMng the settings
 * file (Constants.ConfigName, JSON) in ConfigDir, whose place is kept in the registry so a moved
 * folder is found again at the next start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelreRen.Classes;
using BelreRen.Extensions;
using Newtonsoft.Json;

namespace BelreRen
{
    public static partial class AppSettings
    {
        /// <summary>
        /// The folder the program runs from, as the runtime reports it.
        /// </summary>
        public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Sent as the User-Agent when a playlist is opened without an account, for example by drag
        /// and drop or from the command line.
        /// </summary>
        public static string AppUserAgent => "BelreRen/1.0";

        /// <summary>
        /// Overwritten with the parser's count after each playlist load, so it always holds the
        /// count of the most recent playlist.
        /// </summary>
        public static int TotalChannels { get; set; }

        /// <summary>The program's log; writes only while logging is on in the settings.</summary>
        public static class Log
        {
            public static void Write(string message)
            {
                // Reads IsLogging on every call, so switching logging in the settings takes effect
                // at once; the target is the log.txt logger set up at start.
                if (ConfigMng.Instance.IsLogging) Serilog.Log.Information(message);
            }
        }

        /// <summary>
        /// Json.NET writes only the instance properties to config.json, so the static members here
        /// are never part of the settings file.
        /// </summary>
        public class ConfigMng
        {
            private const string ConfigDirValue = "ConfigDir";
            /// <summary>
            /// Null until ConfigDir is first read or set.
            /// </summary>
            private static string _configDir;

            /// <summary>
            /// Starts with the defaults, so code that runs before LoadConfig still gets values;
            /// LoadConfig replaces the whole object, so a held reference goes stale after a load.
            /// </summary>
            public static ConfigMng Instance { get; private set; } = new ConfigMng();

            /// <summary>The folder of the settings and the database; the registry's value, else AppData\BelreRen.</summary>
            public static string ConfigDir
            {
                // Resolved once and then cached, so a later change in the registry is not seen
                // until WriteSettings or the next start.
                get => _configDir ??= RegistryExtensions.RegGetValue(ConfigDirValue)
                                      ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelreRen");
                // Changes only this run; WriteSettings also stores the folder for the next start.
                set => _configDir = value;
            }

            public static string ParentalControlPin
            {
                // A pin that was never set reads as an empty string, not null.
                get => Instance.Pin ?? string.Empty;
                set
                {
                    Instance.Pin = value;
                    // Written at once rather than at exit, so a new pin is kept even if the
                    // program does not close normally.
                    SaveConfig();
                }
            }

            /// <summary>Remembers the settings folder for the next start.</summary>
            public static void WriteSettings(string configDir)
            {
                // The cache is set first, so SaveConfig and Database use the new folder right
                // away; existing files are not moved.
                ConfigDir = configDir;
                RegistryExtensions.RegSetValue(ConfigDirValue, configDir);
            }

            /// <summary>Reads the settings file; a missing or broken file gives the defaults.</summary>
            public static void LoadConfig()
            {
                try
                {
                    var path = Path.Combine(ConfigDir, Constants.ConfigName);
                    // A file that holds JSON null gives the defaults through ??; properties
                    // missing from the file keep their initializer values.
                    Instance = (File.Exists(path) ? JsonConvert.DeserializeObject<ConfigMng>(File.ReadAllText(path)) : null) ?? new ConfigMng();
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
                {
                    // Exceptions of any other type leave LoadConfig and reach the caller.
                    Instance = new ConfigMng();
                }
            }

            public static void SaveConfig()
            {
                // Creating the folder first lets the first save into a new folder succeed; write
                // errors are not caught here.
                Directory.CreateDirectory(ConfigDir);
                File.WriteAllText(Path.Combine(ConfigDir, Constants.ConfigName), JsonConvert.SerializeObject(Instance, Formatting.Indented));
            }

            public string Pin { get; set; }
            /// <summary>
            /// MainWindow replaces an edited account by its index or appends a new one, then saves.
            /// </summary>
            public List<Account> Accounts { get; set; } = new List<Account>();
            public string Language { get; set; } = "English";
            public string Theme { get; set; } = "Dark";
            public bool AutoUpdate { get; set; }
            public bool IsLogging { get; set; }
            public bool IsLogo { get; set; } = true;
            public bool AutohidePlaylist { get; set; } = true;
            public bool IsOsd { get; set; } = true;
            public bool IsDigitalClock { get; set; }
            public int DigitalClockAlignment { get; set; }
            public double DigitalClockFontSize { get; set; } = 24;
            public bool IsBackgroundImage { get; set; }
            public string BackgroundImage { get; set; }
            public string RecordingLocation { get; set; }
            public string SnapshotsLocation { get; set; }
            /// <summary>
            /// Computed when the object is made, so the default is under the current temp folder; a
            /// saved value overrides it.
            /// </summary>
            public string SubtitleLocation { get; set; } = Path.Combine(Path.GetTempPath(), "Subtitles");
            public int NetworkTimeout { get; set; } = 30;
            public double PlayerFontSize { get; set; } = 18;
            public double LogoSize { get; set; } = 40;
            public double MaxVolume { get; set; } = 100;
            public double Volume { get; set; } = 50;
            public double PlaylistWidth { get; set; } = 400;
            public int RepeatMode { get; set; }
            public int AspectRatio { get; set; }
            public bool Deinterlace { get; set; }
            public string AudioDevice { get; set; }
            public double Brightness { get; set; }
            public double Contrast { get; set; }
            public double Hue { get; set; }
            public double Saturation { get; set; }
        }
    }
}
