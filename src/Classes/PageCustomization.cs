/*
 * What a page asks the main window to show while it is on top, such as the window title.
 */
namespace BelreRen.Classes
{
    public class PageCustomization
    {
        public string MainTitle { get; set; }
    }
}
