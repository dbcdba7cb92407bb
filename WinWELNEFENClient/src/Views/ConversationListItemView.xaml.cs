/*
 * Shows one conversation in a list, renders its last message, and accepts drops of media, files,
 * text or attachments onto it. When the DataContext changes to a ConversationViewModel, the last
 * message's FlowDocument is copied through a XAML round-trip into tbMessage. The drag handlers
 * share _PreviousBrush: DragEnter saves MainBorder's background before highlighting, and Drop or
 * DragLeave puts it back. Drop passes the dropped data to the view model, copying media files on
 * disk first, and then opens the conversation window. Mouse handlers open the conversation on
 * double-click and its preview on hover, logging any exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENCommon.Utilities;
using System.Diagnostics;
using System.Windows.Documents;
using WinWELNEFENClient.Utilities;   


namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for ConversationListItemView.xaml
    /// </summary>
    public partial class ConversationListItemView : UserControl
    {
        /// <summary>
        /// Background of MainBorder saved by UserControl_DragEnter just before the drop highlight
        /// is applied; RevertDropEffect writes it back.
        /// </summary>
        private Brush _PreviousBrush;

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    Type effectiveValueEntryType =
                        (from a in AppDomain.CurrentDomain.GetAssemblies()
                         from t in a.GetTypes()
                         where t.Name == "EffectiveValueEntry"
                         select t).FirstOrDefault();

                    if (effectiveValueEntryType == null)
                        throw new InvalidOperationException();

                    PropertyInfo valueProperty = effectiveValueEntryType.GetProperty(
                        "Value",
                        BindingFlags.DeclaredOnly | BindingFlags.NonPublic |
                        BindingFlags.Instance);

                    if (valueProperty == null)
                        throw new InvalidOperationException();

                    this.effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);

                    if (this.effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }

                return this.effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Looks up the getter of the non-public instance property "EffectiveValues" declared on
        /// DependencyObject, and caches it in effectiveValuesGetMethod so the reflection runs only
        /// once. If the property or its getter cannot be found, it throws
        /// InvalidOperationException, which the Unloaded handler catches.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    Type dependencyObjectType = typeof(DependencyObject);

                    PropertyInfo effectiveValuesProperty =
                        dependencyObjectType.GetProperty(
                            "EffectiveValues",
                            BindingFlags.DeclaredOnly | BindingFlags.NonPublic |
                            BindingFlags.Instance);

                    if (effectiveValuesProperty == null)
                        throw new InvalidOperationException();

                    this.effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);

                    if (this.effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }

                return this.effectiveValuesGetMethod;
            }
        }

        public ConversationListItemView()
        {
            InitializeComponent();
            // Removing the handler before adding it keeps it attached at most once.
            DataContextChanged -= ConversationListItemView_DataContextChanged;
            DataContextChanged += ConversationListItemView_DataContextChanged;
            Unloaded += ConversationListItemView_Unloaded;

            // Ensure this.Drop is not inheriting any value coming from parents
            this.Drop -= UserControl_Drop;
            this.Drop += UserControl_Drop;
        }

      
     
        private void ConversationListItemView_Unloaded(object sender, RoutedEventArgs e)
        {
            // The clearing below runs only once the dispatcher has begun shutting down; an
            // ordinary unload returns here with nothing changed.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            #region Freezable memory leak code
            //The below part of the code is for releasing the memory leak caused by the freezable objects
            //This code can be removed once MS fixes this issue
            //http://social.msdn.microsoft.com/Forums/en-US/wpf/thread/739f4334-aadb-49cf-bb01-a9c3cee0cf15
            //http://connect.microsoft.com/VisualStudio/feedback/details/724587/memory-leak-freezable-type-converter-via-binding-via-getter

            try
            {
                // Invokes the cached getter on this control and sets each slot of the returned
                // array to null; any failure, including a failed lookup, is swallowed by the empty
                // catch.
                Array entryArray = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (entryArray == null)
                {
                    throw new InvalidOperationException();
                }
                for (int i = 0; i <= entryArray.Length - 1; i++)
                {
                    entryArray.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }
            #endregion
        }

        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;

        private void ConversationListItemView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null)
                return;
            // The exact-type test does not match subclasses, so any other DataContext leaves
            // tbMessage as it was.
            if (DataContext.GetType() == typeof(ConversationViewModel))
            {
                this.Drop -= UserControl_Drop;
                this.Drop += UserControl_Drop;
                ConversationViewModel vmConversation = (ConversationViewModel)DataContext;

                if (vmConversation.LastMessage == null)
                {
                    this.tbMessage.Document = null;
                    return;
                }

                // Saving to XAML and loading it back gives tbMessage a new FlowDocument with the
                // same content, so the view model's own document object is never assigned to this
                // control.
                try
                {
                    MemoryStream memStream = new MemoryStream();

                    XamlWriter.Save(vmConversation.LastMessage.LastMessageDocument, memStream);

                    // XamlWriter.Save leaves the stream positioned at its end, so it must be
                    // rewound or XamlReader.Load would find nothing to read.
                    memStream.Seek(0, SeekOrigin.Begin);

                    // The "as" cast gives null if the loaded root is not a FlowDocument, which
                    // clears the display just as the failure path does.
                    FlowDocument flowDocument = XamlReader.Load(memStream) as FlowDocument;

                    this.tbMessage.Document = flowDocument;

                }
                catch (Exception)
                {
                    #region #1 if any issue on serialization of last message on list view then set message as empty

                    tbMessage.Document = null;

                    #endregion
                }
            }
        }



        #region Drag and drop

        /// <summary>
        /// Saves the current background and applies the "DropTargetBackground" application resource
        /// as a highlight. It also sets the Copy effect, but only when the data holds a MediaItem,
        /// a file drop or an AttachmentViewModel.
        /// </summary>
        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            if (DataContext.GetType() != typeof(ConversationViewModel))
                return;

            ConversationViewModel VMConversation = (ConversationViewModel)DataContext;

            // Nothing is highlighted and the effect is left unchanged while conversations are being
            // selected (edit mode), or when the data holds no supported format.
            if (VMConversation.IsSelectionEnabled != Visibility.Visible)
            {
            if (e.Data.GetDataPresent(typeof(MediaItem)) || e.Data.GetDataPresent(DataFormats.FileDrop) ||
                e.Data.GetDataPresent(typeof(AttachmentViewModel)))
            {
                    e.Effects = DragDropEffects.Copy;
                _PreviousBrush = MainBorder.Background;
                    MainBorder.Background = (Brush)System.Windows.Application.Current.Resources["DropTargetBackground"];
                    
                }
            }
        }

        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            // The highlight is removed first, so it is cleared even when the checks below reject
            // the drop.
            this.RevertDropEffect();
            if (DataContext == null)
            {
                return;
            }

            if (DataContext.GetType() != typeof(ConversationViewModel))
                return;

            ConversationViewModel VMConversation = (ConversationViewModel)DataContext;
            // A conversation that already holds its maximum number of attachments ignores every
            // kind of drop, text included.
            if (VMConversation.IsMaxAttachmentsReached())
                return;

            if (VMConversation.IsSelectionEnabled != Visibility.Visible)
            {
                // Formats are tested in this order, so data offering several formats is handled by
                // the first match only.
                if (e.Data.GetDataPresent(typeof(MediaItem)))
                {
                    MediaItem mediaItem = (MediaItem)e.Data.GetData(typeof(MediaItem));
                    if (mediaItem != null)
                    {
                        try
                        {
                            //clone media item

                            String timeStamp = string.Format("{0}", DateTime.Now.ToString("ddMMyyyy_HHmmssfff"));

                            String clonedMediaName = (timeStamp + System.IO.Path.GetExtension(mediaItem.FileName));

                            FileInfo mediaInfo = new FileInfo(mediaItem.FilePath);

                            String clonedMediaPath = System.IO.Path.Combine(mediaInfo.DirectoryName, clonedMediaName);

                            // CopyTo does not overwrite, so an existing file with the same name
                            // throws; the catch logs it and no attachment is added.
                            mediaInfo.CopyTo(clonedMediaPath);

                            String thumbnailPath;

                            // A path starting with "/WinWELNEFENClient;component" refers to a
                            // resource inside the application assembly rather than a file, so it
                            // is reused as is; any other thumbnail is copied beside itself as
                            // "thumb_" plus the same timestamp and its own extension.
                            if (!mediaItem.ThumbnailPath.StartsWith("/WinWELNEFENClient;component", StringComparison.OrdinalIgnoreCase))
                            {
                                FileInfo thumbInfo = new FileInfo(mediaItem.ThumbnailPath);

                                thumbnailPath = System.IO.Path.Combine(thumbInfo.DirectoryName, "thumb_" + timeStamp + System.IO.Path.GetExtension(mediaItem.ThumbnailPath));
                                thumbInfo.CopyTo(thumbnailPath);
                            }
                            else
                            {
                                thumbnailPath = mediaItem.ThumbnailPath;
                            }
                            // The view model receives the copies, not the original files, together
                            // with the item's MediaType.
                            VMConversation.AddAttachment(clonedMediaName, clonedMediaPath, thumbnailPath, mediaItem.MediaType);
                            // show conversation window if message is changed
                            VMConversation.ShowConversationWindow();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(String.Format("Error while drag and drop in conversation\n{0}", ex.ToString())));
                        }
                    }
                }
                else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    // Files whose type SharedDataService reports as NONE are skipped. The limit is
                    // checked again before each file, so a large drop stops partway once the
                    // conversation is full.
                    foreach (var dFile in files)
                    {
                        var type = SharedDataService.GetMediaType(dFile);
                        if (type != AttachmentType.NONE)
                        {
                            if (VMConversation.IsMaxAttachmentsReached())
                                return;
                            VMConversation.Addfile(new FileInfo(dFile), type);
                            VMConversation.ShowConversationWindow();
                        }
                    }
                    return;
                }
                else if (VMConversation.IsSelectionEnabled != Visibility.Visible && e.Data.GetDataPresent(DataFormats.Text))
                {
                    // The dropped text replaces the conversation's current MessageText instead of
                    // being appended to it.
                    string messageText = (string)e.Data.GetData(DataFormats.Text);
                    VMConversation.MessageText = messageText;
                    VMConversation.ShowConversationWindow();
                    return;
                }
                else if (e.Data.GetDataPresent(typeof(AttachmentViewModel)))
                {
                    AttachmentViewModel vmAttachment = (AttachmentViewModel)e.Data.GetData(typeof(AttachmentViewModel));

                    // An attachment dropped back onto the conversation it came from is ignored, as
                    // is one missing its file or thumbnail path.
                    if (vmAttachment != null && VMConversation.Conversation.Id != vmAttachment.ConversationId)
                    {
                        if (vmAttachment.Attachment != null && !String.IsNullOrEmpty(vmAttachment.Attachment.FilePath)
                             && !String.IsNullOrEmpty(vmAttachment.Attachment.ThumbnailPath))
                        {
                            try
                            {
                            //clone media item

                            String timeStamp = string.Format("{0}", DateTime.Now.ToString("ddMMyyyy_HHmmssfff"));

                            // Uses the same timestamped copying as the MediaItem branch, but
                            // passes the attachment's MIMEType to AddAttachment in place of a
                            // media type.
                            String clonedMediaName = (timeStamp + System.IO.Path.GetExtension(vmAttachment.Attachment.FileName));

                            FileInfo mediaInfo = new FileInfo(vmAttachment.Attachment.FilePath);

                            String clonedMediaPath = System.IO.Path.Combine(mediaInfo.DirectoryName, clonedMediaName);

                            mediaInfo.CopyTo(clonedMediaPath);

                            String thumbnailPath;

                            if (!vmAttachment.Attachment.ThumbnailPath.StartsWith("/WinWELNEFENClient;component", StringComparison.OrdinalIgnoreCase))
                            {
                                FileInfo thumbInfo = new FileInfo(vmAttachment.Attachment.ThumbnailPath);

                                thumbnailPath = System.IO.Path.Combine(thumbInfo.DirectoryName, "thumb_" + timeStamp + System.IO.Path.GetExtension(vmAttachment.Attachment.ThumbnailPath));
                                thumbInfo.CopyTo(thumbnailPath);
                            }
                            else
                            {
                                thumbnailPath = vmAttachment.Attachment.ThumbnailPath;
                            }

                            VMConversation.AddAttachment(clonedMediaName, clonedMediaPath, thumbnailPath, vmAttachment.Attachment.MIMEType);
                            // show conversation window if message is changed
                            VMConversation.ShowConversationWindow();
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(String.Format("Error while drag and drop in conversation\n{0}", ex.ToString())));
                            }
                        }
                    }
                }
            }
        }
        #endregion

        private void UserControl_DragLeave(Object sender, DragEventArgs e)
        {
            this.RevertDropEffect();
        }

        /// <summary>
        /// Restores whatever background DragEnter saved; DragLeave and Drop both call it.
        /// </summary>
        private void RevertDropEffect()
        {
            this.MainBorder.Background = _PreviousBrush;
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.DataContext == null)
                {
                    return;
                }

                if (this.DataContext.GetType() == typeof(ConversationViewModel))
                {
                    ConversationViewModel convViewModel = (ConversationViewModel)this.DataContext;
                    convViewModel.ShowInConversationMessageId = 0; //So that the ShowInConversation message id is not used while double clicking the item
                    convViewModel.ShowConversationWindow();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Runs the view model's preview command with a null parameter whenever the pointer enters
        /// the item; exceptions are logged, not rethrown.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.DataContext == null)
                {
                    return;
                }

                if (this.DataContext.GetType() == typeof(ConversationViewModel))
                {
                    ConversationViewModel convViewModel = (ConversationViewModel)this.DataContext;

                    convViewModel.ShowPreviewWindowCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }


    }
}
