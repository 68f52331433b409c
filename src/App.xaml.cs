/*
 * The start: opens the log, loads the settings, applies the saved language and theme, shows the
 * main window and opens a playlist given on the command line.
 */
using System.IO;
using System.Linq;
using System.Windows;
using BelreRen.Classes;
using BelreRen.Language;
using libthemes.Themes;
using Serilog;
using ConfigMng = BelreRen.AppSettings.ConfigMng;

namespace BelreRen
{
    public partial class App : Application
    {
        public static App Instance { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            Instance = this;
            base.OnStartup(e);
            ConfigMng.LoadConfig();
            Log.Logger = new LoggerConfiguration().WriteTo.File(Path.Combine(ConfigMng.ConfigDir, "log.txt")).CreateLogger();
            LanguageManager.SetAppLanguage(null, ConfigMng.Instance.Language);
            StyleManager.SetAppTheme(Resources, Theme.FromName(ConfigMng.Instance.Theme) ?? Theme.Themes.First());
            var main = new MainWindow();
            MainWindow = main;
            main.Show();
            _ = UpdateApplication.CheckForUpdates(ConfigMng.Instance.AutoUpdate);
            if (e.Args.Length > 0)
                _ = main.OpenPlaylistAsync(e.Args[0]);
        }

        /// <summary>Saves the settings, so what was changed is there at the next start, and flushes the log.</summary>
        protected override void OnExit(ExitEventArgs e)
        {
            ConfigMng.SaveConfig();
            Log.CloseAndFlush();
            base.OnExit(e);
        }
    }
}
