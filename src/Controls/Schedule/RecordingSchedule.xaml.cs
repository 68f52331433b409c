/*
 * Lets the user pick a start and end date and time for a recording, with check boxes that say
 * whether each is used. The date pickers update StartDate and EndDate as soon as they change. The
 * hour, minute and check box values are copied into the public properties only when OK is clicked,
 * just before OkRecClick is raised. Cancel raises CancelRecClick from either a button or a mouse
 * handler and copies nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelreRen.Language;

namespace BelreRen.Controls.Schedule
{
    /// <summary>
    /// Interaction logic for RecordingSchedule.xaml
    /// </summary>
    public partial class RecordingSchedule
    {
        /// <summary>
        /// Both times start at the current moment and the start box is ticked; BoxIsEnd is not set
        /// here.
        /// </summary>
        public RecordingSchedule()
        {
            InitializeComponent();
            OkButton.Content = LanguageManager.GetLanguageValue("OkString");
            CancelButton.Content = LanguageManager.GetLanguageValue("CancelString");
            var now = DateTime.Now;
            BoxIsStart.IsChecked = true;
            StartDatePicker.SelectedDate = now;
            EndDatePicker.SelectedDate = now;
            StartDate = now;
            EndDate = now;
            NumUpDownStartHour.Value = now.Hour;
            NumUpDownStartMin.Value = now.Minute;
            NumUpDownEndHour.Value = now.Hour;
            NumUpDownEndMin.Value = now.Minute;
        }

        /// <summary>
        /// Resets the controls for a new schedule and, unlike the constructor, also unticks
        /// BoxIsEnd. The hour, minute and flag properties keep their earlier values until OK is
        /// clicked.
        /// </summary>
        public void SetNewSchedule()
        {
            var now = DateTime.Now;
            BoxIsStart.IsChecked = true;
            BoxIsEnd.IsChecked = false;
            StartDatePicker.SelectedDate = now;
            EndDatePicker.SelectedDate = now;
            StartDate = now;
            EndDate = now;
            NumUpDownStartHour.Value = now.Hour;
            NumUpDownStartMin.Value = now.Minute;
            NumUpDownEndHour.Value = now.Hour;
            NumUpDownEndMin.Value = now.Minute;
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// These are filled only from the up-down controls in OkCancelButtonOnClick, so they stay
        /// zero until OK is first clicked.
        /// </summary>
        public int StartHour { get; set; }
        public int StartMinute { get; set; }

        public int EndHour { get; set; }
        public int EndMinute { get; set; }

        public bool IsEnd { get; set; }
        public bool IsStart { get; set; }

        #region Events
        public static readonly RoutedEvent CancelRecClickEvent = EventManager.RegisterRoutedEvent("CancelRecClick",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RecordingSchedule));

        public static readonly RoutedEvent OkRecClickEvent = EventManager.RegisterRoutedEvent("OkRecClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RecordingSchedule));

        // Provide CLR accessors for the event 
        public event RoutedEventHandler CancelRecClick
        {
            add => AddHandler(CancelRecClickEvent, value);
            remove => RemoveHandler(CancelRecClickEvent, value);
        }
        public event RoutedEventHandler OkRecClick
        {
            add => AddHandler(OkRecClickEvent, value);
            remove => RemoveHandler(OkRecClickEvent, value);
        }
        #endregion Events


        /// <summary>
        /// Each value is copied only if its control holds one, so an empty control keeps the
        /// property's previous value; a cleared end-hour box leaves EndHour unchanged. Every
        /// property is set before OkRecClick is raised, so handlers read the new values.
        /// </summary>
        private void OkCancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (NumUpDownStartHour.Value.HasValue)
                StartHour = (int)NumUpDownStartHour.Value;

            if (NumUpDownStartMin.Value.HasValue)
                StartMinute = (int)NumUpDownStartMin.Value;

            if (NumUpDownEndHour.Value.HasValue)
                EndHour = (int)NumUpDownEndHour.Value;

            if (NumUpDownEndMin.Value.HasValue)
                EndMinute = (int)NumUpDownEndMin.Value;

            if (BoxIsStart.IsChecked.HasValue)
                IsStart = BoxIsStart.IsChecked.Value;

            if (BoxIsEnd.IsChecked.HasValue)
                IsEnd = BoxIsEnd.IsChecked.Value;

            if (StartDatePicker.SelectedDate.HasValue)
                StartDate = StartDatePicker.SelectedDate.Value;

            if (EndDatePicker.SelectedDate.HasValue)
                EndDate = EndDatePicker.SelectedDate.Value;

            RaiseEvent(new RoutedEventArgs(OkRecClickEvent, this));
        }

        private void RecCancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelRecClickEvent, this));
        }

        /// <summary>
        /// Keeps StartDate in step with the picker; clearing the picker leaves the last chosen date
        /// in place.
        /// </summary>
        private void StartDatePicker_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (StartDatePicker.SelectedDate.HasValue)
                StartDate = StartDatePicker.SelectedDate.Value;
        }
        private void EndDatePicker_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EndDatePicker.SelectedDate.HasValue)
                EndDate = EndDatePicker.SelectedDate.Value;
        }

        /// <summary>
        /// Handles cancel from a mouse button and raises the same cancel event as
        /// RecCancelButtonOnClick.
        /// </summary>
        private void RecordingCancelButtonOnClick(object sender, MouseButtonEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelRecClickEvent, this));
        }
    }
}
