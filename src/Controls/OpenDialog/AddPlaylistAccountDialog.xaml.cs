/*
 * Collects a playlist source in an overlay page: a name, a location, a logo image and HTTP
 * settings, optionally pre-filled from an existing Account. Logo images load on a thread-pool task
 * and are applied back on the UI thread. When loading yields no image, PosterPath is cleared, so
 * the saved account keeps only a logo that loaded. OK checks the name and then the location, and
 * shows a blurred message page if either is missing; otherwise it builds a new Account and hands
 * it to OkClick subscribers. Escape, the close glyph and the Cancel button all go through
 * No_Click, which raises CancelClick; removing this page is left to those subscribers.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using libmpv.Extensions;
using libmpv.VistaDialog;
using BelreRen.Classes;
using BelreRen.Controls.MessageBox;
using BelreRen.Events;
using BelreRen.Extensions;
using BelreRen.Helpers;
using BelreRen.Language;
using BelreRen.Pages;


namespace BelreRen.Controls.OpenDialog
{
    /// <summary>
    /// Interaction logic for AddPlaylistAccountDialog.xaml
    /// </summary>
    public partial class AddPlaylistAccountDialog
    {
       
        private event EventHandler CancelClickEvent;
        /// <summary>
        /// Logo file path copied into Account.Logo on OK; an empty value means the placeholder icon
        /// in ViewboxPoster is shown instead of PosterImage.
        /// </summary>
        private string PosterPath { get; set; }

        public event EventHandler CancelClick
        {
            add => CancelClickEvent += value;
            remove => CancelClickEvent -= value;
        }

        /// <summary>
        /// Raised only after Yes_Click validation passes, carrying the freshly built Account.
        /// </summary>
        private event AccountEventHandler OkClickEvent;

        public event AccountEventHandler OkClick
        {
            add => OkClickEvent += value;
            remove => OkClickEvent -= value;
        }

        /// <summary>
        /// The clear commands are bound by name from the XAML "x" buttons next to each text box;
        /// each one just empties its box.
        /// </summary>
        public IRelayCommand NameBoxClearCommand { get; }

        public IRelayCommand UserAgentBoxClearCommand { get; }

        public IRelayCommand PlayerUserAgentBoxClearCommand { get; }

        public IRelayCommand HeadersBoxClearCommand { get; }

        public IRelayCommand CookieBoxClearCommand { get; }

        public IRelayCommand HttpProxyBoxClearCommand { get; }

        public AddPlaylistAccountDialog(Account account, bool isEdit)
        {
            InitializeComponent();

            // The command properties are get-only, so they can only be assigned here in the
            // constructor.
            NameBoxClearCommand = new RelayCommand(NameBoxClear);
            UserAgentBoxClearCommand = new RelayCommand(UserAgentBoxClear);
            PlayerUserAgentBoxClearCommand = new RelayCommand(PlayerUserAgentBoxClear);
            HeadersBoxClearCommand = new RelayCommand(HeadersBoxClear);
            CookieBoxClearCommand = new RelayCommand(CookieBoxClear);
            HttpProxyBoxClearCommand = new RelayCommand(HttpProxyBoxClear);

            // isEdit only chooses the localized header text; the fields are filled from account in
            // either mode.
            if (isEdit)
            {
                TbHeader.Text = LanguageManager.GetLanguageValue("EditUserPlaylistString");
            }
            else
            {
                TbHeader.Text = LanguageManager.GetLanguageValue("AddUserPlaylistString");
            }

            // A null account leaves every box empty, which is the plain add case.
            if (account != null)
            {
                tbName.Text = account.Name;
                tbLocation.Text = account.Address;
                tbUserAgent.Text = account.UserAgent;
                tbPlayerUserAgent.Text = account.PlayerUserAgent;
                tbHttpHeaders.Text = account.Headers;
                tbHttpCookie.Text = account.Cookie;
                tbHttpProxy.Text = account.HttpProxy;

                var posterPath = PosterPath = account.Logo;
                if (PosterPath.IsNotEmpty())
                {
                    // The image is loaded off the UI thread, and only the control updates are
                    // marshalled back through DispatcherHelper.InvokeOnUI.
                    Task.Run(async () =>
                    {
                        var imageSource = await BitmapExtensions.LoadImage(posterPath);

                        DispatcherHelper.InvokeOnUI(() =>
                        {
                            // A later pick or reset has replaced this path, so this load is dropped.
                            if (PosterPath != posterPath) return;
                            if (imageSource != null)
                            {
                                ViewboxPoster.Visibility = Visibility.Hidden;
                                PosterImage.Source = imageSource;
                                PosterImage.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                // A logo that fails to load is dropped from PosterPath, so OK will
                                // save an empty Logo rather than the unusable path.
                                PosterPath = string.Empty;
                                PosterImage.Source = null;
                                PosterImage.Visibility = Visibility.Hidden;
                                ViewboxPoster.Visibility = Visibility.Visible;
                            }
                        });
                    });
                }
            }

            // Escape is caught at preview level so it cancels the dialog even while a text box has
            // focus.
            this.PreviewKeyDown += AddPlaylistAccountDialog_PreviewKeyDown;
        }

        private void AddPlaylistAccountDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Null event args are passed because No_Click does not read them.
            if (e.Key == Key.Escape) No_Click(sender, null);
        }

        public void NameBoxClear()
        {
            tbName.Text = string.Empty;
        }

        public void UserAgentBoxClear()
        {
            tbUserAgent.Text = string.Empty;
        }

        public void PlayerUserAgentBoxClear()
        {
            tbPlayerUserAgent.Text = string.Empty;
        }

        public void HeadersBoxClear()
        {
            tbHttpHeaders.Text = string.Empty;
        }

        public void CookieBoxClear()
        {
            tbHttpCookie.Text = string.Empty;
        }

        public void HttpProxyBoxClear()
        {
            tbHttpProxy.Text = string.Empty;
        }

        private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            No_Click(sender, null);
        }

        /// <summary>
        /// Gives the page keyboard focus once it is laid out, so PreviewKeyDown sees Escape without
        /// a click first.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }

        private void ChooseButton_OnClick(object sender, RoutedEventArgs e)
        {
            VistaOpenFileDialog openDialog = new VistaOpenFileDialog()
            {
                Multiselect = false,
                Title = @"Open File...",
                RestoreDirectory = true,
                Filter = @"Playlist Files (*.m3u;*.m3u8)|*.m3u;*.m3u8|All Files (*.*)|*.*"
            };

            // Seeds the picker with the folder of the current location, so for "C:\lists\tv.m3u"
            // it starts at "C:\lists".
            if (tbLocation.Text.IsNotEmpty())
            {
                try
                {
                    // Path.GetDirectoryName throws on text with invalid path characters, such as a
                    // URL with a query; in that case the picker simply opens without a starting
                    // folder.
                    openDialog.FileName = Path.GetDirectoryName(tbLocation.Text);
                }
                catch
                {
                    // ignored
                }
            }

            // ShowDialog returns a nullable bool; GetValueOrDefault treats null the same as a
            // cancel, leaving the location unchanged.
            if (openDialog.ShowDialog(AppSettings.Main).GetValueOrDefault())
            {
                tbLocation.Text = openDialog.FileName;
            }
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            string msg = null;

            // The name is checked before the location, so only one message is shown even when both
            // are empty.
            if (tbName.Text.IsEmpty())
            {
                msg = LanguageManager.GetLanguageValue("NameMessage");
            }
            else if (tbLocation.Text.IsEmpty())
            {
                msg = LanguageManager.GetLanguageValue("LocationMessage");
            }

            // msg stays null when both required fields are filled, which skips the error page and
            // goes on to build the account.
            if (!msg.IsEmpty())
            {
                DispatcherHelper.CheckInvokeOnUI(() =>
                {
                    // The error is shown as a page on the main window; its ResultClick handler
                    // removes that page and calls SetBlurEffect again.
                    var dialog = new MessageBox.MessageBox(msg, @"User Error");
                    dialog.ResultClick += (o, args) =>
                    {
                        DispatcherHelper.CheckInvokeOnUI(() =>
                        {
                            MainWindow.RemovePage();
                            MainWindow.SetBlurEffect();
                        });
                    };

                    // The blur is applied before the message page is added.
                    MainWindow.SetBlurEffect();
                    MainWindow.AddPage(dialog);
                });
                return;
            }

            // Only name, logo, location and the HTTP fields come from the form; the device and
            // login fields are always empty strings, and the request method is fixed to GET.
            var account = new Account
            {
                Name = tbName.Text,
                Logo = PosterPath,
                Address = tbLocation.Text,

                Mac = string.Empty,
                Username = string.Empty,
                Password = string.Empty,
                SerialNumber = string.Empty,
                DeviceID = string.Empty,
                DeviceID2 = string.Empty,
                Firmware = string.Empty,
                StbModel = string.Empty,
                TimeZone = string.Empty,

                UserAgent = tbUserAgent.Text,
                PlayerUserAgent = tbPlayerUserAgent.Text,
                Headers = tbHttpHeaders.Text,
                Cookie = tbHttpCookie.Text,
                HttpProxy = tbHttpProxy.Text,

                RequestMethod = "GET"
            };

            // A new Account object is built on each OK; the second argument of AccountEventArgs is
            // always null here.
            OkClickEvent?.Invoke(this, new AccountEventArgs(account, null));
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            PreviewKeyDown -= AddPlaylistAccountDialog_PreviewKeyDown;
            // Every cancel route ends here and only notifies subscribers; the page itself is left
            // in place.
            CancelClickEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Plays a clone of the Rotate storyboard, a 0 to 360 degree turn over half a second, on
        /// the reset icon, then clears the logo back to the placeholder.
        /// </summary>
        private void DefaultPosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            ((Storyboard)FindResource("Rotate"))?.Clone().Begin(ReloadDefaultImage);

            PosterPath = string.Empty;
            PosterImage.Source = null;
            PosterImage.Visibility = Visibility.Hidden;
            ViewboxPoster.Visibility = Visibility.Visible;
        }

        private void PosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            VistaOpenFileDialog openDialog = new VistaOpenFileDialog()
            {
                Multiselect = false,
                Title = @"Select Image...",
                RestoreDirectory = true,
                Filter = @"Image Files (*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tiff)|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tiff"
            };

            if (openDialog.ShowDialog(AppSettings.Main).GetValueOrDefault())
            {
                // PosterPath is set before loading starts and is cleared in the UI callback if the
                // file does not give an image.
                var posterPath = PosterPath = openDialog.FileName;
                Task.Run(async () =>
                {
                    var imageSource = await BitmapExtensions.LoadImage(posterPath);

                    DispatcherHelper.InvokeOnUI(() =>
                    {
                        // A later pick or reset has replaced this path, so this load is dropped.
                        if (PosterPath != posterPath) return;
                        if (imageSource != null)
                        {
                            ViewboxPoster.Visibility = Visibility.Hidden;
                            PosterImage.Source = imageSource;
                            PosterImage.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            PosterPath = string.Empty;
                            PosterImage.Source = null;
                            PosterImage.Visibility = Visibility.Hidden;
                            ViewboxPoster.Visibility = Visibility.Visible;
                        }
                    });
                });
            }
        }
    }
}
