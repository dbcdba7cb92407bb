using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// The bubble of a received message; its context menu hands the action to the MessageViewModel.
    /// </summary>
    public partial class MessageView : UserControl
    {
        public MessageView()
        {
            InitializeComponent();
        }

        private MessageViewModel Item
        {
            get { return DataContext as MessageViewModel; }
        }

        private void Reply_Click(object sender, RoutedEventArgs e)
        {
            if (Item != null)
                Item.OnReply();
        }

        private void Forward_Click(object sender, RoutedEventArgs e)
        {
            if (Item != null)
                Item.OnForward();
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            if (Item != null)
                Item.OnCopyMessageText();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (Item != null)
                Item.OnDelete();
        }

        private void Info_Click(object sender, RoutedEventArgs e)
        {
            if (Item == null || Item.ConversationViewModel == null)
                return;
            Item.ConversationViewModel.SelectedMessage = Item;
            Item.ConversationViewModel.OnShowShowMessageInfo();
        }
    }
}
