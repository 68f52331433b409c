using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BelreRen.Classes;

namespace BelreRen.Controls.Subtitles
{
    public delegate void DownloadedSubEventHandler(object sender, DownloadedSubEventArgs e);
}
