/*
 * The main window: the saved accounts, and a host where pages (dialogs, the player, settings)
 * are stacked over them, the last added on top.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using BelreRen.Classes;
using BelreRen.Controls.OpenDialog;
using BelreRen.Events;
using BelreRen.Language;
using BelreRen.Pages.Other;
using BelreRen.Pages.VideoPlayer;
using iptv;
using iptv.Models;
using iptv.Xtream;
using libmpv.Collections;
using libmpv.Extensions;
using libthemes.Interactivity;
using ConfigMng = BelreRen.AppSettings.ConfigMng;

namespace BelreRen
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            AppSettings.Main = this;
            ShowTexts();
            if (ConfigMng.Instance.IsBackgroundImage) SetBackgroundImage(ConfigMng.Instance.BackgroundImage);
            RefreshAccounts();
        }

        public IntPtr HWnd => new WindowInteropHelper(this).Handle;

        private static MainWindow Main => AppSettings.Main;

        private static UIElement TopElement => Main.PageHost.Children.Count > 0 ? Main.PageHost.Children[^1] : Main.MainContent;

        /// <summary>
        /// Shows a page over the others; a Page is hosted in a frame, which stops the window's
        /// text colour, so the page takes the theme's foreground itself.
        /// </summary>
        public static void AddPage(UIElement page)
        {
            if (page is Page hosted) hosted.SetResourceReference(TextElement.ForegroundProperty, "ForegroundBrushKey");
            Main.PageHost.Children.Add(page is Page ? new Frame { Content = page, NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden } : page);
            Main.MainContent.Visibility = Visibility.Hidden;
            Main.BackButton.Visibility = Visibility.Visible;
            TopElement.Focus();
        }

        /// <summary>Takes the top page away; the accounts come back once no page is left.</summary>
        public static void RemovePage()
        {
            var children = Main.PageHost.Children;
            if (children.Count > 0) children.RemoveAt(children.Count - 1);
            if (children.Count > 0) return;
            // Only a page's fullscreen or PiP is undone; a window the user maximized stays so.
            if (Main.WindowStyle == WindowStyle.None) SwitchState(ScreenState.Normal, false);
            Main.MainContent.Visibility = Visibility.Visible;
            Main.Header.Visibility = Visibility.Visible;
            Main.BackButton.Visibility = Visibility.Collapsed;
            Main.PageTitle.Text = Main.Title;
            Main.ShowTexts();
            SetThreadExecutionState(EsContinuous);
            Main.RefreshAccounts();
        }

        /// <summary>Blurs the top page, or clears its blur when it has one.</summary>
        public static void SetBlurEffect()
        {
            var top = TopElement;
            top.Effect = top.Effect == null ? new BlurEffect { Radius = 8 } : null;
        }

        public static void SetPageCustomization(PageCustomization customization) => Main.PageTitle.Text = customization?.MainTitle;

        /// <summary>Hides the title bar above a page that fills the window, such as the player.</summary>
        public static void HideContent() => Main.Header.Visibility = Visibility.Collapsed;

        /// <summary>
        /// Leaves the page on top (settings, about, a dialog); the player leaves through its own
        /// back button, and over PleaseWait Back acts as its Cancel.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (TopElement is Frame { Content: PleaseWait wait }) wait.RaiseEvent(new RoutedEventArgs(PleaseWait.CancelClickEvent, wait));
            else RemovePage();
        }

        private const uint EsContinuous = 0x80000000, EsSystemRequired = 1, EsDisplayRequired = 2;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint flags);

        /// <summary>Keeps the display on until the pages are closed.</summary>
        public static void DisableScreenSaver() => SetThreadExecutionState(EsContinuous | EsSystemRequired | EsDisplayRequired);

        private static Size? _sizeBeforePip;

        /// <summary>Applies the screen state to the window and returns the one applied; Normal gives back the size the window had before PiP.</summary>
        public static ScreenState SwitchState(ScreenState state, bool isPip)
        {
            var window = Main;
            if (state == ScreenState.PiP) _sizeBeforePip ??= new Size(window.Width, window.Height);
            window.Topmost = state == ScreenState.PiP;
            window.WindowStyle = state == ScreenState.Normal ? WindowStyle.SingleBorderWindow : WindowStyle.None;
            window.WindowState = state == ScreenState.Fullscreen ? WindowState.Maximized : WindowState.Normal;
            if (state == ScreenState.PiP)
            {
                window.Width = 480;
                window.Height = 270;
            }
            else if (state == ScreenState.Normal && _sizeBeforePip is { } size)
            {
                window.Width = size.Width;
                window.Height = size.Height;
                _sizeBeforePip = null;
            }
            return state;
        }

        /// <summary>Shows the image as the background; without one, the theme's background comes back and follows theme switches.</summary>
        public void SetBackgroundImage(string path)
        {
            if (File.Exists(path)) Background = new ImageBrush(new BitmapImage(new Uri(path))) { Stretch = Stretch.UniformToFill };
            else SetResourceReference(BackgroundProperty, "BackgroundBrushKey");
        }

        /// <summary>Puts the buttons' text in the current language: at the start, and when the accounts come back after a page.</summary>
        private void ShowTexts()
        {
            AddPortalButton.Content = LanguageManager.GetLanguageValue("AddUserMACString");
            AddPlaylistButton.Content = LanguageManager.GetLanguageValue("AddUserPlaylistString");
            EditButton.Content = LanguageManager.GetLanguageValue("EditString");
            DeleteButton.Content = LanguageManager.GetLanguageValue("DeleteString");
            SettingsButton.Content = LanguageManager.GetLanguageValue("SettingsString");
            AboutButton.Content = LanguageManager.GetLanguageValue("AboutString");
        }

        private void RefreshAccounts()
        {
            AccountsList.ItemsSource = null;
            AccountsList.ItemsSource = ConfigMng.Instance.Accounts;
        }

        private void AddPortal_Click(object sender, RoutedEventArgs e) => ShowAccountDialog(null, -1, true);

        private void AddPlaylist_Click(object sender, RoutedEventArgs e) => ShowAccountDialog(null, -1, false);

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (AccountsList.SelectedItem is Account account)
                ShowAccountDialog(account, AccountsList.SelectedIndex, !string.IsNullOrEmpty(account.Mac));
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (AccountsList.SelectedItem is not Account account) return;
            ConfigMng.Instance.Accounts.Remove(account);
            ConfigMng.SaveConfig();
            RefreshAccounts();
        }

        private void Settings_Click(object sender, RoutedEventArgs e) => AddPage(new SettingsPage());

        private void About_Click(object sender, RoutedEventArgs e) =>
            AddPage(new AboutView(Assembly.GetExecutingAssembly().GetName().Version?.ToString()));

        /// <summary>A portal (MAC) account goes to AddAccountDialog, a playlist to AddPlaylistAccountDialog; OK saves it in place or at the end.</summary>
        private void ShowAccountDialog(Account account, int index, bool isPortal)
        {
            AccountEventHandler ok = (_, args) =>
            {
                if (index >= 0) ConfigMng.Instance.Accounts[index] = args.Acc;
                else ConfigMng.Instance.Accounts.Add(args.Acc);
                ConfigMng.SaveConfig();
                RemovePage();
            };
            if (isPortal)
            {
                var dialog = new AddAccountDialog(account, index >= 0);
                dialog.OkClick += ok;
                dialog.CancelClick += (_, _) => RemovePage();
                AddPage(dialog);
            }
            else
            {
                var dialog = new AddPlaylistAccountDialog(account, index >= 0);
                dialog.OkClick += ok;
                dialog.CancelClick += (_, _) => RemovePage();
                AddPage(dialog);
            }
        }

        private void AccountsList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) => OpenSelected();

        private void AccountsList_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) OpenSelected();
        }

        private void OpenSelected()
        {
            if (AccountsList.SelectedItem is Account account)
                _ = RunLoadingAsync(token => LoadAccountAsync(account, token));
        }

        private void MainWindow_OnFilesDropped(object sender, FilesDroppedEventArgs e)
        {
            if (PageHost.Children.Count == 0 && e.Files?.Length > 0)
                _ = OpenPlaylistAsync(e.Files[0]);
        }

        /// <summary>
        /// Opens a playlist file or link without an account; a media file or link (its extension
        /// in Constants.DropFormats), or anything that is not a playlist, plays alone.
        /// </summary>
        public Task OpenPlaylistAsync(string location) => RunLoadingAsync(async token =>
        {
            var isMedia = Constants.DropFormats.Contains(Path.GetExtension(location.Split('?')[0]).ToUpperInvariant());
            var live = isMedia ? null : await LoadPlaylistAsync(location, AppSettings.AppUserAgent, null, null, null, token);
            if (live == null && (File.Exists(location) || Uri.IsWellFormedUriString(location, UriKind.Absolute)))
            {
                live = new SafeDictionary<string, List<M3UEntry>>();
                live.Add("arg", new List<M3UEntry> { new M3UEntry { Index = 1, Title = Path.GetFileName(location), Url = location, UrlType = UrlTypeEnum.File } });
            }
            return new LocalPlayer(null, null, live ?? throw new InvalidDataException("Not a playlist: " + location));
        });

        /// <summary>Reads a playlist file or link; the player shows the parser's channel count.</summary>
        private static async Task<ISafeDictionary<string, List<M3UEntry>>> LoadPlaylistAsync(string location, string userAgent, string proxy,
            string headers, string cookie, CancellationToken token)
        {
            var live = File.Exists(location)
                ? await M3UFile.Instance.LoadFromFileAsync(location, token)
                : await M3UFile.Instance.LoadFromUrlAsync(location, userAgent, proxy, headers, cookie, token);
            AppSettings.TotalChannels = M3UFile.Instance.TotalChannels;
            return live;
        }

        /// <summary>
        /// Loads an account through its client: a MAC makes it a Stalker portal, a link with
        /// username and password an Xtream server, anything else an M3U playlist. The saved
        /// favourites and hidden groups go with it.
        /// </summary>
        private static async Task<LocalPlayer> LoadAccountAsync(Account account, CancellationToken token)
        {
            ISafeDictionary<string, List<M3UEntry>> live = new SafeDictionary<string, List<M3UEntry>>();
            var query = Uri.TryCreate(account.Address?.Trim(), UriKind.Absolute, out var uri) ? HttpUtility.ParseQueryString(uri.Query) : null;
            PlaylistData data;
            if (!string.IsNullOrWhiteSpace(account.Mac))
                data = await StalkerPortalApi.LoginAsync(account.Address, account.Mac, account.UserAgent, account.HttpProxy, account.Headers, account.Cookie, token);
            else if (!string.IsNullOrEmpty(query?["username"]) && query["password"] != null)
                data = await XtreamCodesApi.LoginAsync(account.Address, query["username"], query["password"], account.UserAgent, account.HttpProxy, account.Headers, account.Cookie, token);
            else
            {
                if (string.IsNullOrWhiteSpace(account.Address)) throw new ArgumentException("The account has no address.");
                live = await LoadPlaylistAsync(account.Address.Trim(), account.UserAgent, account.HttpProxy, account.Headers, account.Cookie, token)
                       ?? throw new InvalidDataException("Not a playlist: " + account.Address);
                data = new PlaylistData(null, null, null, null, null, PortalType.M3UUrl, null, null);
            }
            var key = account.Name.GetSafeFileName('_');
            data = new PlaylistData(data.AccountInfo, data.Entry, data.VodCategories, data.SeriesCategories,
                Database.ReadFavorites(key), data.EntryType, Database.ReadHideGroups(key), data.Message);
            return new LocalPlayer(account, data, live);
        }

        /// <summary>Shows PleaseWait while the player page loads; Cancel stops it, a failure shows the message box.</summary>
        private async Task RunLoadingAsync(Func<CancellationToken, Task<LocalPlayer>> load)
        {
            using var cancel = new CancellationTokenSource();
            var wait = new PleaseWait();
            wait.CancelClick += (_, _) => cancel.Cancel();
            AddPage(wait);
            try
            {
                var player = await load(cancel.Token);
                cancel.Token.ThrowIfCancellationRequested();
                RemovePage();
                AddPage(player);
            }
            catch (Exception ex)
            {
                RemovePage();
                if (cancel.IsCancellationRequested) return;
                AppSettings.Log.Write("Open failed: " + ex.Message);
                var box = new Controls.MessageBox.MessageBox(ex.Message, LanguageManager.GetLanguageValue("ErrorString"));
                box.ResultClick += (_, _) => RemovePage();
                AddPage(box);
            }
        }
    }

    public static partial class AppSettings
    {
        public static MainWindow Main { get; set; }
    }
}
