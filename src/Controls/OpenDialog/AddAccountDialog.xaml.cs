/*
 * Shows an account form that starts filled from an existing Account or blank, and builds a new
 * Account from the entered values when OK is pressed. The constructor copies the account's values
 * into the controls and starts a background logo load, which later swaps the placeholder for the
 * picture on the UI thread. The MAC lives in two overlapping controls, a masked box and a plain
 * text box, and both the reveal button and Yes_Click copy the text between them. Yes_Click either
 * shows an error page and keeps the dialog open, or raises OkClick. Escape, the close glyph and
 * Cancel all go through No_Click, which raises CancelClick.
 */
using BelreRen.Classes;
using BelreRen.Events;
using BelreRen.Extensions;
using BelreRen.Helpers;
using System;
using System.Windows;
using MessageBox = BelreRen.Controls.MessageBox.MessageBox;
using BelreRen.Language;
using System.Windows.Input;
using System.Windows.Controls;
using libmpv.Extensions;

namespace BelreRen.Controls.OpenDialog
{
    public partial class AddAccountDialog
    {
        #region Properties

        /// <summary>
        /// Each Clear command is created in the constructor around one of the parameterless Clear
        /// methods below, so each field can be emptied through a command.
        /// </summary>
        public IRelayCommand NameBoxClearCommand { get; }

        public IRelayCommand AddressBoxClearCommand { get; }

        public IRelayCommand SnBoxClearCommand { get; }

        public IRelayCommand DeviceIdBoxClearCommand { get; }

        public IRelayCommand DeviceId2BoxClearCommand { get; }

        public IRelayCommand FirmwareBoxClearCommand { get; }

        public IRelayCommand StbModelBoxClearCommand { get; }

        public IRelayCommand TimeZoneBoxClearCommand { get; }

        public IRelayCommand HeadersBoxClearCommand { get; }

        public IRelayCommand CookieBoxClearCommand { get; }

        public IRelayCommand UserAgentBoxClearCommand { get; }

        public IRelayCommand PlayerUserAgentBoxClearCommand { get; }

        public IRelayCommand HttpProxyBoxClearCommand { get; }

