// Stand-in for the maker's libthemes library: the masked password box, the loading indicator,
// the numeric up/down box, the themes with the style manager that applies them, the file drop
// behaviour and the row drag behaviour that reorders a list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace libthemes.Controls
{
    /// <summary>A text box whose text is drawn as dots; Password is the same text.</summary>
    public class MaskedPasswordBox : TextBox
    {
        public MaskedPasswordBox()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetBinding(Border.BackgroundProperty, new Binding(nameof(Background)) { RelativeSource = RelativeSource.TemplatedParent });
            border.SetBinding(Border.BorderBrushProperty, new Binding(nameof(BorderBrush)) { RelativeSource = RelativeSource.TemplatedParent });
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            var host = new FrameworkElementFactory(typeof(ScrollViewer), "PART_ContentHost");
            host.SetBinding(MarginProperty, new Binding(nameof(Padding)) { RelativeSource = RelativeSource.TemplatedParent });
            var dots = new FrameworkElementFactory(typeof(TextBlock));
            dots.SetValue(IsHitTestVisibleProperty, false);
            dots.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            dots.SetValue(MarginProperty, new Thickness(4, 0, 0, 0));
            dots.SetBinding(TextBlock.ForegroundProperty, new Binding(nameof(CaretBrush)) { RelativeSource = RelativeSource.TemplatedParent });
            dots.SetBinding(TextBlock.TextProperty, new Binding(nameof(Text)) { RelativeSource = RelativeSource.TemplatedParent, Converter = new MaskConverter() });
            grid.AppendChild(border);
            grid.AppendChild(host);
            grid.AppendChild(dots);
            Template = new ControlTemplate(typeof(MaskedPasswordBox)) { VisualTree = grid };
            Foreground = Brushes.Transparent;
            CaretBrush = SystemColors.ControlTextBrush;
        }

        public string Password
        {
            get => Text;
            set => Text = value;
        }

        private sealed class MaskConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                new string('\u25CF', (value as string ?? string.Empty).Length);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
                Binding.DoNothing;
        }
    }

    /// <summary>A text box holding a whole number between Minimum and Maximum.</summary>
    public class NumericUpDown : TextBox
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; } = 100;

        public NumericUpDown()
        {
            PreviewKeyDown += (_, e) =>
            {
                if (e.Key == Key.Up) Value = (Value ?? Minimum) + 1;
                else if (e.Key == Key.Down) Value = (Value ?? Minimum) - 1;
            };
            MouseWheel += (_, e) => Value = (Value ?? Minimum) + Math.Sign(e.Delta);
        }

        public int? Value
        {
            get => int.TryParse(Text, out var v) ? Math.Min(Maximum, Math.Max(Minimum, v)) : null;
            set => Text = value.HasValue ? Math.Min(Maximum, Math.Max(Minimum, value.Value)).ToString() : string.Empty;
        }
    }
}

namespace libthemes.Controls.Loaders
{
    /// <summary>A turning arc shown while IsActive is true.</summary>
    public class LoadingIndicator : ContentControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(LoadingIndicator),
            new PropertyMetadata(true, (d, e) => ((LoadingIndicator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public LoadingIndicator()
        {
            var turn = new RotateTransform();
            Content = new System.Windows.Shapes.Path
            {
                Data = Geometry.Parse("M20,2 A18,18 0 0 1 38,20"),
                Stroke = Brushes.DodgerBlue,
                StrokeThickness = 4,
                Width = 40,
                Height = 40,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = turn
            };
            turn.BeginAnimation(RotateTransform.AngleProperty,
                new System.Windows.Media.Animation.DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever });
        }
    }
}

namespace libthemes.Themes
{
    /// <summary>A named set of the brushes that the views look up.</summary>
    public class Theme
    {
        public string Name { get; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        private Theme(string name, Color background, Color foreground, Color accent, Color icon)
        {
            Name = name;
            Resources["BackgroundBrushKey"] = new SolidColorBrush(background);
            Resources["ForegroundBrushKey"] = new SolidColorBrush(foreground);
            Resources["AccentColorBrushKey"] = new SolidColorBrush(accent);
            Resources["IconBackgroundBrushKey"] = new SolidColorBrush(icon);
            Resources["RecordingColorBrushKey"] = new SolidColorBrush(Colors.Red);
        }

        public static IEnumerable<Theme> Themes { get; } = new[]
        {
            new Theme("Dark", Color.FromRgb(0x20, 0x20, 0x20), Colors.WhiteSmoke, Color.FromRgb(0x1B, 0xA1, 0xE2), Color.FromRgb(0xC0, 0xC0, 0xC0)),
            new Theme("Light", Colors.WhiteSmoke, Color.FromRgb(0x20, 0x20, 0x20), Color.FromRgb(0x1B, 0xA1, 0xE2), Color.FromRgb(0x50, 0x50, 0x50))
        };

        /// <summary>The theme with that name, ignoring case, or null.</summary>
        public static Theme FromName(string name) =>
            Themes.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public static class StyleManager
    {
        /// <summary>Replaces the theme dictionary merged into resources with the given theme's.</summary>
        public static void SetAppTheme(ResourceDictionary resources, Theme theme)
        {
            foreach (var old in resources.MergedDictionaries.Where(d => Theme.Themes.Any(t => t.Resources == d)).ToList())
                resources.MergedDictionaries.Remove(old);
            resources.MergedDictionaries.Add(theme.Resources);
        }
    }
}

namespace libthemes.Interactivity
{
    public class FilesDroppedEventArgs : RoutedEventArgs
    {
        public FilesDroppedEventArgs(RoutedEvent routedEvent, object source, string[] files) : base(routedEvent, source) => Files = files;
        public string[] Files { get; }
    }

