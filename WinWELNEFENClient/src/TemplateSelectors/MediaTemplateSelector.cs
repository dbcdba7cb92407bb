/*
 * Chooses the DataTemplate for a media attachment by its MediaType, reading the template from
 * application-level resources by key. Items that are not a MediaItem fall back to the base
 * selector.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;

namespace WinWELNEFENClient.TemplateSelectors
{
    class MediaTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The as cast yields null for any other type and for null items, which sends them to
            // the base selector.
            MediaItem mediaItem = item as MediaItem;
            if (mediaItem == null)
            {
                return base.SelectTemplate(item, container);
            }
            string templateName = string.Empty;
            DataTemplate template = null;
            // Each listed type maps to one resource key; any other MediaType value uses the
            // generic MediaItemTemplate.
            switch (mediaItem.MediaType)
            {
                case AttachmentType.Audio:
                    {
                        // The resource indexer returns null when a key is absent, and the cast
                        // passes null through. A missing key therefore yields no template rather
                        // than an exception.
                        template = (DataTemplate)Application.Current.Resources["AudioMediaTemplate"];
                        break;
                    }
                case AttachmentType.Contact:
                    {
                        template = (DataTemplate)Application.Current.Resources["vCardMediaTemplate"];
                        break;
                    }
                case AttachmentType.Location:
                    {
                        template = (DataTemplate)Application.Current.Resources["MapMediaItemTemplate"];
                        break;
                    }
                case AttachmentType.URL:
                    {
                        template = (DataTemplate)Application.Current.Resources["LinkMediaTemplate"];
                        break;
                    }
                case AttachmentType.Video:
                    {
                        template = (DataTemplate)Application.Current.Resources["VideoMediaTemplate"];
                        break;
                    }
                default:
                    {
                        template = (DataTemplate)Application.Current.Resources["MediaItemTemplate"];
                        break;
                    }
            }
            return template;
        }
    }
}
