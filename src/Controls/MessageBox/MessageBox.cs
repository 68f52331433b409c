using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using BelreRen.Language;
using libthemes;

namespace BelreRen.Controls.MessageBox
{
    /// <summary>
    /// Buttons used when displaying message box.
    /// </summary>
    public enum MsgBoxButtons
    {
        /// <summary>
        /// Show Yes No Cancel buttons.
        /// </summary>
        YesNoCancel
    }

    /// <summary>
    /// Result returned when message box closes.
    /// </summary>
    public enum MsgBoxResult
    {
        /// <summary>
        /// Yes was pressed.
        /// </summary>
        Yes,

        /// <summary>
        /// No was pressed.
        /// </summary>
        No,

        /// <summary>
        /// Cancel was pressed.
        /// </summary>
        Cancel
    }

    /// <summary>
    /// Signature for a message box result handler.
    /// </summary>
    public delegate void MsgBoxEventHandler(object sender, MsgBoxEventArgs e);

    public class MsgBoxEventArgs : EventArgs
    {
        public MsgBoxEventArgs(MsgBoxResult result) => Result = result;

        public MsgBoxResult Result { get; }
    }

    /// <summary>
    /// A page with a title, a message and its buttons, shown on the main window. A click raises
    /// ResultClick once; the handler removes the page. Without buttons given, one OK button
    /// answers Yes.
    /// </summary>
    public class MessageBox : Page
    {
        public event MsgBoxEventHandler ResultClick;

        public MessageBox(string message, string title)
            : this(message, title, new[] { (LanguageManager.GetLanguageValue("OkString"), MsgBoxResult.Yes) })
        {
        }

        public MessageBox(string message, string title, MsgBoxButtons buttons)
            : this(message, title, new[] { (LanguageManager.GetLanguageValue("YesString"), MsgBoxResult.Yes), (LanguageManager.GetLanguageValue("NoString"), MsgBoxResult.No), (LanguageManager.GetLanguageValue("CancelString"), MsgBoxResult.Cancel) })
        {
        }

        private MessageBox(string message, string title, (string Text, MsgBoxResult Result)[] buttons)
        {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, MaxWidth = 480 };
            panel.Children.Add(new TextBlock { Text = title, FontSize = 18, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 10) });
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) });
            var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var (text, result) in buttons)
            {
                var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(6, 0, 0, 0) };
                button.Click += (_, _) => OnResult(result);
                row.Children.Add(button);
            }

            panel.Children.Add(row);
            Content = new Border { Background = new SolidColorBrush(Color.FromArgb(0xCC, 0, 0, 0)), Child = panel };
        }

        private void OnResult(MsgBoxResult result)
        {
            var handler = ResultClick;
            ResultClick = null;
            handler?.Invoke(this, new MsgBoxEventArgs(result));
        }
    }
}