    public delegate void FilesDroppedEventHandler(object sender, FilesDroppedEventArgs e);

    /// <summary>
    /// Declared on an element (with AllowDrop="True"), raises FilesDropped with the paths of the
    /// files dropped on it. A class handler, registered when the event's field is first used,
    /// raises it once per drop from the element the files were dropped on, and it bubbles up.
    /// </summary>
    public static class FileDragDropBehavior
    {
        public static readonly RoutedEvent FilesDroppedEvent = EventManager.RegisterRoutedEvent(
            "FilesDropped", RoutingStrategy.Bubble, typeof(FilesDroppedEventHandler), typeof(FileDragDropBehavior));

        static FileDragDropBehavior() =>
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.DropEvent, new DragEventHandler(OnDrop));

        public static void AddFilesDroppedHandler(DependencyObject d, FilesDroppedEventHandler handler)
        {
            if (d is UIElement element)
            {
                element.AllowDrop = true;
                element.AddHandler(FilesDroppedEvent, handler);
            }
        }

        public static void RemoveFilesDroppedHandler(DependencyObject d, FilesDroppedEventHandler handler)
        {
            if (d is UIElement element) element.RemoveHandler(FilesDroppedEvent, handler);
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files && sender is UIElement element)
            {
                e.Handled = true;
                element.RaiseEvent(new FilesDroppedEventArgs(FilesDroppedEvent, element, files));
            }
        }
    }

    /// <summary>
    /// Declared on a list (with AllowDrop="True"), lets a row be dragged onto another row: the
    /// item moves there in the list's source and DropInitiated is raised. Class handlers,
    /// registered when the event's field is first used, serve every list that sets AllowDrop itself.
    /// </summary>
    public static class RowDragDropBehavior
    {
        public static readonly RoutedEvent DropInitiatedEvent = EventManager.RegisterRoutedEvent(
            "DropInitiated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RowDragDropBehavior));

        private static Point _start;

        static RowDragDropBehavior()
        {
            var type = typeof(System.Windows.Controls.Primitives.Selector);
            EventManager.RegisterClassHandler(type, UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) => _start = e.GetPosition((IInputElement)s)), true);
            EventManager.RegisterClassHandler(type, UIElement.PreviewMouseMoveEvent, new MouseEventHandler(OnMouseMove));
            EventManager.RegisterClassHandler(type, UIElement.DropEvent, new DragEventHandler(OnDrop));
        }

        /// <summary>The list that declared the behaviour: it sets AllowDrop itself, not by inheritance.</summary>
        private static bool Declares(object sender, out System.Windows.Controls.Primitives.Selector list)
        {
            list = sender as System.Windows.Controls.Primitives.Selector;
            return list != null && list.ReadLocalValue(UIElement.AllowDropProperty) is true;
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!Declares(sender, out var list)) return;
            var moved = e.GetPosition(list) - _start;
            if (e.LeftButton == MouseButtonState.Pressed && list.SelectedItem != null &&
                (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance))
                DragDrop.DoDragDrop(list, new DataObject(typeof(RowDragDropBehavior), list.SelectedItem), DragDropEffects.Move);
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var item = e.Data.GetData(typeof(RowDragDropBehavior));
            if (item == null || !Declares(sender, out var list)) return;
            e.Handled = true;
            var target = (e.OriginalSource as DependencyObject) is { } hit ? ItemsControl.ContainerFromElement(list, hit) : null;
            var items = (list.ItemsSource as System.ComponentModel.ICollectionView)?.SourceCollection as System.Collections.IList ?? list.ItemsSource as System.Collections.IList;
            var to = target == null || items == null ? -1 : items.IndexOf(list.ItemContainerGenerator.ItemFromContainer(target));
            var from = items?.IndexOf(item) ?? -1;
            if (from < 0 || to < 0 || from == to) return;
            items.RemoveAt(from);
            items.Insert(to, item);
            list.RaiseEvent(new RoutedEventArgs(DropInitiatedEvent, list));
        }

        public static void AddDropInitiatedHandler(DependencyObject d, RoutedEventHandler handler)
        {
            if (d is not UIElement element) return;
            element.AllowDrop = true;
            element.AddHandler(DropInitiatedEvent, handler);
        }

        public static void RemoveDropInitiatedHandler(DependencyObject d, RoutedEventHandler handler)
        {
            if (d is UIElement element) element.RemoveHandler(DropInitiatedEvent, handler);
        }
    }
}
