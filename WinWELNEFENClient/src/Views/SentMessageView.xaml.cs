using System.Windows.Controls;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// The bubble of a sent message; its context menu runs the MessageViewModel's commands.
    /// </summary>
    public partial class SentMessageView : UserControl
    {
        public SentMessageView()
        {
            InitializeComponent();
        }
    }
}
