using System.Windows.Media.Animation;
using System.Windows.Threading;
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
}
