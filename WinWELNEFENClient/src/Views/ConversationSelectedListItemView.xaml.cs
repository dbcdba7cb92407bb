/*
 * Code-behind for a conversation row in a list, bound to a ConversationViewModel. On each
 * DataContext change it moves its PropertyChanged subscription to the new view model, which it
 * remembers in Oldconvm, and fills tbMessage with a copy of the last message's document; unloading
 * drops that subscription. A left click or Return opens the conversation window, the media button
 * toggles the gallery, drops become attachments or message text, and ShowPopup places the preview
 * window above or below the row by mouse height. Most actions are skipped while the view model's
 * selection mode is visible, and most handlers log exceptions rather than let them escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for ConversationSelectedListItemView.xaml
    /// </summary>
    public partial class ConversationSelectedListItemView : UserControl
    {
        System.Reflection.MethodInfo effectiveValueEntryValueGetMethod;
        System.Reflection.MethodInfo effectiveValuesGetMethod;
        /// <summary>
        /// The view model currently subscribed to. It is replaced on every DataContext change and
        /// cleared on unload, so the handler can be detached from the right object.
        /// </summary>
        ConversationViewModel Oldconvm;
        /// <summary>
        /// Lazily finds and caches the non-public Value getter of the first loaded type named
        /// EffectiveValueEntry, throwing InvalidOperationException when the type, property or
        /// getter is missing.
        /// </summary>
        protected System.Reflection.MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    Type typeEffectiveValueEntry = (from a in AppDomain.CurrentDomain.GetAssemblies()
                                                    from t in a.GetTypes()
                                                    where t.Name == "EffectiveValueEntry"
                                                    select t).FirstOrDefault();

                    if (typeEffectiveValueEntry == null)
                        throw new InvalidOperationException();

                    var p = typeEffectiveValueEntry.GetProperty("Value",
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.DeclaredOnly);

                    if (p == null)
                        throw new InvalidOperationException();

                    this.effectiveValueEntryValueGetMethod = p.GetGetMethod(true);

                    if (this.effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }

                return this.effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Lazily caches the non-public EffectiveValues getter declared on DependencyObject; the
        /// unload handler invokes it to reach this control's value array.
        /// </summary>
        protected System.Reflection.MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    var t = typeof(DependencyObject);

                    var p = t.GetProperty("EffectiveValues",
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.DeclaredOnly);

                    if (p == null)
                        throw new InvalidOperationException();

                    this.effectiveValuesGetMethod = p.GetGetMethod(true);

                    if (this.effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }

                return this.effectiveValuesGetMethod;
            }
        }
        public ConversationSelectedListItemView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ConversationSelectedListItemView_DataContextChanged);
            this.Unloaded += ConversationListItemView_Unloaded;

            // Removing before adding keeps UserControl_Drop attached only once, even if
            // InitializeComponent already attached it.
            this.Drop -= UserControl_Drop;
            this.Drop += UserControl_Drop;

        }
        /// <summary>
        /// Unsubscribes from the view models and, when the application is shutting down, nulls
        /// every slot of the effective-values array. All exceptions are swallowed, so a failure in
        /// the reflection step leaves the control as it was, without notice.
        /// </summary>
        private void ConversationListItemView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {

                // Both the remembered view model and the current DataContext are detached; after
                // DataContextChanged they are normally the same object.
                if (Oldconvm != null)
                {
                    Oldconvm.PropertyChanged -= convm_PropertyChanged;
                    Oldconvm = null;
                }

                if (this.DataContext != null)
                {
                    if (this.DataContext.GetType() == typeof(ConversationViewModel))
                    {
                        ConversationViewModel convm = (ConversationViewModel)this.DataContext;
                        if (convm != null)
                            convm.PropertyChanged -= convm_PropertyChanged;
                    }
                }

                // The control is loaded again after an unload, so its values are kept until the
                // application shuts down.
                if (!this.Dispatcher.HasShutdownStarted)
                {
                    return;
                }

                // Every slot of the array returned by the reflected getter is set to null. The
                // as-cast to Array yields null for any other result, which throws and is
                // swallowed.
                Array effectiveArray = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveArray == null)
                    throw new InvalidOperationException();

                for (int i = 0; i <= effectiveArray.Length - 1; i++)
                    effectiveArray.SetValue(null, i);
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Attached and detached as the bound view model changes, but it has no body, so property
        /// changes on the view model start no work here.
        /// </summary>
        private void convm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Listens to the new conversation and shows its own copy of the last message's document.
        /// </summary>
        private void ConversationSelectedListItemView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The old view model is detached before Oldconvm is overwritten; otherwise its
                // reference to this handler would remain after the switch.
                if (Oldconvm != null)
                    Oldconvm.PropertyChanged -= convm_PropertyChanged;
                // Unlike the exact GetType checks elsewhere, this as-cast also accepts subclasses;
                // any other type, or null, gives null.
                Oldconvm = DataContext as ConversationViewModel;
                // The document is cleared before the early return, so a null or non-conversation
                // context leaves the box empty instead of showing the previous row's message.
                tbMessage.Document = null;
                if (Oldconvm == null)
                    return;
                Oldconvm.PropertyChanged += convm_PropertyChanged;
                if (Oldconvm.LastMessage != null)
                {
                    // The document is saved to XAML in memory and loaded back, which gives
                    // tbMessage a separate FlowDocument instead of the view model's instance. Seek
                    // rewinds the stream so Load reads from the start, and the as-cast leaves the
                    // box empty if the result is not a FlowDocument.
                    System.IO.MemoryStream memStream = new System.IO.MemoryStream();
                    System.Windows.Markup.XamlWriter.Save(Oldconvm.LastMessage.LastMessageDocument, memStream);
                    memStream.Seek(0, System.IO.SeekOrigin.Begin);
                    tbMessage.Document = System.Windows.Markup.XamlReader.Load(memStream) as System.Windows.Documents.FlowDocument;
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        private void UserControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Mouse.SetCursor(Cursors.Wait);

                // Nothing opens while chkSelected is visible; the wait cursor is still set and
                // then reset.
                if (!chkSelected.IsVisible)
                {
                    if (this.DataContext == null)
                        return;

                    // Only an exact ConversationViewModel together with a pressed left button
                    // opens the window. ShowInConversationMessageId is set to 0 before the call,
                    // as in the key handler.
                    if (this.DataContext.GetType() == typeof(ConversationViewModel) && e.LeftButton == MouseButtonState.Pressed)
                    {
                        ConversationViewModel convm = (ConversationViewModel)this.DataContext;
                        convm.ShowInConversationMessageId = 0;
                        convm.ShowConversationWindow();
                    }
                }
                Mouse.SetCursor(Cursors.Arrow);
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        private void btnMedia_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The cast is direct, so a null DataContext causes a NullReferenceException on the
                // next line and any other type causes an InvalidCastException; both are logged.
                ConversationViewModel m_ConversationViewModel = (ConversationViewModel)this.DataContext;
                if (m_ConversationViewModel.IsSelectionEnabled != Visibility.Visible)
                {
                    // Toggles the gallery: when IsgalleryOpen is true the hide command is issued,
                    // otherwise the show command. Nothing happens while selection is visible.
                    if (m_ConversationViewModel.IsgalleryOpen)
                        m_ConversationViewModel.Command = ConversationViewModelCommands.HideMediaGalleryFromConversationList;
                    else
                        m_ConversationViewModel.Command = ConversationViewModelCommands.ShowMediaGalleryFromConversationList;
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        /// <summary>
        /// Shows the Copy effect only for a MediaItem payload while selection is off. Any other
        /// payload keeps the default effect.
        /// </summary>
        private void UserControl_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // A null DataContext throws here and is logged, leaving the drag effect unchanged.
                if (this.DataContext.GetType() == typeof(ConversationViewModel))
                {
                    ConversationViewModel m_ConversationViewModel = (ConversationViewModel)this.DataContext;
                    if (m_ConversationViewModel.IsSelectionEnabled != Visibility.Visible && e.Data.GetDataPresent(typeof(WinWELNEFENDataLibrary.Models.MediaItem)))
                    {
                        e.Effects = DragDropEffects.Copy;
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        private void UserControl_DragLeave(object sender, System.Windows.DragEventArgs e)
        {

        }
        /// <summary>
        /// Drop is tried as a MediaItem, then a file list, then plain text, and only the first
        /// match is handled. All three need selection off. A null DataContext throws on the
        /// first line, and that throw is outside any try block.
        /// </summary>
        private void UserControl_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (this.DataContext.GetType() != typeof(ConversationViewModel))
                return;
            ConversationViewModel m_ConversationViewModel = (ConversationViewModel)this.DataContext;
            // The media-item branch opens the conversation window first. It then copies the media
            // file and its thumbnail next to their originals under a fresh prefix and adds the
            // copies as an attachment.
            if (m_ConversationViewModel.IsSelectionEnabled != Visibility.Visible && e.Data.GetDataPresent(typeof(WinWELNEFENDataLibrary.Models.MediaItem)))
            {

                try
                {
                    WinWELNEFENDataLibrary.Models.MediaItem mediaItem = (WinWELNEFENDataLibrary.Models.MediaItem)e.Data.GetData(typeof(WinWELNEFENDataLibrary.Models.MediaItem));
                    if (mediaItem != null)
                    {
                        m_ConversationViewModel.ShowConversationWindow();
                        // hh is the 12-hour clock, so drops at 01:00:00 and 13:00:00 on the same
                        // day get the same prefix.
                        string prefix = string.Format("New_{0}_", System.DateTime.Now.ToString("ddMMyyyy_hhmmss"));
                        // The attachment name is built from mediaItem.FileName, while the files on
                        // disk are named after the FilePath and ThumbnailPath file names, so the
                        // two names may differ.
                        string newfilename = prefix + mediaItem.FileName;
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(mediaItem.FilePath);
                        string filePath = System.IO.Path.Combine(fileInfo.DirectoryName, prefix + fileInfo.Name);
                        // CopyTo does not overwrite: an existing target throws IOException, which
                        // is logged. If the thumbnail copy fails, the media copy already made
                        // stays on disk and no attachment is added.
                        fileInfo.CopyTo(filePath);

                        System.IO.FileInfo fileInfo2 = new System.IO.FileInfo(mediaItem.ThumbnailPath);
                        string thumbNailPath = System.IO.Path.Combine(fileInfo2.DirectoryName, prefix + fileInfo2.Name);
                        fileInfo2.CopyTo(thumbNailPath);

                        m_ConversationViewModel.AddAttachment(newfilename, filePath, thumbNailPath, mediaItem.MediaType);
                    }
                }
                catch (Exception ex)
                {
                    WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(string.Format("Error while drag and drop in selected conversation\n{0}", ex.ToString())));
                }
            }
            else if (m_ConversationViewModel.IsSelectionEnabled != Visibility.Visible && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                try
                {
                    // FileDrop data is an array of full paths, one for each dropped item.
                    string[] images = (string[])e.Data.GetData(DataFormats.FileDrop);
                    ConversationViewModel convm = (ConversationViewModel)this.DataContext;
                    foreach (string image in images)
                    {
                        // Paths whose type is None are skipped, so unsupported files never count
                        // toward the attachment limit.
                        var type = Utilities.SharedDataService.GetMediaType(image);

                        if (type != WinWELNEFENDataLibrary.Enums.AttachmentType.None)
                        {
                            // The limit is checked before each supported file, and once it is
                            // reached the loop stops and later files are ignored. For example,
                            // with room for two, the third supported file ends the loop.
                            if (convm.IsMaxAttachmentsReached())
                            {
                                break;
                            }
                            else
                                m_ConversationViewModel.Addfile(new System.IO.FileInfo(image), type);
                        }
                    }
                    // The window opens even when no file was added.
                    m_ConversationViewModel.ShowConversationWindow();
                }
                catch (Exception ex)
                {
                    WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString() + ex.StackTrace));
                }
            }
            else if (m_ConversationViewModel.IsSelectionEnabled != Visibility.Visible && e.Data.GetDataPresent(System.Windows.DataFormats.Text))
            {
                {
                    // Dropped text replaces MessageText rather than being appended. This branch
                    // has no try block, so a failure here propagates to the caller.
                    string sdata = (string)e.Data.GetData(System.Windows.DataFormats.Text);
                    m_ConversationViewModel.MessageText = sdata;
                    m_ConversationViewModel.ShowConversationWindow();
                }

            }
        }

        /// <summary>
        /// Chooses whether the preview popup goes above or below from the mouse Y position relative
        /// to the containing window. Above 347, the bottom preview is shown with Top placement and
        /// offset 52; otherwise the top preview is shown with Bottom placement and offset -52. For
        /// example, Y = 400 takes the first case and Y = 347 the second.
        /// </summary>
        public void ShowPopup()
        {
            try
            {
                if (this.DataContext == null)
                    return;

                // GetWindow returns null when the control is not inside a window; that case is
                // logged and nothing changes.
                Window m_ChatWindow = Window.GetWindow(this);
                if (m_ChatWindow != null)
                {
                    double a = Mouse.GetPosition(m_ChatWindow).Y;

                    if (a > 347)
                    {
                        if (this.DataContext.GetType() == typeof(ConversationViewModel))
                        {
                            ConversationViewModel convm = (ConversationViewModel)this.DataContext;
                            if (convm != null)
                            {
                                convm.IsTopPreviewWindow = Visibility.Collapsed;
                                convm.IsBottomPreviewWindow = Visibility.Visible;
                                convm.PreviewWindowPlacementMode = System.Windows.Controls.Primitives.PlacementMode.Top;
                                convm.PreviewWindowVerticalOffset = 52;
                            }
                        }
                    }
                    else
                    {
                        if (this.DataContext.GetType() == typeof(ConversationViewModel))
                        {
                            ConversationViewModel convm = (ConversationViewModel)this.DataContext;
                            if (convm != null)
                            {
                                convm.IsBottomPreviewWindow = Visibility.Collapsed;
                                convm.IsTopPreviewWindow = Visibility.Visible;
                                convm.PreviewWindowPlacementMode = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                                convm.PreviewWindowVerticalOffset = -52;
                            }
                        }
                    }
                }
                else
                    WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry("Parent is Null in Show Pop up"));
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Return opens the conversation just as a left click does. e.Handled is set for every key
        /// that reaches the end, so Tab or an arrow key is also marked handled while the
        /// DataContext is set.
        /// </summary>
        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (this.DataContext == null)
                    return;
                Mouse.SetCursor(Cursors.Wait);

                if (!chkSelected.IsVisible)
                {
                    if (this.DataContext == null)
                        return;

                    if (this.DataContext.GetType() == typeof(ConversationViewModel) && e.Key == Key.Return)
                    {
                        ConversationViewModel convm = (ConversationViewModel)this.DataContext;
                        convm.ShowInConversationMessageId = 0;
                        convm.ShowConversationWindow();
                    }
                }
                Mouse.SetCursor(Cursors.Arrow);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

    }
}
