/*
 * Picks the data template for an attachment in a message bubble by switching on the attachment's
 * MIMEType and looking the template up by key in the application's resources. Several attachment
 * kinds share the image template. For ImageThumbnail it also changes the container it is given,
 * not just the template it returns. Nothing is cached, so each call repeats the resource lookup.
 */
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary.Enums;

namespace WinWELNEFENClient.TemplateSelectors
{
    public class AttachmentTypeTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // Anything other than an AttachmentViewModel, including null, gets no template.
            if (item == null)
                return null;

            AttachmentViewModel attachment = item as AttachmentViewModel;
            if (attachment == null)
                return null;

            // Starting from null means any case that assigns nothing returns null.
            DataTemplate selectedTemplate = null;

            // Attachment is dereferenced without a check, so a view model whose Attachment is null
            // throws a NullReferenceException here instead of returning null.
            switch (attachment.Attachment.MIMEType)
            {
                case AttachmentType.Image:
                    // The as cast turns a resource of another type into null, so a wrong resource
                    // entry shows up as no template, not as an exception.
                    selectedTemplate = Application.Current.Resources["MessageBubbleImageTemplate"] as DataTemplate;

                    break;

                // Map and Maps are separate enum values with separate templates: Map uses the map
                // media item template and Maps uses the location template.
                case AttachmentType.Map:
                    selectedTemplate = Application.Current.Resources["MessageBubbleMapMediaItemTemplate"] as DataTemplate;

                    break;

                case AttachmentType.ImageThumbnail:
                    selectedTemplate = Application.Current.Resources["MessageBubbleImageTemplate"] as DataTemplate;

                    #region To disable touch input for images

                    // A container that is not a ContentPresenter makes the cast throw; the empty
                    // catch swallows it, so the image template is still returned with hit testing
                    // left on.
                    try
                    {
                        ContentPresenter contentPresenter = (ContentPresenter)container;
                        // A null container passes the cast, so this check is what skips it.
                        if (contentPresenter != null)
                        {
                            // Turning off hit testing stops mouse and touch input reaching the
                            // presenter and everything inside it. No other case sets it back to
                            // true, so a presenter reused for a different attachment keeps it off.
                            contentPresenter.IsHitTestVisible = false;
                        }
                    }
                    catch
                    {

                    }
                    #endregion
                    break;

                case AttachmentType.VideoThumbnail:
                    selectedTemplate = Application.Current.Resources["MessageBubbleVideoMediaTemplate"] as DataTemplate;

                    break;

                case AttachmentType.AudioThumbnail:
                    selectedTemplate = Application.Current.Resources["MessageBubbleAudioMediaTemplate"] as DataTemplate;

                    break;

                case AttachmentType.ContactDetails:
                    // The resource key is matched exactly, so its lowercase "v" in vCard must
                    // match the key defined in the resources.
                    selectedTemplate = Application.Current.Resources["MessageBubblevCardMediaTemplate"] as DataTemplate;

                    break;

                case AttachmentType.Link:
                    selectedTemplate = Application.Current.Resources["MessageBubbleLinkTemplate"] as DataTemplate;

                    break;

                case AttachmentType.Maps:
                    selectedTemplate = Application.Current.Resources["MessageBubbleLocationTemplate"] as DataTemplate;

                    break;
                // Recording, picture, closed-caption and unknown attachments all reuse the image
                // template, without the hit-test change made for ImageThumbnail.
                case AttachmentType.RecordingThumbnail:
                    selectedTemplate = Application.Current.Resources["MessageBubbleImageTemplate"] as DataTemplate;

                    break;
                case AttachmentType.PictureThumbnail:
                    selectedTemplate = Application.Current.Resources["MessageBubbleImageTemplate"] as DataTemplate;

                    break;
                case AttachmentType.ClosedCaption:
                    selectedTemplate = Application.Current.Resources["MessageBubbleImageTemplate"] as DataTemplate;

                    break;
                case AttachmentType.Unknown:
                    selectedTemplate = Application.Current.Resources["MessageBubbleImageTemplate"] as DataTemplate;

                    break;
                // Any other AttachmentType value falls through and returns null.
                default:
                    break;
            }

            return selectedTemplate;
        }
    }
}
