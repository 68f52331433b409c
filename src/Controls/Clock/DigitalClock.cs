/*
 * The on-screen clock over the video: shows Hours, Minutes and Seconds as HH:mm:ss in
 * ClockFontSize. The page sets the three values from its timer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelreRen.Controls.Clock
{
    public class DigitalClock : ContentControl
    {
        private readonly TextBlock _text = new TextBlock { Foreground = Brushes.White, FontFamily = new FontFamily("Consolas") };
        private int _hours, _minutes, _seconds;

        public DigitalClock()
        {
            Content = new Border { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), Padding = new Thickness(8, 2, 8, 2), Child = _text };
            Update();
        }

        public double ClockFontSize
        {
            get => _text.FontSize;
            set => _text.FontSize = value > 0 ? value : _text.FontSize;
        }

        public int Hours { get => _hours; set { _hours = value; Update(); } }
        public int Minutes { get => _minutes; set { _minutes = value; Update(); } }
        public int Seconds { get => _seconds; set { _seconds = value; Update(); } }

        private void Update() => _text.Text = $"{_hours:00}:{_minutes:00}:{_seconds:00}";
    }
}
