/*
 * The short programme guide of the playing channel: its logo and name over the page's
 * EpgListItems. Close raises CancelClick.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelreRen.Controls.Epg
{
    public partial class EpgView : UserControl
    {
        public static readonly RoutedEvent CancelClickEvent =
            EventManager.RegisterRoutedEvent("CancelClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EpgView));

        public event RoutedEventHandler CancelClick
        {
            add => AddHandler(CancelClickEvent, value);
            remove => RemoveHandler(CancelClickEvent, value);
        }

        public EpgView()
        {
            InitializeComponent();
        }

        public string EpgChannelName { get => ChannelText.Text; set => ChannelText.Text = value; }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e) => RaiseEvent(new RoutedEventArgs(CancelClickEvent, this));
    }
}
