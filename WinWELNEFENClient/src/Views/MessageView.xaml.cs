using System.Windows.Controls;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// The bubble of a received message; its context menu runs the MessageViewModel's commands.
    /// </summary>
    public partial class MessageView : UserControl
    {
        public MessageView()
        {
            InitializeComponent();
        }
    }
}
