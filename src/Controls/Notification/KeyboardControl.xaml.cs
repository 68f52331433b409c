/*
 * Keyboard-help overlay that signals its own dismissal through the bubbling CancelKeyboardClick
 * routed event, so an ancestor element can hide it. The event is raised both by the Close button
 * and by Escape, which is caught at preview level in the XAML.
 */
using System.Windows;
using System.Windows.Input;

namespace BelreRen.Controls.Notification
{
    /// <summary>
    /// Interaction logic for KeyboardControl.xaml
    /// </summary>
    public partial class KeyboardControl
    {
        public KeyboardControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Because the routing strategy is Bubble, any containing element can handle the event
        /// without a reference to this control.
        /// </summary>
        public static readonly RoutedEvent CancelKeyboardClickEvent =
            EventManager.RegisterRoutedEvent("CancelKeyboardClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(KeyboardControl));

        public event RoutedEventHandler CancelKeyboardClick
        {
            add => AddHandler(CancelKeyboardClickEvent, value);
            remove => RemoveHandler(CancelKeyboardClickEvent, value);
        }

        private void InfoCancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelKeyboardClickEvent, this));
        }

        private void KeyboardControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Null event args are passed because the click handler does not read them.
            if (e.Key == Key.Escape) InfoCancelButtonOnClick(this, null);
        }
    }
}
