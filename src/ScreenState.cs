using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Animation;
using libmpv;

namespace BelreRen
{
    public enum ScreenState
    {
        PiP,
        Fullscreen,
        Normal
    }
}
