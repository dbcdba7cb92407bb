namespace WinWELNEFENClient.Views
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using WinWELNEFENCommon.Utilities;
    using WinWELNEFENDataLibrary.DataLayer;
    using WinWELNEFENDataLibrary.Enums;
    using WinWELNEFENDataLibrary.Models;
    using WinWELNEFENClient.Utilities;
    using WinWELNEFENClient.ViewModels;

    /// <summary>
    /// Represents an image bubble to be displayed in the message body of a
    /// conversation.
    /// </summary>
    public partial class ImageBubbleView : UserControl
    {
        /// <summary>
        /// A MediaItem object to be shown in carousel view.
        /// </summary>
        private MediaItem _MediaItem;

        /// <summary>
        /// AttachmentViewModel object with all info for carousel view items
        /// </summary>
        private AttachmentViewModel _attvm;

        /// <summary>
        /// Initializes a new instance of the ImageBubbleView class.
        /// </summary>
        public ImageBubbleView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the current media item or attachment view model in step with the data context.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Args included with the event.</param>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null data context can occur while the control is being recycled or unloaded, so
            // the cached item is kept.
            if (DataContext == null)
            {
                return;
            }

            // Only the exact types match, so a subclass of either type is ignored. A null or other
            // data context leaves the fields holding their last values.
            if (DataContext.GetType() == typeof(MediaItem))
            {
                this._MediaItem = (MediaItem)this.DataContext;
            }
            else if (DataContext.GetType() == typeof(AttachmentViewModel))
            {
                this._attvm = (AttachmentViewModel)this.DataContext;
            }
        }

        /// <summary>
        /// Open the Media Carousel View for the selected item from the conversation
        /// image list.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Args included with the event.</param>
        private void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A tile with no data context does nothing on click.
            if (this.DataContext == null)
            {
                return;
            }

            // Any exception is logged and swallowed, so a failed click shows no error to the user.
            try
            {
            if (this.DataContext.GetType() == typeof(MediaItem))
            {
                this._MediaItem = (MediaItem)this.DataContext;
                SharedDataService.GetConversation(_MediaItem.ConversationID);
            }
            else if (DataContext.GetType() == typeof(AttachmentViewModel))
            {
                this._attvm = (AttachmentViewModel)this.DataContext;
                
                // The attachment is reloaded before its type is checked again below, so a reload
                // that turns it into an image lets this same click open the gallery.
                if (_attvm.Attachment.MIMEType == AttachmentType.NoPreview)
                {
                    this._attvm.Attachment.Reload();
                }

                if (_attvm.Attachment.MIMEType == AttachmentType.Image)
                {
                    var conversation = SharedDataService.GetConversationByLocalId(_attvm.ConversationId);
                    var msg = QueryManager.GetMessageById(_attvm.Attachment.MessageID);

                    // normal conversation view
                    if (conversation != null)
                    {
                        // The message view model is matched on the id of the message read from the
                        // data layer, not on the attachment view model itself.
                        MessageViewModel messageVM = conversation.Messages.Where(vm => vm.Message.Id == msg.Id).FirstOrDefault();
                        // This is set before the null check, so a click whose message is not found
                        // leaves it null rather than holding an earlier message.
                        SharedDataService.MsgVmForCarousel = messageVM;
                        if (messageVM != null)
                        {
                            if (!String.IsNullOrEmpty(messageVM.Attachment.Attachment.FilePath))
                            {
                                // The gallery is opened only by setting this command, and only
                                // once the image has a local file path.
                                conversation.Command = ConversationViewModelCommands.ShowMediaGalleryFromBubble;
                            }
                            else
                            {
                                MessageBox.Show("Image is not yet downloaded.Please try later to open in carousel view");
                            }
                        }
                    }
                    // scheduled message window
                    else
                    {
                        // If no conversation is found under the attachment's own local id, as in
                        // the scheduled message window, the conversation is found through the
                        // message id instead.
                        int key = QueryManager.GetLocalConversationIdByMessageId(_attvm.Attachment.MessageID);
                        var conversationVm = SharedDataService.GetConversationByLocalId(key);
                        MessageViewModel messageVM = conversationVm.Messages.Where(vm => vm.Message.Id == msg.Id).FirstOrDefault();
                        SharedDataService.MsgVmForCarousel = messageVM;
                        if (messageVM != null)
                        {
                            if (!String.IsNullOrEmpty(messageVM.Attachment.Attachment.FilePath))
                            {
                                conversationVm.Command = ConversationViewModelCommands.ShowMediaGalleryFromBubble;
                            }
                            else
                            {
                                MessageBox.Show("Image is not yet downloaded.Please try later to open in carousel view");
                            }
                        }
                    }
                }
            }
            }
            catch (Exception ex)
            {
               // The message and the stack trace are joined into one entry.
               Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
    }
}