        /// <summary>
        /// Logo file path copied into Account.Logo on OK. It is reset to empty when the image
        /// cannot be loaded or the default poster is picked, so a logo that failed to show is not
        /// saved.
        /// </summary>
        private string PosterPath { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// isEdit only chooses the header text. Whether the fields are prefilled depends only on
        /// account being non-null.
        /// </summary>
        public AddAccountDialog(Account account, bool isEdit)
        {
            InitializeComponent();

            NameBoxClearCommand = new RelayCommand(NameBoxClear);
            AddressBoxClearCommand = new RelayCommand(AddressBoxClear);
            SnBoxClearCommand = new RelayCommand(SnBoxClear);
            DeviceIdBoxClearCommand = new RelayCommand(DeviceIdBoxClear);
            DeviceId2BoxClearCommand = new RelayCommand(DeviceId2BoxClear);
            FirmwareBoxClearCommand = new RelayCommand(FirmwareBoxClear);
            StbModelBoxClearCommand = new RelayCommand(StbModelBoxClear);
            TimeZoneBoxClearCommand = new RelayCommand(TimeZoneBoxClear);
            HeadersBoxClearCommand = new RelayCommand(HeadersBoxClear);
            CookieBoxClearCommand = new RelayCommand(CookieBoxClear);
            UserAgentBoxClearCommand = new RelayCommand(UserAgentBoxClear);
            PlayerUserAgentBoxClearCommand = new RelayCommand(PlayerUserAgentBoxClear);
            HttpProxyBoxClearCommand = new RelayCommand(HttpProxyBoxClear);

            if (isEdit)
                TbHeader.Text = LanguageManager.GetLanguageValue("EditUserMACString");
            else
                TbHeader.Text = LanguageManager.GetLanguageValue("AddUserMACString");

            if (account is not null)
            {
                tbName.Text = account.Name;
                tbAddress.Text = account.Address;
                // Both MAC controls get the value because either one may be the visible one when
                // OK reads it.
                MacUnmask.Text = account.Mac;
                MacHidden.Text = account.Mac;
                tbSerialNumber.Text = account.SerialNumber;
                tbDeviceId.Text = account.DeviceID;
                tbDeviceId2.Text = account.DeviceID2;
                tbFirmware.Text = account.Firmware;
                tbStbModel.Text = account.StbModel;
                tbTimeZone.Text = account.TimeZone;
                tbHttpHeaders.Text = account.Headers;
                tbHttpCookie.Text = account.Cookie;
                tbUserAgent.Text = account.UserAgent;
                tbPlayerUserAgent.Text = account.PlayerUserAgent;
                tbHttpProxy.Text = account.HttpProxy;
                // Chooses the item by first letter only. "GET", or any value starting with 'G',
                // selects item 0 (GET). Anything else, including an empty string whose
                // FirstOrDefault is '\0', selects item 1 (POST).
                cbRequestMethod.SelectedItem = account.RequestMethod.FirstOrDefault() == 'G' ? cbRequestMethod.Items[0] : cbRequestMethod.Items[1];

                var posterPath = PosterPath = account.Logo;
                if (PosterPath.IsNotEmpty())
                {
                    // The image is loaded off the UI thread, and controls are touched only inside
                    // InvokeOnUI, because WPF elements may only be changed on their dispatcher
                    // thread.
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        var image = await posterPath.LoadImage();
                        DispatcherHelper.InvokeOnUI(() =>
                        {
                            // A later pick or reset has replaced this path, so this load is dropped.
                            if (PosterPath != posterPath) return;
                            if (image is not null)
                            {
                                ViewboxPoster.Visibility = Visibility.Collapsed;
                                PosterImage.Source = image;
                                PosterImage.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                // A logo that cannot be loaded is dropped: PosterPath is cleared
                                // so OK saves no logo, and the placeholder rectangle is shown
                                // again.
                                PosterPath = global::libmpv.Extensions.StringExtensions.Empty;
                                PosterImage.Source = null;
                                PosterImage.Visibility = Visibility.Collapsed;
                                ViewboxPoster.Visibility = Visibility.Visible;
                            }
                        });
                    });
                }

            }
            else
            {
                // Without an account, the request method defaults to POST, the second combo item.
                cbRequestMethod.SelectedItem = cbRequestMethod.Items[1];
            }

