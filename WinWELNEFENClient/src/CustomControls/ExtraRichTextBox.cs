using System.Windows.Controls;

namespace WinWELNEFENClient.CustomControls
{
    /// <summary>
    /// The message entry box of the compose and conversation views; the views handle its paste,
    /// drop and key events themselves.
    /// </summary>
    public class ExtraRichTextBox : RichTextBox
    {
        /// <summary>
        /// The empty-state flag the compose view sets when it takes a new data context.
        /// </summary>
        public bool IsEmpty { get; set; }
    }
}
