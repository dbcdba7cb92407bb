/*
 * Chooses the data template for each item in a list that mixes contact groups and contacts, using
 * the two templates assigned to the selector's properties.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary.Models;

#endregion

namespace WinWELNEFENClient.TemplateSelectors
{
    public class ContactGroupTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GroupsTemplate
        {
            get;
            set;
        }

        public DataTemplate ContactsTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = GroupsTemplate;
            Type itemType = item.GetType();

            // The comparison is on the exact type, so subclasses of either view model and any
            // other type fall back to GroupsTemplate, and a null item throws at GetType.
            if (typeof(ContactGroupViewModel) == itemType)
            {
                return GroupsTemplate;
            }
            else if (typeof(ContactViewModel) == itemType)
            {
                return ContactsTemplate;
            }

            return template;
        }
    }
}
