using System.Windows;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// The base of the program's own windows (ConversationWindow).
    /// </summary>
    public class BaseWindow : Window
    {
    }
}
