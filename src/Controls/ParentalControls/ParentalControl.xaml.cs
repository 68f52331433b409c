/*
 * Code-behind for the PIN panel, in which the typed PIN sits in one of two boxes: a masked box or
 * a plain TextBox, with one shown at a time. The reveal button swaps which box is visible and
 * copies the text across. Set reads the entry through the plain box, compares it with OldPin
 * (which the host assigns), raises the reset or set routed event, and then clears both boxes.
 * Cancel raises its own event and clears the boxes as well.
 */
using libmpv.Extensions;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BelreRen.Controls.ParentalControls
{
    /// <summary>
    /// Interaction logic for ParentalControl.xaml
    /// </summary>
    public partial class ParentalControl : UserControl
    {
        public ParentalControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set_OnClick treats a non-empty value as an existing lock, so only a matching entry
        /// raises ResetPinClick instead of SetPinClick.
        /// </summary>
        public string OldPin { get; set; }
        
        /// <summary>
        /// Filled by Set_OnClick from the typed text before any event is raised, so handlers can
        /// read the entered PIN here.
        /// </summary>
        public string NewPin { get; set; }

        // Cancel
        public static readonly RoutedEvent CancelPinClickEvent = EventManager.RegisterRoutedEvent(
            nameof(CancelPinClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ParentalControl));

        public event RoutedEventHandler CancelPinClick
        {
            add => AddHandler(CancelPinClickEvent, value);
            remove => RemoveHandler(CancelPinClickEvent, value);
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Handlers run before the boxes are cleared, so they still see the typed text.
            RaiseEvent(new RoutedEventArgs(CancelPinClickEvent, this));
            PinBoxMask.Text = StringExtensions.Empty;
            PinBoxMask.Password = StringExtensions.Empty;
            PinBoxUnmask.Text = StringExtensions.Empty;
        }

        // Set
        public static readonly RoutedEvent SetPinClickEvent = EventManager.RegisterRoutedEvent(
            nameof(SetPinClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ParentalControl));

        public event RoutedEventHandler SetPinClick
        {
            add => AddHandler(SetPinClickEvent, value);
            remove => RemoveHandler(SetPinClickEvent, value);
        }

        // Reset
        public static readonly RoutedEvent ResetPinClickEvent = EventManager.RegisterRoutedEvent(
            nameof(ResetPinClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ParentalControl));

        public event RoutedEventHandler ResetPinClick
        {
            add => AddHandler(ResetPinClickEvent, value);
            remove => RemoveHandler(ResetPinClickEvent, value);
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
            // A hidden masked box means plain mode is active, so the plain text is copied back
            // into both Text and Password before switching to masked.
            if (PinBoxMask.Visibility != Visibility.Visible)
            {
                PinBoxMask.Text = PinBoxUnmask.Text;
                PinBoxMask.Password = PinBoxUnmask.Text;
                PinBoxMask.Visibility = Visibility.Visible;
                PinBoxUnmask.Visibility = Visibility.Hidden;
                RevealPathIcon.Data = (Geometry) FindResource("appbar_reveal_hide");
                RevealButtonPin.Height = 17;
                PinBoxMask.Focusable = true;
                PinBoxMask.Focus();
                // Putting the caret at the end lets typing continue after the existing characters.
                PinBoxMask.SelectionStart = PinBoxMask.Text.Length;
            }
            else
            {
                // Only Text is copied here, because the plain box shows the masked box's Text
                // value.
                PinBoxUnmask.Text = PinBoxMask.Text;
                PinBoxUnmask.Visibility = Visibility.Visible;
                PinBoxMask.Visibility = Visibility.Hidden;
                RevealPathIcon.Data = (Geometry) FindResource("appbar_reveal");
                RevealButtonPin.Height = 13;
                PinBoxUnmask.Focusable = true;
                PinBoxUnmask.Focus();
                PinBoxUnmask.SelectionStart = PinBoxUnmask.Text.Length;
            }
        }

        private void Set_OnClick(object sender, RoutedEventArgs e)
        {
            // Only PinBoxUnmask is read below, so the masked box's text is copied over first
            // whenever masked mode is showing.
            if (PinBoxMask.Visibility == Visibility.Visible)
            {
                PinBoxUnmask.Text = PinBoxMask.Text;
            }

            NewPin = PinBoxUnmask.Text;
            // An empty entry raises nothing and leaves both boxes as they are.
            if (!NewPin.IsEmpty())
            {
                // For example, with OldPin "1234", typing "1234" raises ResetPinClick, while
                // typing "9999" raises nothing but still clears the boxes. With no OldPin, any
                // non-empty entry raises SetPinClick.
                if (!OldPin.IsEmpty())
                {
                    // that's a reset
                    if (NewPin == OldPin)
                    {
                        RaiseEvent(new RoutedEventArgs(ResetPinClickEvent, this));
                    }
                }
                else
                {
                    RaiseEvent(new RoutedEventArgs(SetPinClickEvent, this));
                }

                // Clear box
                PinBoxMask.Text = StringExtensions.Empty;
                PinBoxMask.Password = StringExtensions.Empty;
                PinBoxUnmask.Text = StringExtensions.Empty;
            }
        }
    }
}
