/*
 * Picks an application-level DataTemplate by item type: a message template chosen by whether the
 * message was sent, otherwise a group template.
 */
using System.Windows;
using System.Windows.Controls;

using WinWELNEFENClient.ViewModels;


namespace WinWELNEFENClient.TemplateSelectors
{
	/// <summary>
	/// Choose the DataTemplate to draw MessageViewModels
	/// </summary>
	public class MessageTemplateSelector: DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item is MessageViewModel)
			{
				MessageViewModel messageViewModel = (MessageViewModel)item;
				if (messageViewModel.Message.IsSentMessage)
				{
					// Templates are looked up by key in Application.Current.Resources, so each key
					// must be defined there.
					return (DataTemplate)Application.Current.Resources["SentMessageTemplate"];
				}
				else
				{
					return (DataTemplate)Application.Current.Resources["MessageTemplate"];
				}
			}
			else
			{
				// Every item that is not a MessageViewModel, null included, gets the group
				// template.
				return (DataTemplate)Application.Current.Resources["MessageGroupTemplate"];
			}

		}
	}
}
