/*
 * Holds a private enum, RepeatMethod, nested in the LocalPlayer page, with four values from Off to
 * All.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace BelreRen.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        private enum RepeatMethod
        {
            Off,
            One,
            Shuffle,
            All
        }
    }
}
