// Stand-in for the maker's libmpv.VistaDialog (the open, save and folder dialogs, handed on to
// the WPF dialogs in Microsoft.Win32) and its ClipboardEx.
using System.Windows;

namespace libmpv.VistaDialog
{
    public class VistaOpenFileDialog
    {
        public string Title { get; set; }
        public string Filter { get; set; }
        public bool Multiselect { get; set; }
        public bool RestoreDirectory { get; set; }
        public string FileName { get; set; }
        public string[] FileNames { get; private set; } = new string[0];

        public bool? ShowDialog(Window owner)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = Title, Filter = Filter, FileName = FileName, Multiselect = Multiselect, RestoreDirectory = RestoreDirectory };
            var result = dialog.ShowDialog(owner);
            FileName = dialog.FileName;
            FileNames = dialog.FileNames;
            return result;
        }
    }

    public class VistaSaveFileDialog
    {
        public string Title { get; set; }
        public string Filter { get; set; }
        public string DefaultExt { get; set; }
        public string FileName { get; set; }
        public bool OverwritePrompt { get; set; } = true;
        public bool RestoreDirectory { get; set; }

        public bool? ShowDialog(Window owner)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Title = Title, Filter = Filter, DefaultExt = DefaultExt, FileName = FileName, OverwritePrompt = OverwritePrompt, RestoreDirectory = RestoreDirectory };
            var result = dialog.ShowDialog(owner);
            FileName = dialog.FileName;
            return result;
        }
    }

    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; }
        public bool UseDescriptionForTitle { get; set; }
        public string SelectedPath { get; set; }

        public bool? ShowDialog(Window owner)
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog { InitialDirectory = SelectedPath, Title = UseDescriptionForTitle ? Description : null };
            var result = dialog.ShowDialog(owner);
            if (result == true) SelectedPath = dialog.FolderName;
            return result;
        }
    }
}

namespace libmpv.Extensions
{
    /// <summary>The clipboard, with the failures of a busy clipboard caught.</summary>
    public static class ClipboardEx
    {
        public static bool SetText(string text)
        {
            try { Clipboard.SetText(text ?? string.Empty); return true; }
            catch { return false; }
        }

        public static string GetText()
        {
            try { return Clipboard.GetText(); }
            catch { return string.Empty; }
        }

        public static bool ContainsText()
        {
            try { return Clipboard.ContainsText(); }
            catch { return false; }
        }
    }
}