            // The Escape handler is attached here and detached again in No_Click.
            PreviewKeyDown += AddAccountDialog_PreviewKeyDown;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Escape cancels exactly like the Cancel button. Null is passed for the event args because
        /// No_Click does not read them.
        /// </summary>
        private void AddAccountDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                No_Click(sender, null);
            }
        }

        /// <summary>
        /// Each Clear method resets one text box to the library's Empty value. The MAC box has no
        /// Clear method.
        /// </summary>
        public void NameBoxClear()
        {
            tbName.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void AddressBoxClear()
        {
            tbAddress.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void SnBoxClear()
        {
            tbSerialNumber.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void DeviceIdBoxClear()
        {
            tbDeviceId.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void DeviceId2BoxClear()
        {
            tbDeviceId2.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void FirmwareBoxClear()
        {
            tbFirmware.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void StbModelBoxClear()
        {
            tbStbModel.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void HeadersBoxClear()
        {
            tbHttpHeaders.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void CookieBoxClear()
        {
            tbHttpCookie.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void TimeZoneBoxClear()
        {
            tbTimeZone.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void UserAgentBoxClear()
        {
            tbUserAgent.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void PlayerUserAgentBoxClear()
        {
            tbPlayerUserAgent.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        public void HttpProxyBoxClear()
        {
            tbHttpProxy.Text = global::libmpv.Extensions.StringExtensions.Empty;
        }

        /// <summary>
        /// The close glyph in the header acts as Cancel.
        /// </summary>
        private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            No_Click(sender, null);
        }

        /// <summary>
        /// Gives the page keyboard focus once it is loaded, so PreviewKeyDown sees Escape without
        /// the user clicking a field first.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // When the masked box is showing, its text may be newer than MacUnmask's, so it is
            // copied across. The MAC is then read from MacUnmask alone.
            if (MacHidden.Visibility == Visibility.Visible)
                MacUnmask.Text = MacHidden.Text;

            var txMac = MacUnmask.Text;

            // Checks run in order and only the first failure is reported. An empty name wins over
            // a bad address, which wins over a bad MAC; for example, a blank name with a bad MAC
            // shows only the name message.
            string msg = null;
            if (tbName.Text.IsEmpty())
                msg = LanguageManager.GetLanguageValue("NameMessage");
            else if (!tbAddress.Text.IsValidPortal())
                msg = LanguageManager.GetLanguageValue("AddressMessage");
            else if (!txMac.IsValidMac())
                msg = LanguageManager.GetLanguageValue("MACMessage");

            if (!msg.IsEmpty())
            {
                // The error is shown as a page added to the main window, with SetBlurEffect called
                // before it appears. Its ResultClick removes that page and calls SetBlurEffect
                // again.
                DispatcherHelper.CheckInvokeOnUI(() =>
                {
                    var frmBox = new Controls.MessageBox.MessageBox(msg, "User Error");
                    frmBox.ResultClick += (_, _) =>
                    {
                        DispatcherHelper.CheckInvokeOnUI(() =>
                        {
                            MainWindow.RemovePage();
                            MainWindow.SetBlurEffect();
                        });
                    };
                    MainWindow.SetBlurEffect();
                    MainWindow.AddPage(frmBox);
                });
                // Returning here keeps this dialog open with its input intact and raises no event.
                return;
            }

            // Reads the selected item's Content text. An empty result falls back to "POST".
            var requestMethod = ((ComboBoxItem)cbRequestMethod.SelectedItem).Content as string;
            if (requestMethod.IsEmpty())
            {
                requestMethod = "POST";
            }

            // The form has no username or password fields, so those are set empty. All other
            // values are copied straight from the controls without trimming.
            var account = new Account
            {
                Name = tbName.Text,
                Logo = PosterPath,
                Address = tbAddress.Text,
                Mac = txMac,
                Username = global::libmpv.Extensions.StringExtensions.Empty,
                Password = global::libmpv.Extensions.StringExtensions.Empty,
                SerialNumber = tbSerialNumber.Text,
                DeviceID = tbDeviceId.Text,
                DeviceID2 = tbDeviceId2.Text,
                Firmware = tbFirmware.Text,
                StbModel = tbStbModel.Text,
                TimeZone = tbTimeZone.Text,
                UserAgent = tbUserAgent.Text,
                PlayerUserAgent = tbPlayerUserAgent.Text,
                Headers = tbHttpHeaders.Text,
                Cookie = tbHttpCookie.Text,
                HttpProxy = tbHttpProxy.Text,
                RequestMethod = requestMethod,
            };
            // The dialog does not close itself on OK. Removing it is left to OkClick subscribers.
            OkClickEvent?.Invoke(this, new AccountEventArgs(account, null));
        }

        /// <summary>
        /// Private backing delegates with public add/remove accessors let outside code subscribe
        /// while only this class raises the events.
        /// </summary>
        private event EventHandler CancelClickEvent;
        public event EventHandler CancelClick
        {
            add => CancelClickEvent += value;
            remove => CancelClickEvent -= value;
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            // The Escape handler is detached before CancelClick is raised, so a later Escape does
            // not raise it again through this handler.
            PreviewKeyDown -= AddAccountDialog_PreviewKeyDown;
            CancelClickEvent?.Invoke(this, new EventArgs());
        }

        private event AccountEventHandler OkClickEvent;
        public event AccountEventHandler OkClick
        {
            add => OkClickEvent += value;
            remove => OkClickEvent -= value;
        }


        /// <summary>
        /// Switches between the masked and the plain MAC box, copying the text into whichever one
        /// becomes visible. Hidden rather than Collapsed keeps the grid cell sized while the two
        /// swap. The icon and button height follow the state, and the caret is moved to the end of
        /// the text.
        /// </summary>
        private void RevealButtonMac_OnClick(object sender, RoutedEventArgs e)
        {
            //change button icon depending on passwordBox visibility state
            if (MacHidden.Visibility != Visibility.Visible)
            {
                MacHidden.Text = MacUnmask.Text;
                // Both Text and Password are set so the masked box holds the value either way. The
                // reverse toggle and Yes_Click read Text.
                MacHidden.Password = MacUnmask.Text;
                MacHidden.Visibility = Visibility.Visible;
                MacUnmask.Visibility = Visibility.Hidden;
                RevealPathIcon.Data = (System.Windows.Media.Geometry)FindResource("appbar_reveal_hide");
                RevealButtonMac.Height = 16;
                MacHidden.Focusable = true;
                MacHidden.Focus();
                MacHidden.SelectionStart = MacHidden.Text.Length;
            }
            else
            {
                MacUnmask.Text = MacHidden.Text;
                MacUnmask.Visibility = Visibility.Visible;
                MacHidden.Visibility = Visibility.Hidden;
                RevealPathIcon.Data = (System.Windows.Media.Geometry)FindResource("appbar_reveal");
                RevealButtonMac.Height = 12;
                MacUnmask.Focusable = true;
                MacUnmask.Focus();
                MacUnmask.SelectionStart = MacUnmask.Text.Length;
            }
        }
        /// <summary>
        /// Hover highlight for the reveal button; OnMouseLeave restores the icon background brush.
        /// </summary>
        private void RevealButtonMac_OnMouseEnter(object sender, MouseEventArgs e)
        {
            RevealButtonMac.Background = (System.Windows.Media.SolidColorBrush)FindResource("AccentColorBrushKey");
        }

        private void RevealButtonMac_OnMouseLeave(object sender, MouseEventArgs e)
        {
            RevealButtonMac.Background = (System.Windows.Media.Brush)FindResource("IconBackgroundBrushKey");
        }

        /// <summary>
        /// Plays a copy of the Rotate storyboard, a 0 to 360 degree turn over 0.5 s, on the reload
        /// icon. It then drops the logo and shows the placeholder, so OK afterwards saves an empty
        /// Logo.
        /// </summary>
        private void DefaultPosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            var sb = (System.Windows.Media.Animation.Storyboard)FindResource("Rotate");
            sb?.Clone().Begin(ReloadDefaultImage);
            PosterPath = global::libmpv.Extensions.StringExtensions.Empty;
            PosterImage.Source = null;
            PosterImage.Visibility = Visibility.Collapsed;
            ViewboxPoster.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Single-file image picker owned by the main window. Only a confirmed choice changes
        /// PosterPath.
        /// </summary>
        private void PosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            var ofdPoster = new libmpv.VistaDialog.VistaOpenFileDialog
            {
                Multiselect = false,
                Title = "Select Image...",
                RestoreDirectory = true,
                Filter = "Image Files (*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tiff)|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tiff"
            };
            if (ofdPoster.ShowDialog(AppSettings.Main).Value)
            {
                // PosterPath is set before the load finishes, then cleared again if the file
                // cannot be loaded.
                var posterPath = PosterPath = ofdPoster.FileName;
                // Same background load and fallback as in the constructor: an unreadable file
                // restores the placeholder and leaves no logo.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    var image = await posterPath.LoadImage();
                    DispatcherHelper.InvokeOnUI(() =>
                    {
                        // A later pick or reset has replaced this path, so this load is dropped.
                        if (PosterPath != posterPath) return;
                        if (image is not null)
                        {
                            ViewboxPoster.Visibility = Visibility.Collapsed;
                            PosterImage.Source = image;
                            PosterImage.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            PosterPath = global::libmpv.Extensions.StringExtensions.Empty;
                            PosterImage.Source = null;
                            PosterImage.Visibility = Visibility.Collapsed;
                            ViewboxPoster.Visibility = Visibility.Visible;
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Opens the link with the system's default handler and marks the event handled, so the
        /// hosting frame does not navigate the page itself.
        /// </summary>
        private void Hyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
        #endregion
    }
}
