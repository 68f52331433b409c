/*
 * Serves as the player's settings page and acts as its own binding source: each field starts from
 * the shared config and each property setter writes the new value straight back to it, then raises
 * PropertyChanged. The constructor sets _isLoadingPage before RenderInfo pushes every stored value
 * through the setters. That keeps theme switching, language switching and the PIN overlay from
 * firing until RenderInfo clears the flag at its end. Folder, image, backup, restore and update
 * buttons open dialogs and act on the user's choice, showing a PleaseWait page during longer work.
 * The parental-control overlay opens when the user toggles its checkbox, and its handlers set
 * _disableParentalControl around their own writes so they don't reopen it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using BelreRen.Classes;
using BelreRen.Extensions;
using BelreRen.Helpers;
using BelreRen.Language;
using System.Windows;
using System.Windows.Media.Animation;
using System.Threading;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using libmpv.Extensions;
using libmpv.VistaDialog;
using libthemes.Themes;

namespace BelreRen.Pages.Other
{
    public partial class SettingsPage : INotifyPropertyChanged
    {
        /// <summary>
        /// Field initializers run before the constructor body, so every binding already has the
        /// stored value when InitializeComponent attaches it; RenderInfo later assigns the same
        /// values again through the setters.
        /// </summary>
        private bool _isAutoUpdate = AppSettings.ConfigMng.Instance.AutoUpdate;
        private bool _isLogging = AppSettings.ConfigMng.Instance.IsLogging;
        private bool _isLogos = AppSettings.ConfigMng.Instance.IsLogo;
        private bool _isAutohidePlaylist = AppSettings.ConfigMng.Instance.AutohidePlaylist;
        private bool _isOsd = AppSettings.ConfigMng.Instance.IsOsd;
        private bool _isDigitalClock = AppSettings.ConfigMng.Instance.IsDigitalClock;
        private string _configLocation = AppSettings.ConfigMng.ConfigDir;
        private string _recLocation = AppSettings.ConfigMng.Instance.RecordingLocation;
        private string _picturesLocation = AppSettings.ConfigMng.Instance.SnapshotsLocation;
        private string _subtitleLocation = AppSettings.ConfigMng.Instance.SubtitleLocation;
        private bool _isBackgroundImage = AppSettings.ConfigMng.Instance.IsBackgroundImage;
        private string _backgroundImageLocation = AppSettings.ConfigMng.Instance.BackgroundImage;
        private int _networkTimeout = AppSettings.ConfigMng.Instance.NetworkTimeout;
        private double _playerFontSize = AppSettings.ConfigMng.Instance.PlayerFontSize;
        private double _digitalClockFontSize = AppSettings.ConfigMng.Instance.DigitalClockFontSize;
        private double _logoSize = AppSettings.ConfigMng.Instance.LogoSize;
        private double _maxVolume = AppSettings.ConfigMng.Instance.MaxVolume;
        /// <summary>
        /// Has no initializer; RenderInfo derives it from whether a parental-control PIN is stored.
        /// </summary>
        private bool _isParentalControl;

        /// <summary>
        /// InitializeComponent comes first so that ParentalCtrl and the bindings exist.
        /// _isLoadingPage must be true before RenderInfo runs, or the setters it calls would start
        /// a theme switch, a language change and the PIN overlay while the page opens.
        /// </summary>
        public SettingsPage()
        {
            this.InitializeComponent();
            _isLoadingPage = true;
            this.RenderInfo();
        }
        /// <summary>
        /// This setter and the plain ones below it store the value, copy it to the config and
        /// notify, even when the value has not changed, so RenderInfo's assignments write unchanged
        /// values back to the config.
        /// </summary>
        public bool IsAutoUpdate
        {
            get
            {
                return _isAutoUpdate;
            }
            set
            {
                _isAutoUpdate = value;
                AppSettings.ConfigMng.Instance.AutoUpdate = _isAutoUpdate;
                this.RaisePropertyChanged("IsAutoUpdate");
            }
        }
        public bool IsLogging
        {
            get
            {
                return this._isLogging;
            }
            set
            {
                this._isLogging = value;
                AppSettings.ConfigMng.Instance.IsLogging = this._isLogging;
                this.RaisePropertyChanged("IsLogging");
            }
        }
        public bool IsLogos
        {
            get
            {
                return this._isLogos;
            }
            set
            {
                this._isLogos = value;
                AppSettings.ConfigMng.Instance.IsLogo = this._isLogos;
                this.RaisePropertyChanged("IsLogos");
            }
        }
        public bool IsAutohidePlaylist
        {
            get
            {
                return this._isAutohidePlaylist;
            }
            set
            {
                this._isAutohidePlaylist = value;
                AppSettings.ConfigMng.Instance.AutohidePlaylist = this._isAutohidePlaylist;
                this.RaisePropertyChanged("IsAutohidePlaylist");
            }
        }
        public bool IsOsd
        {
            get
            {
                return this._isOsd;
            }
            set
            {
                this._isOsd = value;
                AppSettings.ConfigMng.Instance.IsOsd = this._isOsd;
                this.RaisePropertyChanged("IsOsd");
            }
        }
        /// <summary>
        /// The setter never writes to the config. A user toggle in either direction, outside
        /// loading and outside the PIN handlers, only opens the overlay; the PIN handlers later set
        /// the final state.
        /// </summary>
        public bool IsParentalControl
        {
            get
            {
                return this._isParentalControl;
            }
            set
            {
                this._isParentalControl = value;
                if (!_isLoadingPage && !_disableParentalControl)
                {
                    // Blanks NewPin and pre-fills OldPin from the stored PIN, so each time the
                    // overlay opens it starts from the current stored state.
                    ParentalCtrl.NewPin = StringExtensions.Empty; ParentalCtrl.OldPin = AppSettings.ConfigMng.ParentalControlPin;
                    // The overlay must be Visible before the 0→1 opacity fade over 400 ms, because
                    // the handlers leave it Hidden after fading out.
                    ParentalCtrl.Visibility = Visibility.Visible;
                    var animation = new DoubleAnimation {From = 0, To = 1, Duration = TimeSpan.FromMilliseconds(400)};
                    ParentalCtrl.BeginAnimation(OpacityProperty, animation);
                }
                this.RaisePropertyChanged("IsParentalControl");
            }
        }
        public bool IsDigitalClock
        {
            get
            {
                return this._isDigitalClock;
            }
            set
            {
                this._isDigitalClock = value;
                AppSettings.ConfigMng.Instance.IsDigitalClock = this._isDigitalClock;
                this.RaisePropertyChanged("IsDigitalClock");
            }
        }
        /// <summary>
        /// Unlike the other settings, this writes the static ConfigDir member rather than a member
        /// of the config instance.
        /// </summary>
        public string ConfigLocation
        {
            get
            {
                return this._configLocation;
            }
            set
            {
                this._configLocation = value;
                AppSettings.ConfigMng.ConfigDir = this._configLocation;
                this.RaisePropertyChanged("ConfigLocation");
            }
        }
        public string RecLocation
        {
            get
            {
                return this._recLocation;
            }
            set
            {
                this._recLocation = value;
                AppSettings.ConfigMng.Instance.RecordingLocation = this._recLocation;
                this.RaisePropertyChanged("RecLocation");
            }
        }
        public string PicturesLocation
        {
            get
            {
                return this._picturesLocation;
            }
            set
            {
                this._picturesLocation = value;
                AppSettings.ConfigMng.Instance.SnapshotsLocation = this._picturesLocation;
                this.RaisePropertyChanged("PicturesLocation");
            }
        }

        public string SubtitleLocation
        {
            get
            {
                return this._subtitleLocation;
            }
            set
            {
                this._subtitleLocation = value;
                AppSettings.ConfigMng.Instance.SubtitleLocation = this._subtitleLocation;
                this.RaisePropertyChanged("SubtitleLocation");
            }
        }
        /// <summary>
        /// The setter can overrule its input. If the flag is off or no image path is set, the
        /// stored field is forced to false, and the notification pushes that back to the checkbox.
        /// So ticking the box with an empty path leaves it unticked. The current background is
        /// cleared only if the config says one is active.
        /// </summary>
        public bool IsBackgroundImage
        {
            get
            {
                return this._isBackgroundImage;
            }
            set
            {
                this._isBackgroundImage = value;
                if (!this._isBackgroundImage || BackgroundImageLocation.IsEmpty())
                {
                    if (AppSettings.ConfigMng.Instance.IsBackgroundImage)
                    {
                        AppSettings.Main.SetBackgroundImage(null);
                    }

                    this._isBackgroundImage = false;
                }
                else
                {
                    // This branch runs only with the flag on and a non-empty path, so the stored
                    // image path is applied to the main window.
                    AppSettings.Main.SetBackgroundImage(!this._isBackgroundImage ? null : this.BackgroundImageLocation);
                }

                AppSettings.ConfigMng.Instance.IsBackgroundImage = this._isBackgroundImage;
                this.RaisePropertyChanged("IsBackgroundImage");
            }
        }
        /// <summary>
        /// RenderInfo must assign this before IsBackgroundImage, because that setter reads the path
        /// to decide whether an image can be shown.
        /// </summary>
        public string BackgroundImageLocation
        {
            get
            {
                return this._backgroundImageLocation;
            }
            set
            {
                this._backgroundImageLocation = value;
                AppSettings.ConfigMng.Instance.BackgroundImage = this._backgroundImageLocation;
                this.RaisePropertyChanged("BackgroundImageLocation");
            }
        }
        /// <summary>
        /// Bound to a TextBox. WPF rejects text that won't convert to int before the setter is
        /// called, so only whole numbers reach the config. No range is checked here.
        /// </summary>
        public int NetworkTimeout
        {
            get
            {
                return this._networkTimeout;
            }
            set
            {
                this._networkTimeout = value;
                AppSettings.ConfigMng.Instance.NetworkTimeout = this._networkTimeout;
                this.RaisePropertyChanged("NetworkTimeout");
            }
        }

        /// <summary>
        /// Bound to a slider limited to 8–72. Slider.Value binds two-way by default and updates on
        /// every change, so a drag writes the config at every step; the setter itself does no
        /// clamping.
        /// </summary>
        public double PlayerFontSize
        {
            get
            {
                return this._playerFontSize;
            }
            set
            {
                this._playerFontSize = value;
                AppSettings.ConfigMng.Instance.PlayerFontSize = _playerFontSize;
                this.RaisePropertyChanged("PlayerFontSize");
            }
        }

        /// <summary>
        /// Same slider pattern as PlayerFontSize, also limited to 8–72 by the slider.
        /// </summary>
        public double DigitalClockFontSize
        {
            get
            {
                return this._digitalClockFontSize;
            }
            set
            {
                this._digitalClockFontSize = value;
                AppSettings.ConfigMng.Instance.DigitalClockFontSize = _digitalClockFontSize;
                this.RaisePropertyChanged("DigitalClockFontSize");
            }
        }

        /// <summary>
        /// Bound to a slider ranging 16–256; the value is stored as given.
        /// </summary>
        public double LogoSize
        {
            get
            {
                return this._logoSize;
            }
            set
            {
                this._logoSize = value;
                AppSettings.ConfigMng.Instance.LogoSize = _logoSize;
                this.RaisePropertyChanged("LogoSize");
            }
        }

        /// <summary>
        /// Bound to a slider ranging 100–200; the setter doesn't clamp, so other callers could
        /// store values outside that range.
        /// </summary>
        public double MaxVolume
        {
            get
            {
                return this._maxVolume;
            }
            set
            {
                this._maxVolume = value;
                AppSettings.ConfigMng.Instance.MaxVolume = _maxVolume;
                this.RaisePropertyChanged("MaxVolume");
            }
        }

        /// <summary>
        /// Filled by RenderInfo with theme names, and used as the theme combo box's items.
        /// </summary>
        private ObservableCollection<string> _themeSource;
        public ObservableCollection<string> ThemeSource
        {
            get
            {
                return this._themeSource;
            }
            set
            {
                this._themeSource = value;
                this.RaisePropertyChanged("ThemeSource");
            }
        }

        private string _themeSelectedItem = AppSettings.ConfigMng.Instance.Theme;
        public string ThemeSelectedItem
        {
            get
            {
                return this._themeSelectedItem;
            }
            // Ignores a repeated value and any name that Theme.FromName can't resolve. In both
            // cases the field stays the same and no notification is raised. A resolved name is
            // saved even during loading, but the theme is switched live only after loading ends.
            // For example, RenderInfo assigns the stored theme, which equals the field
            // initializer, so nothing happens.
            set
            {
                if (this._themeSelectedItem != value)
                {
                    var theme = Theme.FromName(value);

                    if (theme != null)
                    {
                        _themeSelectedItem = value;
                        AppSettings.ConfigMng.Instance.Theme = _themeSelectedItem;
                        if (!_isLoadingPage)
                        {
                            ThemeSwitch(theme);
                        }
                        this.RaisePropertyChanged("ThemeSelectedItem");
                    }
                }
            }
        }

        /// <summary>
        /// Built by RenderInfo from LanguageManager.Languages, and used as the language combo box's
        /// items.
        /// </summary>
        private ObservableCollection<string> _languageSource;
        public ObservableCollection<string> LanguageSource
        {
            get
            {
                return this._languageSource;
            }
            set
            {
                this._languageSource = value;
                this.RaisePropertyChanged("LanguageSource");
            }
        }

        private string _languageSelectedItem = AppSettings.ConfigMng.Instance.Language;
        public string LanguageSelectedItem
        {
            get
            {
                return this._languageSelectedItem;
            }
            // Empty values and repeats are ignored. During loading only the field changes; the
            // config isn't written here, unlike ThemeSelectedItem.
            set
            {
                if (!value.IsEmpty() && this._languageSelectedItem != value)
                {
                    _languageSelectedItem = value;
                    if (!_isLoadingPage)
                    {
                        // The old name must be read from the config before it is overwritten
                        // below, because LanguageChange needs both the old and the new language.
                        // LanguageChange returns at its first await, after SetAppLanguage has
                        // already run, so the config is updated while the wait page is still
                        // showing.
                        var oldLanguage = string.Copy(AppSettings.ConfigMng.Instance.Language);
                        LanguageChange(oldLanguage, _languageSelectedItem);
                        AppSettings.ConfigMng.Instance.Language = _languageSelectedItem;
                    }

                    this.RaisePropertyChanged("LanguageSelectedItem");
                }
            }
        }


        /// <summary>
        /// Runs each time the page's grid loads and puts the localized settings title on the main
        /// window; LanguageChange updates that title again after a switch.
        /// </summary>
        private void Grid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            string pageTitle = LanguageManager.GetLanguageValue("SettingsString");
            PageCustomization pageCustomization = new PageCustomization()
            {
                MainTitle = pageTitle
            };
            MainWindow.SetPageCustomization(pageCustomization);
        }
        #region Private Methods

        /// <summary>
        /// The order matters. The item sources are filled before the selected items so the combo
        /// boxes can match them. BackgroundImageLocation precedes IsBackgroundImage, and
        /// IsParentalControl is set while loading so no overlay appears. Empty recording and
        /// snapshot folders get defaults before those properties are copied. The subtitle folder
        /// gets no default here.
        /// </summary>
        private void RenderInfo()
        {
            this.ThemeSource = new ObservableCollection<string>();
            Theme.Themes.ForEachEnumerable(t => this.ThemeSource.Add(t.Name));
            this.LanguageSource = new ObservableCollection<string>(LanguageManager.Languages);
            this.IsParentalControl = !AppSettings.ConfigMng.ParentalControlPin.IsEmpty();
            this.LanguageSelectedItem = AppSettings.ConfigMng.Instance.Language;
            this.ThemeSelectedItem = AppSettings.ConfigMng.Instance.Theme;
            this.BackgroundImageLocation = AppSettings.ConfigMng.Instance.BackgroundImage;
            this.IsBackgroundImage = AppSettings.ConfigMng.Instance.IsBackgroundImage;
            this.ConfigLocation = AppSettings.ConfigMng.ConfigDir;
            this.NetworkTimeout = AppSettings.ConfigMng.Instance.NetworkTimeout;
            this.PlayerFontSize = AppSettings.ConfigMng.Instance.PlayerFontSize;
            this.DigitalClockFontSize = AppSettings.ConfigMng.Instance.DigitalClockFontSize;
            this.LogoSize = AppSettings.ConfigMng.Instance.LogoSize;
            this.MaxVolume = AppSettings.ConfigMng.Instance.MaxVolume;
            this.IsAutoUpdate = AppSettings.ConfigMng.Instance.AutoUpdate;
            this.IsLogging = AppSettings.ConfigMng.Instance.IsLogging;
            this.IsLogos = AppSettings.ConfigMng.Instance.IsLogo;
            this.IsAutohidePlaylist = AppSettings.ConfigMng.Instance.AutohidePlaylist;
            this.IsOsd = AppSettings.ConfigMng.Instance.IsOsd;
            this.IsDigitalClock = AppSettings.ConfigMng.Instance.IsDigitalClock;
            // Environment.SpecialFolder.Personal is the user's Documents folder, so the default
            // becomes Documents\BelreRen\Videos; the folder is only named here, not created.
            if (AppSettings.ConfigMng.Instance.RecordingLocation.IsEmpty())
            {
                AppSettings.ConfigMng.Instance.RecordingLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"BelreRen", @"Videos");
            }

            if (AppSettings.ConfigMng.Instance.SnapshotsLocation.IsEmpty())
            {
                AppSettings.ConfigMng.Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"BelreRen", @"Pictures");
            }

            this.RecLocation = AppSettings.ConfigMng.Instance.RecordingLocation;
            this.PicturesLocation = AppSettings.ConfigMng.Instance.SnapshotsLocation;
            this.SubtitleLocation = AppSettings.ConfigMng.Instance.SubtitleLocation;
            // From here on, the setters act on user changes.
            _isLoadingPage = false;
        }

        /// <summary>
        /// Stays true from the constructor until the end of RenderInfo; the theme, language and
        /// parental-control setters check it to skip their side effects.
        /// </summary>
        private bool _isLoadingPage;
        /// <summary>
        /// Set only for the duration of each PIN overlay handler, so their IsParentalControl
        /// assignments don't open the overlay again.
        /// </summary>
        private bool _disableParentalControl;
        /// <summary>
        /// An async void method: the caller resumes at the first await, while the wait page is
        /// still shown. The theme is applied on the UI thread. The 500 ms sleep runs on a pool
        /// thread so the UI stays responsive, and the wait page stays up at least that long before
        /// it is removed and the page is redrawn.
        /// </summary>
        private async void ThemeSwitch(Theme theme)
        {
            var pw = new PleaseWait {CancelButton = {Visibility = Visibility.Hidden}};

            MainWindow.AddPage(pw);

            StyleManager.SetAppTheme(App.Instance.Resources, theme);

            await Task.Run(() =>
            {
                Thread.Sleep(500);
            });

            pw.IsArcsActive = false;
            MainWindow.RemovePage();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Same wait-page pattern as ThemeSwitch. After the delay it rewrites the main window title
        /// in the new language, because Grid_Loaded sets it only when the page loads.
        /// </summary>
        private async void LanguageChange(string oldLanguage, string newLanguage)
        {
            var pw = new PleaseWait { CancelButton = { Visibility = Visibility.Hidden } };

            MainWindow.AddPage(pw);

            LanguageManager.SetAppLanguage(oldLanguage, newLanguage);

            await Task.Run(() =>
            {
                Thread.Sleep(500);
            });

            AppSettings.Main.PageTitle.Text = LanguageManager.GetLanguageValue("SettingsString");

            pw.IsArcsActive = false;
            MainWindow.RemovePage();
            this.InvalidateVisual();
        }

        /// <summary>
        /// If the stored folder fails ValidatePath, the folder falls back to AppData\BelreRen\
        /// and the settings are written there first. The folder is then created if needed so the
        /// dialog can open on it. On OK the new folder becomes the config folder, the settings are
        /// written there, and the config file and database are moved from the old folder (filePath)
        /// to the new one.
        /// </summary>
        private void CfgLocationButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string filePath = string.Copy(ConfigLocation);
            if (!filePath.ValidatePath())
            {
                filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"BelreRen\");
                ConfigLocation = string.Copy(filePath);
                AppSettings.ConfigMng.ConfigDir = filePath;
                AppSettings.ConfigMng.WriteSettings(filePath);
            }

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            string description = LanguageManager.GetLanguageValue("SettingsSelectFolderInfo");

            VistaFolderBrowserDialog dlg = new VistaFolderBrowserDialog();
            dlg.Description = description;
            dlg.UseDescriptionForTitle = true;
            dlg.SelectedPath = filePath;
            if (dlg.ShowDialog(AppSettings.Main) == true)
            {
                string folderPath = dlg.SelectedPath;
                ConfigLocation = folderPath;
                AppSettings.ConfigMng.ConfigDir = folderPath;
                AppSettings.ConfigMng.WriteSettings(folderPath);

                var currentConfig = Path.Combine(filePath, Constants.ConfigName);
                var newConfig = Path.Combine(folderPath, Constants.ConfigName);

                var currentDatabase = Path.Combine(filePath, Constants.DataBaseName);
                var newDatabase = Path.Combine(folderPath, Constants.DataBaseName);

                // The config move replaces a config file already in the new folder, such as one
                // the settings write may have made there. The database move throws if its target
                // file already exists. Any exception here is swallowed, so the user sees no error.
                try
                {
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    if (File.Exists(currentConfig))
                    {
                        File.Move(currentConfig, newConfig, true);
                    }

                    if (File.Exists(currentDatabase))
                    {
                        File.Move(currentDatabase, newDatabase);
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// An invalid path falls back to Documents\BelreRen\Videos\. A missing folder is saved
        /// to the config before it is created. If creation throws, the dialog opens on the
        /// Documents root instead, while the config keeps the earlier path. The folder chosen on OK
        /// replaces it through both the property and the config.
        /// </summary>
        private void RecLocationButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string filePath = string.Copy(RecLocation);
            if (!filePath.ValidatePath())
            {
                filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\BelreRen\Videos\";
            }

            try { if (!Directory.Exists(filePath)) { AppSettings.ConfigMng.Instance.RecordingLocation = filePath; Directory.CreateDirectory(filePath); } } catch { filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\"; }
            
            string description = LanguageManager.GetLanguageValue("SettingsSelectFolderInfo");

            VistaFolderBrowserDialog dlg = new VistaFolderBrowserDialog();
            dlg.Description = description;
            dlg.UseDescriptionForTitle = true;
            dlg.SelectedPath = filePath;
            if (dlg.ShowDialog(AppSettings.Main) == true)
            {
                string folderPath = dlg.SelectedPath;
                RecLocation = folderPath;
                AppSettings.ConfigMng.Instance.RecordingLocation = folderPath;
            }
        }

        /// <summary>
        /// Same flow as the recording folder, with Documents\BelreRen\Pictures\ as the fallback
        /// and SnapshotsLocation as the config value.
        /// </summary>
        private void SnapshotLocationButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string filePath = string.Copy(PicturesLocation);
            if (!filePath.ValidatePath())
            {
                filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\BelreRen\Pictures\";
            }

            try { if (!Directory.Exists(filePath)) { AppSettings.ConfigMng.Instance.SnapshotsLocation = filePath; Directory.CreateDirectory(filePath); } } catch { filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\"; }

            string description = LanguageManager.GetLanguageValue("SettingsSelectFolderInfo");

            VistaFolderBrowserDialog dlg = new VistaFolderBrowserDialog();
            dlg.Description = description;
            dlg.UseDescriptionForTitle = true;
            dlg.SelectedPath = filePath;
            if (dlg.ShowDialog(AppSettings.Main) == true)
            {
                string folderPath = dlg.SelectedPath;
                PicturesLocation = folderPath;
                AppSettings.ConfigMng.Instance.SnapshotsLocation = folderPath;
            }
        }

        /// <summary>
        /// Same flow as the recording folder, but the fallback is a Subtitles folder under the
        /// system temp path.
        /// </summary>
        private void SubtitleLocationButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string filePath = string.Copy(SubtitleLocation);
            if (!filePath.ValidatePath())
            {
                filePath = Path.Combine(Path.GetTempPath(), "Subtitles");
            }

            try { if (!Directory.Exists(filePath)) { AppSettings.ConfigMng.Instance.SubtitleLocation = filePath; Directory.CreateDirectory(filePath); } } catch { filePath = Path.Combine(Path.GetTempPath(), "Subtitles") + @"\"; }

            string description = LanguageManager.GetLanguageValue("SettingsSelectFolderInfo");

            VistaFolderBrowserDialog dlg = new VistaFolderBrowserDialog();
            dlg.Description = description;
            dlg.UseDescriptionForTitle = true;
            dlg.SelectedPath = filePath;
            if (dlg.ShowDialog(AppSettings.Main) == true)
            {
                string folderPath = dlg.SelectedPath;
                SubtitleLocation = folderPath;
                AppSettings.ConfigMng.Instance.SubtitleLocation = folderPath;
            }
        }

        /// <summary>
        /// Picking a file stores its path and then turns the background on through
        /// IsBackgroundImage, which applies it. Cancelling sets the flag false, which also removes
        /// a background that was already active.
        /// </summary>
        private void ImageLocationButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            VistaOpenFileDialog openFileDialog = new ()
            {
                Title = @"Open File...",
                RestoreDirectory = true,
                Multiselect = false,
                Filter = @"Image Files (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp",
            };
            if (openFileDialog.ShowDialog(AppSettings.Main) == true)
            {
                string filePath = openFileDialog.FileName;
                BackgroundImageLocation = filePath;
                AppSettings.ConfigMng.Instance.BackgroundImage = filePath;
                IsBackgroundImage = true;
            }
            else
            {
                IsBackgroundImage = false;
            }
        }

        /// <summary>
        /// Does nothing when BaseDirectory is null. Otherwise it starts Updater.exe from the base
        /// folder with the arguments -Update "&lt;base&gt;\Updater.exe", then shuts the app down
        /// through the UI dispatcher.
        /// </summary>
        private void ButtonUpdate_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var baseDir = AppSettings.BaseDirectory;
            if (baseDir != null)
            {
                string filePath = Path.Combine(baseDir, @"Updater.exe");

                Process.Start(filePath, @"-Update " + '"' + filePath + '"');
                DispatcherHelper.InvokeOnUI(() => App.Instance.Shutdown());
            }
        }

        /// <summary>
        /// Cancelling the save dialog does nothing. On OK the wait page covers the UI while the
        /// database is written to the chosen JSON file. The extra 500 ms keeps the page up even
        /// when the backup finishes at once.
        /// </summary>
        private async void BackupButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            VistaSaveFileDialog saveFileDialog = new ()
            {
                FileName = Constants.DataBaseName,
                Title = @"Save File...",
                RestoreDirectory = true,
                OverwritePrompt = true,
                Filter = @"Database File (*.json)|*.json"
            };
            if (saveFileDialog.ShowDialog(AppSettings.Main) == true)
            {
                var pw = new PleaseWait { CancelButton = { Visibility = Visibility.Hidden } };

                MainWindow.AddPage(pw);

                await Database.BackupDatabaseToFile(saveFileDialog.FileName);

                await Task.Run(() =>
                {
                    Thread.Sleep(500);
                });

                pw.IsArcsActive = false;
                MainWindow.RemovePage();
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Mirrors the backup flow: the chosen JSON file is loaded into the database behind the
        /// same wait page with its 500 ms minimum.
        /// </summary>
        private async void RestoreButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            VistaOpenFileDialog openFileDialog = new ()
            {
                FileName = Constants.DataBaseName,
                Title = @"Open File...",
                RestoreDirectory = true,
                Multiselect = false,
                Filter = @"Database File (*.json)|*.json"
            };
            if (openFileDialog.ShowDialog(AppSettings.Main) == true)
            {
                var pw = new PleaseWait { CancelButton = { Visibility = Visibility.Hidden } };

                MainWindow.AddPage(pw);

                await Database.RestoreDatabaseFromFile(openFileDialog.FileName);

                await Task.Run(() =>
                {
                    Thread.Sleep(500);
                });

                pw.IsArcsActive = false;
                MainWindow.RemovePage();
                this.InvalidateVisual();
            }
        }
        /// <summary>
        /// The flag stops the IsParentalControl assignments below from reopening the overlay. The
        /// new PIN goes to the "PIN" registry value, and only on success is it copied to the config
        /// and the control turned on. On failure the checkbox is turned off.
        /// </summary>
        private void ParentalCtrl_OnSetPinClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _disableParentalControl = true;
            if (RegistryExtensions.RegSetValue("PIN", ParentalCtrl.NewPin))
            {
                AppSettings.ConfigMng.ParentalControlPin = ParentalCtrl.NewPin;
                IsParentalControl = true;
            }
            else
            {
                IsParentalControl = false;
            }

            var animation = new DoubleAnimation {From = 1, To = 0, Duration = TimeSpan.FromMilliseconds(200)};

            // At opacity 0 an element still takes mouse input in WPF, so the overlay is hidden
            // once the 200 ms fade ends.
            animation.Completed += (_, _) => ParentalCtrl.Visibility = Visibility.Hidden;

            ParentalCtrl.BeginAnimation(OpacityProperty, animation);
            // Cleared straight after starting the animation; the Completed callback only changes
            // Visibility, so it can't trigger the setter.
            _disableParentalControl = false;
        }

        /// <summary>
        /// Deleting the "PIN" registry value clears both overlay fields and the stored PIN and
        /// turns the control off. If the delete fails, the control stays on.
        /// </summary>
        private void ParentalCtrl_OnResetPinClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _disableParentalControl = true;
            if (RegistryExtensions.RegDeleteValue("PIN"))
            {
                ParentalCtrl.NewPin = StringExtensions.Empty;
                ParentalCtrl.OldPin = StringExtensions.Empty;
                AppSettings.ConfigMng.ParentalControlPin = StringExtensions.Empty; 
                IsParentalControl = false;
            }
            else
            {
                IsParentalControl = true;
            }

            var animation = new DoubleAnimation { From = 1, To = 0, Duration = TimeSpan.FromMilliseconds(200) };

            animation.Completed += (_, _) => ParentalCtrl.Visibility = Visibility.Hidden;

            ParentalCtrl.BeginAnimation(OpacityProperty, animation);
            _disableParentalControl = false;
        }

        /// <summary>
        /// Clears the overlay's fields and puts the checkbox back to match the stored PIN. For
        /// example, if a PIN exists and the user unticks the box and then cancels, it is ticked
        /// again.
        /// </summary>
        private void ParentalCtrl_OnCancelPinClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _disableParentalControl = true;
            ParentalCtrl.NewPin = StringExtensions.Empty;
            ParentalCtrl.OldPin = StringExtensions.Empty;
            IsParentalControl = !AppSettings.ConfigMng.ParentalControlPin.IsEmpty();

            var animation = new DoubleAnimation { From = 1, To = 0, Duration = TimeSpan.FromMilliseconds(200) };

            animation.Completed += (_, _) => ParentalCtrl.Visibility = Visibility.Hidden;

            ParentalCtrl.BeginAnimation(OpacityProperty, animation);
            _disableParentalControl = false;
        }
        #endregion Private Methods

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The XAML sets the page as its own DataContext, so its bindings subscribe to this event.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        #endregion INotifyPropertyChanged Members

        /// <summary>
        /// Callers pass property names as string literals; a renamed property needs its string
        /// changed too, or its binding stops updating.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
