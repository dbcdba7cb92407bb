using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WinWELNEFENClient.Utilities
{
    /// <summary>
    /// Gives list items the click they lack: a handler added here runs when the left mouse button
    /// is released over the item, after the press has selected it.
    /// </summary>
    public static class AttachedEvents
    {
        public static void AddClickHandler(ListBoxItem item, RoutedEventHandler handler)
        {
            if (item == null)
                return;
            item.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler((sender, e) => handler(sender, e)), true);
        }
    }
}
