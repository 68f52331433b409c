/*
 * The programme timetable of one channel for today and up to three days back. EpgData holds a
 * list per day key ("today", "yesterday", "after", "old"); the day buttons show the days that have
 * data, and choosing a programme that has started and is kept in the archive raises SelectedItem
 * so the page plays it. Close raises CancelClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using iptv.Xtream.Entities;
using libmpv.Collections;
using BelreRen.Events;

namespace BelreRen.Controls.Epg
{
    /// <summary>
    /// The control starts collapsed; the page that uses it makes it visible and hides it again.
    /// </summary>
    public class EpgTimeTable : UserControl
    {
        private readonly TextBlock _channel = new TextBlock { FontSize = 16, Margin = new Thickness(0, 0, 0, 6), Foreground = Brushes.White };
        /// <summary>
        /// Each button's Tag is the day key that is looked up in EpgData.
        /// </summary>
        private readonly RadioButton _today = DayButton("Today", "today");
        private readonly RadioButton _yesterday = DayButton("Yesterday", "yesterday");
        /// <summary>
        /// The last two buttons start with no label; their text comes from AfterYesterdayName and
        /// OldYesterdayName.
        /// </summary>
        private readonly RadioButton _after = DayButton(string.Empty, "after");
        private readonly RadioButton _old = DayButton(string.Empty, "old");
        /// <summary>
        /// DisplayMemberPath binds each row to Row.Text.
        /// </summary>
        private readonly ListBox _list = new ListBox { Background = Brushes.Transparent, Foreground = Brushes.White, DisplayMemberPath = "Text", MinHeight = 200 };
        /// <summary>
        /// Never null, because the setter turns null into an empty dictionary, so ShowDay needs no
        /// null check.
        /// </summary>
        private ISafeDictionary<string, List<StalkerEpgDataTableItem>> _epgData = new SafeDictionary<string, List<StalkerEpgDataTableItem>>();
        /// <summary>
        /// Empty until a day is chosen, so no list shows before then.
        /// </summary>
        private string _selectedEpgData = string.Empty;

        public event EpgDataTableEventHandler SelectedItem;
        public event EventHandler CancelClick;

        public EpgTimeTable()
        {
            var days = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var day in new[] { _today, _yesterday, _after, _old })
            {
                // Checked fires only when a button turns checked, so setting IsCheckedToday to
                // true again while it is already checked does not reload the list.
                day.Checked += (s, _) => SelectedEpgData = (string)((RadioButton)s).Tag;
                days.Children.Add(day);
            }

            var close = new Button { Content = "X", HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(8, 0, 8, 0) };
            // The control does not hide itself; the subscriber decides what closing does.
            close.Click += (_, _) => CancelClick?.Invoke(this, EventArgs.Empty);
            // Double click and Enter both go through Choose, which applies the same checks.
            _list.MouseDoubleClick += (_, _) => Choose();
            _list.KeyDown += (_, e) => { if (e.Key == Key.Enter) Choose(); };

            var panel = new DockPanel { Margin = new Thickness(10) };
            // The DockPanel docks children in the order they are added: close, header and day
            // buttons stack at the top, and the list, added last, fills the rest.
            DockPanel.SetDock(close, Dock.Top);
            // LogoChannelView is a property initializer, so it already exists when the constructor
            // body runs.
            var header = new StackPanel { Orientation = Orientation.Horizontal, Children = { LogoChannelView, _channel } };
            DockPanel.SetDock(header, Dock.Top);
            DockPanel.SetDock(days, Dock.Top);
            panel.Children.Add(close);
            panel.Children.Add(header);
            panel.Children.Add(days);
            panel.Children.Add(_list);
            Content = new Border { Background = new SolidColorBrush(Color.FromArgb(0xD0, 0x10, 0x10, 0x10)), Child = panel };
            Visibility = Visibility.Collapsed;
        }

        public ISafeDictionary<string, List<StalkerEpgDataTableItem>> EpgData
        {
            get => _epgData;
            // Redraws the selected day at once; the day selection is kept, not reset.
            set { _epgData = value ?? new SafeDictionary<string, List<StalkerEpgDataTableItem>>(); ShowDay(); }
        }

        public string EpgChannelName { get => _channel.Text; set => _channel.Text = value; }

        /// <summary>The channel's logo beside its name.</summary>
        public Image LogoChannelView { get; } = new Image { Width = 40, Height = 40, Margin = new Thickness(0, 0, 8, 6), Visibility = Visibility.Collapsed };
        public Visibility LogoVisibility { get => LogoChannelView.Visibility; set => LogoChannelView.Visibility = value; }

        /// <summary>The day key whose programmes are listed.</summary>
        public string SelectedEpgData
        {
            get => _selectedEpgData;
            set { _selectedEpgData = value ?? string.Empty; ShowDay(); }
        }

        /// <summary>
        /// IsChecked is a nullable bool, so null counts as not checked.
        /// </summary>
        public bool IsCheckedToday { get => _today.IsChecked == true; set => _today.IsChecked = value; }
        public Visibility YesterdayVisibility { get => _yesterday.Visibility; set => _yesterday.Visibility = value; }
        public string AfterYesterdayName { get => (string)_after.Content; set => _after.Content = value; }
        public Visibility AfterYesterdayVisibility { get => _after.Visibility; set => _after.Visibility = value; }
        public string OldYesterdayName { get => (string)_old.Content; set => _old.Content = value; }
        public Visibility OldYesterdayVisibility { get => _old.Visibility; set => _old.Visibility = value; }

        private static RadioButton DayButton(string text, string key) =>
            new RadioButton { Content = text, Tag = key, GroupName = "EpgDays", Foreground = Brushes.White, Margin = new Thickness(0, 0, 12, 6) };

        private void ShowDay()
        {
            // A day key with no data sets ItemsSource to null and empties the list. For example,
            // time "20:00", time_to "21:00" and name "News" give "20:00 - 21:00  News".
            _list.ItemsSource = _epgData.TryGetValue(_selectedEpgData, out var items)
                ? items.Select(x => new Row($"{x.time} - {x.time_to}  {x.name}", x)).ToList()
                : null;
        }

        /// <summary>
        /// Wraps the item, so the list shows the text while Choose still gets the original item
        /// back.
        /// </summary>
        private sealed record Row(string Text, StalkerEpgDataTableItem Item);

        private void Choose()
        {
            var item = (_list.SelectedItem as Row)?.Item;
            // Compared with start_timestamp, so both values must be in seconds since 1970.
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // For example, start_timestamp 1000, now 1500 and mark_archive 1 raise the event; a
            // future programme, mark_archive 0 or no selection does nothing.
            if (item != null && item.mark_archive == 1 && item.start_timestamp <= now)
                SelectedItem?.Invoke(this, new EpgDataTableEventArgs(item));
        }
    }
}
