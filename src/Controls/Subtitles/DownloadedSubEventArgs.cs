/*
 * Routed event arguments that carry the path of a downloaded subtitle file; the path is null after
 * a failed download.
 */
using System.Windows;

namespace BelreRen.Controls.Subtitles
{
    public class DownloadedSubEventArgs : RoutedEventArgs
    {
        public string FilePath { get; private set; }

        public DownloadedSubEventArgs(RoutedEvent routedEvent, string filePath) : base(routedEvent)
        {
            FilePath = filePath;
        }
    }
}
