/*
 * Displays a player message in a rounded, semi-transparent box. Callers set the bindable
 * NotifySource dependency property. Its change callback copies the value into NotificationText,
 * which raises PropertyChanged for the TextBlock bound in the XAML. NotifyFontSize sets the text
 * size through a separate binding and defaults to 18.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using libmpv.Extensions;

namespace BelreRen.Controls.Notification
{
    /// <inheritdoc cref="UserControl" />
    /// <summary>
    /// Interaction logic for PlayerNotifications.xaml
    /// </summary>
    public partial class PlayerNotifications : INotifyPropertyChanged
    {
        private string _notificationText = string.Empty;

        public PlayerNotifications()
        {
            InitializeComponent();
        }
       
        public double NotifyFontSize
        {
            get => (double)GetValue(NotifyFontSizeProperty);
            set => SetValue(NotifyFontSizeProperty, value);
        }
        /// <summary>
        /// The default of 18 is written as (double)18 because the metadata default must match the
        /// registered double type exactly.
        /// </summary>
        public static readonly DependencyProperty NotifyFontSizeProperty = DependencyProperty.Register(
            "NotifyFontSize", typeof(double), typeof(PlayerNotifications),
            new PropertyMetadata((double)18));

        /// <summary>
        /// Runs on every change to NotifySource and forwards the new value to the bound
        /// NotificationText.
        /// </summary>
        private static void OnNotifySourceChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            var v = (PlayerNotifications)obj;

            var text = args.NewValue as string;
            // A value that IsEmpty reports as empty is stored as string.Empty, so the bound text
            // never holds that value as-is.
            v.NotificationText = !text.IsEmpty() ? text : string.Empty;
        }

        public string NotificationText
        {
            get => _notificationText;
            set
            {
                _notificationText = value;
                // PropertyChanged is raised on every assignment, even when the text is unchanged.
                OnNotifyPropertyChanged("NotificationText");
            }
        }

        public string NotifySource
        {
            get => (string)GetValue(NotifySourceProperty);
            set => SetValue(NotifySourceProperty, value);
        }

        public static readonly DependencyProperty NotifySourceProperty = DependencyProperty.Register(
            "NotifySource", typeof(string), typeof(PlayerNotifications),
            new FrameworkPropertyMetadata(string.Empty, OnNotifySourceChanged));

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnNotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
