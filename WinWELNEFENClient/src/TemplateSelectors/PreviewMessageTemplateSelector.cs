/*
 * Picks the application-level data template for one item in a message preview list. A
 * MessageViewModel gets the sent or received preview template, depending on its message's
 * IsSentMessage flag.
 */
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.TemplateSelectors
{
    public class PreviewMessageTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var experiment = item as MessageViewModel;
            if (experiment != null)
            {
                if (experiment.Message.IsSentMessage)
                    return (DataTemplate)Application.Current.Resources["SentMessagePreviewTemplate"];
                return (DataTemplate)Application.Current.Resources["MessagePreviewTemplate"];
            }
            // Any item that is not a MessageViewModel, null included, is shown with the group
            // template. A missing resource key makes the cast fail here.
            return (DataTemplate)Application.Current.Resources["MessageGroupTemplate"];
        }
    }
}
