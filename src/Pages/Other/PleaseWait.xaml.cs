/*
 * Shows a waiting screen with a Cancel button. The loading indicator runs only while it sits in
 * the visual tree: its IsActive is bound to IsArcsActive, which the Loaded handler turns on and
 * the Unloaded handler turns off. The page is its own DataContext, so the binding reads
 * IsArcsActive from this instance. Owners learn of cancellation through the bubbling CancelClick
 * routed event.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BelreRen.Annotations;

namespace BelreRen.Pages.Other
{
    /// <summary>
    /// Interaction logic for PleaseWait.xaml
    /// </summary>
    public partial class PleaseWait : Page,INotifyPropertyChanged
    {
        private bool _isArcsActive;
        public static readonly RoutedEvent CancelClickEvent =
            EventManager.RegisterRoutedEvent("CancelClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PleaseWait));

	    public event RoutedEventHandler CancelClick
	    {
		    add => AddHandler(CancelClickEvent, value);
		    remove => RemoveHandler(CancelClickEvent, value);
	    }


		public PleaseWait()
        {
			DataContext = this;
			InitializeComponent();
        }

        private void Loading_Loaded(object sender, RoutedEventArgs e)
        {
            IsArcsActive = true;
        }

        private void Loading_Unloaded(object sender, RoutedEventArgs e)
		{
			if (IsArcsActive) IsArcsActive = false;
		}
		public bool IsArcsActive
        {
            get => _isArcsActive;
            set
	        {
		        // PropertyChanged is raised only on a real change, so setting the same value again
		        // notifies no one.
		        if (_isArcsActive != value)
		        {
			        _isArcsActive = value;
			        RaisePropertyChanged(nameof(IsArcsActive));
		        }
	        }
        }

		private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
	        // The event is raised with this page as its source and bubbles up, so an ancestor
	        // element can handle CancelClick through the routed event system as well as through
	        // the event accessor.
	        RaiseEvent(new RoutedEventArgs(CancelClickEvent, this));
        }

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
