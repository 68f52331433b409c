/*
 * Shows a PIN prompt as a page on the given LocalPlayer and returns the user's choice to an
 * awaiting caller. Show adds the page on the UI thread, and a thread-pool task then polls the
 * static _result every 100 ms until a button handler sets it. It then removes the page and resets
 * _result to null before returning the answer. Unlock answers Yes only for a non-empty exact match
 * and No otherwise, while Cancel answers Cancel. A masked box and an unmasked box hold the entry,
 * and the reveal button swaps which one is visible.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using libmpv.Extensions;
using BelreRen.Controls.MessageBox;
using BelreRen.Helpers;
using BelreRen.Language;
using BelreRen.Pages.VideoPlayer;

namespace BelreRen.Controls.OpenDialog
{
    public partial class PinDialog
    {
        private readonly string _pinPassword;
        /// <summary>
        /// Static, so one pending answer is shared by every PinDialog instance and every Show call;
        /// null means no button has been pressed yet.
        /// </summary>
        private static MsgBoxResult? _result;

        public PinDialog(string password)
        {
            InitializeComponent();

            _pinPassword = password;
        }

        public static async Task<MsgBoxResult> Show(string password, LocalPlayer localPlayer)
        {
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                var dialog = new PinDialog(password);
                localPlayer.AddPage(dialog);
            });

            return await Task.Run(() =>
            {
                // The wait blocks a thread-pool thread, checking every 100 ms, and has no timeout;
                // it ends only when a button sets _result.
                while (true)
                {
                    if (_result.HasValue)
                        break;
                    Task.Delay(100).Wait();
                }

                DispatcherHelper.InvokeOnUI(() =>
                {
                    localPlayer.RemovePage();
                });

                // The answer is copied before _result is reset to null, so the next Show call
                // starts waiting from scratch.
                var res = _result;
                _result = null;

                // ReSharper disable once PossibleInvalidOperationException
                return res.Value;
            });
        }

        private void RevealButtonPin_OnMouseEnter(object sender, MouseEventArgs e)
        {
            RevealButtonPin.Background = (SolidColorBrush) FindResource("AccentColorBrushKey");
        }

        private void RevealButtonPin_OnMouseLeave(object sender, MouseEventArgs e)
        {
            RevealButtonPin.Background = (Brush) FindResource("IconBackgroundBrushKey");
        }

        private void RevealButtonPin_OnClick(object sender, RoutedEventArgs e)
        {
            // Whichever box is about to become visible first receives the text from the other box,
            // so the entry survives each toggle.
            if (PinBox.Visibility != Visibility.Visible)
            {
                PinBox.Text = PinBoxUnmask.Text;
                PinBox.Password = PinBoxUnmask.Text;
                PinBox.Visibility = Visibility.Visible;
                PinBoxUnmask.Visibility = Visibility.Hidden;

                RevealPathIcon.Data = (Geometry) FindResource("appbar_reveal_hide");
                // The button height is changed along with the icon, 17 for the hide icon and 13
                // for the reveal icon.
                RevealButtonPin.Height = 17;
                PinBox.Focusable = true;
                PinBox.Focus();
                PinBox.SelectionStart = PinBox.Text.Length;
            }
            else
            {
                PinBoxUnmask.Text = PinBox.Text;
                PinBoxUnmask.Visibility = Visibility.Visible;
                PinBox.Visibility = Visibility.Hidden;

                RevealPathIcon.Data = (Geometry) FindResource("appbar_reveal");
                RevealButtonPin.Height = 13;
                PinBoxUnmask.Focusable = true;
                PinBoxUnmask.Focus();
                PinBoxUnmask.SelectionStart = PinBoxUnmask.Text.Length;
            }
        }

        private void Unlock_OnClick(object sender, RoutedEventArgs e)
        {
            // PinBoxUnmask.Text is made the single source of the entry, whichever box the user
            // typed into.
            if (PinBox.Visibility == Visibility.Visible)
            {
                PinBoxUnmask.Text = PinBox.Text;
            }

            var enteredPassword = PinBoxUnmask.Text;
            // The comparison is an exact, case-sensitive string match; an empty entry answers No
            // even if the stored PIN is also empty.
            if (enteredPassword.IsNotEmpty() && enteredPassword == _pinPassword)
            {
                _result = MsgBoxResult.Yes;
            }
            else
            {
                _result = MsgBoxResult.No;
            }
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            _result = MsgBoxResult.Cancel;
        }
    }
}
