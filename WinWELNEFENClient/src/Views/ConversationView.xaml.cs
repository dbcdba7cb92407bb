/*
 * Code-behind for a conversation pane with a paged message list, a rich-text compose box and an
 * attachment strip, all driven by a ConversationViewModel set as DataContext. When the DataContext
 * changes, the pager is re-created and a 100 ms timer binds the list. Once the list's containers
 * are generated, the busy overlay hides and ScrollToLastMessage runs: it jumps to a target
 * message, to the end, or back to the item captured before lstMessages_Scroll paged in a chunk.
 * The compose box parses emoji on each edit, turns text or attachments into typing on/off notices
 * through timers, rewrites pastes to one plain line and sends on Return. Attachments come from
 * file dialogs, the image and postcard editor windows and drag and drop, up to seven, and
 * AttachmentButton stays disabled while an editor window is open. ReleaseEventHandlers and the
 * Unloaded handler undo the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENClient.ViewModels.ImageEditor;
using System.ServiceModel;
using System.Windows.Data;
using WinWELNEFENDataLibrary.DataLayer;
using Forms = System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;
using WinWELNEFENClient.Utilities;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENClient.Views.ImageEditor;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Reflection;
using WinWELNEFENClient.Helpers;
using WinWELNEFENClient.CustomControls;
using WinWELNEFENCommon.Utilities;
using System.IO;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for ConversationView.xaml
    /// </summary>
    #region "Conversationview"
    public partial class ConversationView : UserControl
    {

        #region "Private members"


        /// <summary>
        /// Resolves, on first read, the getter of a non-public instance property named Value
        /// declared on the first loaded type whose simple name is EffectiveValueEntry, then caches
        /// it in effectiveValueEntryValueGetMethod so later reads skip the lookup. Any step that
        /// finds nothing throws an InvalidOperationException with no message and caches nothing, so
        /// the next read searches again.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Searches every type of every assembly currently loaded into the AppDomain
                    // and matches on Name alone, so the namespace is not checked and the first
                    // match in assembly order wins. Assembly.GetTypes throws
                    // ReflectionTypeLoadException for an assembly whose types cannot all be
                    // loaded, and that exception propagates to the caller.
                    var effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a => a.GetTypes())
                        .FirstOrDefault(t => t.Name == "EffectiveValueEntry");

                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // DeclaredOnly limits the search to members declared on that exact type, so a
                    // Value property inherited from a base type is not found.
                    var pi = effectiveValueEntryType.GetProperty(
                        "Value",
                        BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic);

                    if (pi == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // Passing true returns the accessor even though it is non-public; without it
                    // GetGetMethod returns null for a non-public getter and the check below would
                    // throw.
                    effectiveValueEntryValueGetMethod = pi.GetGetMethod(true);

                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Same cached lookup as the property above, but taken straight from
        /// typeof(DependencyObject) with no assembly scan: the getter of the non-public instance
        /// property EffectiveValues declared there. ConversationView_Unloaded invokes it against
        /// this control.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var dependencyObjectType = typeof(DependencyObject);
                    var pi = dependencyObjectType.GetProperty(
                        "EffectiveValues",
                        BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic);

                    if (pi == null)
                    {
                        throw new InvalidOperationException();
                    }

                    effectiveValuesGetMethod = pi.GetGetMethod(true);

                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return effectiveValuesGetMethod;
            }
        }

        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;
        /// <summary>
        /// Created anew on every DataContext change with a 100 ms interval; its tick stops it at
        /// once, so it acts as a one-shot delay before the message list is bound.
        /// </summary>
        private Forms.Timer tmr;
        /// <summary>
        /// Default collection view over the view model's MessagesView that lstMessages is bound to.
        /// Null means the list is not bound yet: tmr_Tick binds only while it is null, and a
        /// DataContext change or ReleaseEventHandlers resets it.
        /// </summary>
        private ICollectionView cvs;
        /// <summary>
        /// Counts ticks of _stopScrolltoLastMsg; the second tick resets it to zero and ends that
        /// timer's run.
        /// </summary>
        private int _scrollToLastMessageCount = 0;
        /// <summary>
        /// 2.5 second timer started by ScrollToLastMessage after a jump to a message or to the end;
        /// its ticks repeat the scroll and clear the busy flags, and the second one stops it and
        /// sets this field back to null.
        /// </summary>
        private Forms.Timer _stopScrolltoLastMsg;
        /// <summary>
        /// Clears the view model's TypeingIndicator 30 seconds after it was last set to true; each
        /// new true restarts the countdown.
        /// </summary>
        private Forms.Timer _typeingIndicatorTimer;
        /// <summary>
        /// Resends the typing-on notice every 10 seconds while IsTypingOn stays true; created on
        /// the first true and kept until ReleaseEventHandlers drops it.
        /// </summary>
        private Forms.Timer _typeingOnTimer;
        /// <summary>
        /// Re-entrancy guard for MessageEntryTextBox_TextChanged: if EmojiHelper.ParseText edits
        /// the document, the TextChanged it raises finds this flag set and returns instead of
        /// parsing again.
        /// </summary>
        private bool _isParsing;

        /// <summary>
        /// The editor windows stay referenced while open, so a second click on the same attachment
        /// button restores and raises the open window rather than creating another.
        /// </summary>
        public ImageEditorWindow _imageWindow;
        ImageEditorViewModel _imageWindowviewModel;

        public PostCardEditorWindow _postCardWindow;
        PostCardViewModel _postCardWindowViewModel;

        /// <summary>
        /// One-second dispatcher timers that turn off Topmost on the postcard and image editor
        /// windows after those windows have been forced to the front.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer3;
        private System.Windows.Threading.DispatcherTimer imageWindowtimer;
        /// <summary>
        /// Paging gates read by lstMessages_Scroll. Top starts armed and bottom disarmed, so before
        /// the first chunk load is displayed only reaching the top fetches a chunk; each fetch
        /// disarms its own edge, and the paging branch of ScrollToLastMessage re-arms both.
        /// </summary>
        bool bTopPageLoadRequired = true;
        bool bBottomPageLoadRequired = false;
        /// <summary>
        /// True when the last chunk was requested by reaching the top, false when it was requested
        /// by reaching the bottom.
        /// </summary>
        bool bScrolledUp = false;
        /// <summary>
        /// The item at the edge the user reached. It is captured before a chunk is requested and
        /// looked up again by its Date after the list regenerates, so the view returns to it; it is
        /// reset to null once restored.
        /// </summary>
        object lstItemInView;

        #endregion

        /// <summary>
        /// Wires the view to its view model and controls: DataContext changes set up paging and
        /// binding, pastes into the entry box go through TextBoxPastingEventHandler, container
        /// generation drives the busy overlay and scrolling, and emoji picks from the picker are
        /// inserted into the entry box.
        /// </summary>
        public ConversationView()
        {
            this.InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ConversationView_DataContextChanged);
            DataObject.AddPastingHandler(this.MessageEntryTextBox, TextBoxPastingEventHandler);
            this.lstMessages.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
            this.emogiView1.DataContextChanged += new DependencyPropertyChangedEventHandler(emogiView1_DataContextChanged);

            this.Unloaded += new RoutedEventHandler(ConversationView_Unloaded);
            this.Loaded += new RoutedEventHandler(ConversationView_Loaded);
            // The busy overlay shows from the start; ItemContainerGenerator_StatusChanged hides it
            // once the list's containers have been generated.
            ctlbusy.Visibility = Visibility.Visible;
            this.emogiView1.SetFocus += new EventHandler(emogiView1_SetFocus);
            // Records the entry box as the logical focus of gridComposeMessage;
            // ConversationView_Loaded also gives it keyboard focus.
            FocusManager.SetFocusedElement(gridComposeMessage, MessageEntryTextBox);


            //Overriding WPF default drops
            this.MessageEntryTextBox.Drop += new DragEventHandler(MessageEntryTextBox_Drop);
        }

        /// <summary>
        /// Marks any drop onto the entry box as handled, so handlers further along the route that
        /// skip handled events ignore it, and removes the drop highlight that UserControl_DragEnter
        /// drew on MainBorder.
        /// </summary>
        private void MessageEntryTextBox_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;

            RevertDropEffect();
        }

        private void ConversationView_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(MessageEntryTextBox);
        }

        /// <summary>
        /// Teardown on unload. All steps share one try with an empty catch, so if the reflection
        /// step throws, the later unsubscription from the view model does not happen and no error
        /// is logged.
        /// </summary>
        private void ConversationView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Loaded -= new RoutedEventHandler(ConversationView_Loaded);

                // Invokes the non-public EffectiveValues getter of DependencyObject on this
                // control and expects an array back; a null or non-array result throws into the
                // empty catch.
                var array = EffectiveValuesGetMethod.Invoke(this, null) as Array;

                if (array == null)
                {
                    throw new InvalidOperationException();
                }

                // Sets every slot of the returned array to null through Array.SetValue, working on
                // the array object the getter handed back.
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(null, i);
                }

                // The exact type comparison means a subclass of ConversationViewModel is not
                // unsubscribed here; the same exact-type check recurs throughout the file.
                if (this.DataContext != null && this.DataContext.GetType() == typeof(ConversationViewModel))
                {
                    ConversationViewModel cm = (ConversationViewModel)this.DataContext;
                    if (cm != null)
                    {
                        cm.PropertyChanged -= new PropertyChangedEventHandler(convm_PropertyChanged);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Assigns DataContext before attaching DataContextChanged, so
        /// ConversationView_DataContextChanged does not run for this view model: no PropertyChanged
        /// subscription, pager set-up or list binding happens here. The other handlers that the
        /// parameterless constructor attaches are not attached either.
        /// </summary>
        public ConversationView(ConversationViewModel ViewModel)
        {
            this.InitializeComponent();
            this.DataContext = ViewModel;
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ConversationView_DataContextChanged);
        }
        /// <summary>
        /// Explicit teardown for callers that discard the view. It unsubscribes from the
        /// conversation and emoji view models, detaches the timer, DataContext and generator
        /// handlers, releases the emoji view, clears bindings and finally sets several named
        /// elements to null. Order matters: emogiView1 is used for unsubscribing and for its own
        /// ReleaseEventHandlers before it is nulled. Those fields stay null afterwards, so code
        /// that runs on this view after the call reads null for them. A failure is logged and ends
        /// the teardown at the failing step.
        /// </summary>
        public void ReleaseEventHandlers()
        {
            try
            {

                if (this.DataContext != null && this.DataContext.GetType() == typeof(ConversationViewModel))
                {
                    ConversationViewModel cm = (ConversationViewModel)this.DataContext;
                    if (cm != null)
                    {
                        cm.PropertyChanged -= new PropertyChangedEventHandler(convm_PropertyChanged);
                    }
                }


                // Detaches the typing tick handler and drops the timer reference; a later
                // IsTypingOn change would create a fresh timer.
                if (_typeingOnTimer != null)
                {
                    _typeingOnTimer.Tick -= new EventHandler(_typeingOnTimer_Tick);

                }

                _typeingOnTimer = null;

                this.DataContextChanged -= new DependencyPropertyChangedEventHandler(ConversationView_DataContextChanged);
                this.lstMessages.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerGenerator_StatusChanged);
                // With cvs cleared, tmr_Tick would bind the list again if it ran.
                cvs = null;

                if (this.emogiView1.DataContext != null && this.emogiView1.DataContext.GetType() == typeof(EmojiViewModel))
                {
                    ((EmojiViewModel)this.emogiView1.DataContext).PropertyChanged -= new PropertyChangedEventHandler(EmojiViewModel_PropertyChanged);

                }
                this.emogiView1.DataContextChanged -= new DependencyPropertyChangedEventHandler(emogiView1_DataContextChanged);
                emogiView1.ReleaseEventHandlers();
                // The popup's and the emoji view's DataContext bindings are cleared before their
                // fields are nulled, because after that this code can no longer reach those
                // elements.
                BindingOperations.ClearBinding(this.EmojiPopup, Control.DataContextProperty);
                BindingOperations.ClearBinding(this.emogiView1, Control.DataContextProperty);

                emogiView1 = null;
                EmojiButtton = null;
                EmojiPopup = null;

                imgContact1 = null;
                imgContact2 = null;
                imgContact3 = null;
                imgContact4 = null;

                // Only the tick handler is detached from the list-binding timer.
                if (tmr != null)
                {
                    tmr.Tick -= new EventHandler(tmr_Tick);
                }

                // Removes every binding set on this control's own properties; bindings on child
                // elements, apart from the two cleared above, are not touched by this call.
                BindingOperations.ClearAllBindings(this);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));

            }
        }


        #region "Emoji Pop"

        /// <summary>
        /// Follows the emoji picker's DataContext. Removing the handler before adding it keeps a
        /// single subscription when the same EmojiViewModel is assigned again. A null DataContext,
        /// or one of any other type, leaves the subscriptions as they are.
        /// </summary>
        private void emogiView1_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (emogiView1.DataContext == null)
                    return;

                if (this.emogiView1.DataContext.GetType() == typeof(EmojiViewModel))
                {
                    ((EmojiViewModel)this.emogiView1.DataContext).PropertyChanged -= new PropertyChangedEventHandler(EmojiViewModel_PropertyChanged);
                    ((EmojiViewModel)this.emogiView1.DataContext).PropertyChanged += new PropertyChangedEventHandler(EmojiViewModel_PropertyChanged);

                }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }
        }

        /// <summary>
        /// Only the SelecetdEmoji notification is acted on; the string must match the name the view
        /// model raises, spelling included. A null selection is ignored, so clearing the selection
        /// inserts nothing.
        /// </summary>
        private void EmojiViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            try
            {

                switch (e.PropertyName)
                {
                    case "SelecetdEmoji":
                        // Direct cast: if the picker's DataContext is some other type, the cast
                        // throws and the exception is logged.
                        EmojiViewModel evm = (EmojiViewModel)this.emogiView1.DataContext;

                        if (evm == null)
                            return;

                        if (evm.SelecetdEmoji == null)
                            return;

                        InsertEmoji(evm.SelecetdEmoji);

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }
        }


        #region "Add Emoji"

        /// <summary>
        /// Inserts emo as a 22 by 22 image at the caret, replacing any selected text first, then
        /// returns focus to the entry box. The edits between BeginChange and EndChange form one
        /// change block of the RichTextBox. Errors are logged and leave whatever was done so far in
        /// place.
        /// </summary>
        private void InsertEmoji(Emoji emo)
        {
            if (emo == null)
                return;

            try
            {

                //Start inserting the text without triggering any undo events into the undo stack
                MessageEntryTextBox.BeginChange();

                //Clear selText if it exists

                if (MessageEntryTextBox.Selection.Text != string.Empty)
                {
                    // Emptying the selection removes the selected text, so the emoji replaces it
                    // rather than being added beside it.
                    MessageEntryTextBox.Selection.Text = string.Empty;
                }
                //Now get the TexPointer
                TextPointer caretPos = null;
                // A new pointer at the caret position; it is used both to place the caret and as
                // the insertion point of the InlineUIContainer.
                caretPos = MessageEntryTextBox.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);

                //Set caret position of the RTB
                MessageEntryTextBox.CaretPosition = caretPos;

                Image emojiImage = new Image();
                BitmapImage bmpImage = new BitmapImage();
                bmpImage.BeginInit();
                bmpImage.UriSource = new Uri("pack://application:,,," + emo.Icon, UriKind.RelativeOrAbsolute);
                // BitmapImage takes its UriSource between BeginInit and EndInit and starts loading
                // from it at EndInit.
                bmpImage.EndInit();
                emojiImage.Source = bmpImage as ImageSource;
                emojiImage.Width = 22;
                emojiImage.Height = 22;
                emojiImage.Stretch = Stretch.Fill;


                //Insert emoji at the desired position
                InlineUIContainer iContainer = new InlineUIContainer(emojiImage, caretPos);

                // Center alignment places the image on the middle of the text line instead of on
                // its baseline.
                iContainer.BaselineAlignment = BaselineAlignment.Center;

                MessageEntryTextBox.CaretPosition = caretPos;
                //End Inserting Text
                MessageEntryTextBox.EndChange();
                //Mover Caret to after the emoji
                caretPos = MessageEntryTextBox.CaretPosition.GetNextInsertionPosition(LogicalDirection.Forward);
                // GetNextInsertionPosition returns null when no insertion position follows the
                // caret, that is, at the end of the content; the box then scrolls to its end. The
                // position found is not assigned to the caret.
                if (caretPos == null)
                {
                    MessageEntryTextBox.ScrollToEnd();

                }
                this.MessageEntryTextBox.Focus();
                Keyboard.Focus(MessageEntryTextBox);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        #endregion

        /// <summary>
        /// Raised by the emoji view; hands logical and keyboard focus back to the entry box.
        /// </summary>
        private void emogiView1_SetFocus(object sender, EventArgs e)
        {
            MessageEntryTextBox.Focus();
            Keyboard.Focus(MessageEntryTextBox);
        }
        #endregion

        #region "Convesation View"
        /// <summary>
        /// Drives the busy overlay from container generation: while containers are not yet
        /// generated the overlay shows, and once they are, the scroll logic runs.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.lstMessages.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    ctlbusy.Visibility = Visibility.Hidden;
                    // Queued at Input priority rather than run at once, so data binding, layout
                    // and rendering work queued at higher priorities finishes first and
                    // ScrollToLastMessage sees the laid-out containers.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                    {
                        try
                        {
                            ScrollToLastMessage();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                        }

                    }));

                }
                else
                {
                    ctlbusy.Visibility = Visibility.Visible;

                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }
        }

        /// <summary>
        /// One-shot: the timer is stopped first, so the 100 ms delay after a DataContext change
        /// ends in a single binding pass.
        /// </summary>
        void tmr_Tick(object sender, EventArgs e)
        {

            try
            {
                tmr.Stop();

                // Direct cast: a DataContext that is not a ConversationViewModel throws here, the
                // exception is logged, and the list stays unbound.
                ConversationViewModel vm = (ConversationViewModel)this.DataContext;
                lstMessages.Visibility = Visibility.Visible;

                if (cvs == null)
                {
                    // RefeshMessages is asked to build MessagesView only when it is missing; an
                    // existing view is reused.
                    if (vm.MessagesView == null)
                    {
                        vm.RefeshMessages();
                    }
                    // GetDefaultView returns the default view WPF shares for that collection, so
                    // other controls bound to the same collection see the same sorting, filtering
                    // and current item.
                    cvs = CollectionViewSource.GetDefaultView(vm.MessagesView);
                    lstMessages.ItemsSource = cvs;
                }
                Keyboard.Focus(MessageEntryTextBox);

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }
        }
        #endregion

        #region "Conversation View private methods"

        /// <summary>
        /// Follows the conversation this view shows: the old one loses its handler and pager, the
        /// new one gets both, its pager loads the first page, and the timer binds the list.
        /// </summary>
        void ConversationView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ConversationViewModel oldvm = e.OldValue as ConversationViewModel;
                if (oldvm != null)
                {
                    oldvm.PropertyChanged -= new PropertyChangedEventHandler(convm_PropertyChanged);
                    // The outgoing conversation loses this view's handler and its pager, so its
                    // notifications no longer reach this view.
                    oldvm.DisposePager();
                }
                ConversationViewModel vm = e.NewValue as ConversationViewModel;
                if (vm == null)
                    return;
                vm.PropertyChanged += new PropertyChangedEventHandler(convm_PropertyChanged);
                // A conversation opened before keeps its pager; its window's close emptied the list.
                vm.DisposePager();
                vm.InitPager();
                // Clearing cvs makes the next tmr_Tick bind the list to the new conversation's
                // messages.
                cvs = null;
                // A new 100 ms timer per change. Its tick, not this handler, binds the list, so
                // the binding happens after this change has been processed.
                tmr = new Forms.Timer();
                tmr.Interval = 100;
                tmr.Tick += new EventHandler(tmr_Tick);
                tmr.Start();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }
        }

        /// <summary>
        /// Maps conversation view model notifications to view changes by property name. The names
        /// are compared as strings, so they must match what the view model raises. Unlisted names
        /// are ignored, and any exception is logged.
        /// </summary>
        void convm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "Command":
                        // Command switches between the edit and normal layouts, forwards the
                        // recipients request to the window's view model, or opens a compose view;
                        // any other command value changes nothing here.
                        if (this.DataContext != null && this.DataContext.GetType() == typeof(ConversationViewModel))
                        {
                            // Edit mode swaps the compose area for the edit bar and turns off drag
                            // and drop. ShowNormalMode (Cancel) restores both.
                            if (((ConversationViewModel)this.DataContext).Command == ConversationViewModelCommands.ShowInEditMode)
                            {
                                btnEditConversation.Visibility = System.Windows.Visibility.Collapsed;
                                gridJustMe.Visibility = System.Windows.Visibility.Collapsed;
                                gridEditConversation.Visibility = System.Windows.Visibility.Visible;
                                gridComposeMessage.Visibility = System.Windows.Visibility.Collapsed;
                                this.AllowDrop = false;
                            }
                            else if (((ConversationViewModel)this.DataContext).Command == ConversationViewModelCommands.ShowNormalMode)
                            {
                                // Normal mode shows the edit button and the compose area again and
                                // hides both the edit bar and gridJustMe.
                                btnEditConversation.Visibility = System.Windows.Visibility.Visible;
                                gridJustMe.Visibility = System.Windows.Visibility.Collapsed;
                                gridEditConversation.Visibility = System.Windows.Visibility.Collapsed;
                                gridComposeMessage.Visibility = System.Windows.Visibility.Visible;
                                this.AllowDrop = true;

                            }
                            else if (((ConversationViewModel)this.DataContext).Command == ConversationViewModelCommands.ShowRecepientsView)
                            {
                                ((ConversationWindowViewModel)((ConversationViewModel)this.DataContext).ConversationWindow.DataContext).Command = ConversationWindowCommands.ShowRecipientsView;
                            }
                            // The recipients view's Message buttons: compose to all of them, or to the one selected.
                            else if (((ConversationViewModel)this.DataContext).Command == ConversationViewModelCommands.ShowComposeView)
                            {
                                // All recipients of this conversation are handed to the main view
                                // model's compose view.
                                SharedDataService.GetWELNEFENMainViewModel().ShowComposeView(((ConversationViewModel)this.DataContext).Recipients);
                            }
                            else if (((ConversationViewModel)this.DataContext).Command == ConversationViewModelCommands.ShowComposeViewForSelectedRecipient && ((ConversationViewModel)this.DataContext).SelectedRecipient != null)
                            {
                                // Only the selected recipient, wrapped in a one-element array;
                                // with no selected recipient this branch is skipped and nothing
                                // opens.
                                SharedDataService.GetWELNEFENMainViewModel().ShowComposeView(new[] { ((ConversationViewModel)this.DataContext).SelectedRecipient });
                            }
                        }

                        break;
                    case "IsAttachmentPresent":
                        // UpdateTypingStatus counts attachments as typing, so adding or removing
                        // one re-evaluates IsTypingOn even when the text is unchanged.
                        UpdateTypingStatus();
                        break;
                    // Turns IsTypingOn into typing notices. The first true creates the 10 second
                    // timer and sends typing-on at once. A true while the timer runs does nothing.
                    // A true after the timer was stopped restarts it without an immediate send, so
                    // the next typing-on goes out on its first tick ten seconds later. False stops
                    // the timer and sends typing-off, but only if a timer exists.
                    case "IsTypingOn": // you can used this to send type on/off messageS

                        if (this.DataContext != null && this.DataContext.GetType() == typeof(ConversationViewModel))
                        {
                            ConversationViewModel ovevm = (ConversationViewModel)this.DataContext;
                            if (ovevm.IsTypingOn)
                            {
                                if (_typeingOnTimer == null)
                                {
                                    _typeingOnTimer = new Forms.Timer();
                                    _typeingOnTimer.Tick += new EventHandler(_typeingOnTimer_Tick);
                                    _typeingOnTimer.Interval = 10000; // 10 seconds
                                    ovevm.SendTypingON();
                                }

                                // A running timer is left alone, so repeated true notifications do
                                // not reset its 10 second period.
                                if (_typeingOnTimer.Enabled)
                                {
                                    break;
                                }
                                _typeingOnTimer.Start();

                            }
                            else
                            {
                                // Typing-off is sent only when a timer exists, and the timer is
                                // created together with the first typing-on.
                                if (_typeingOnTimer != null)
                                {
                                    _typeingOnTimer.Stop();
                                    ovevm.SendTypingOff();
                                }
                            }

                        }

                        break;
                    // Keeps the remote typing indicator shown for 30 seconds after each true,
                    // because stopping and starting the timer restarts the full interval. For
                    // example, trues at 0 s and 20 s clear the indicator at 50 s through
                    // _typeingIndicatorTimer_Tick.
                    case "TypeingIndicator":

                        if (this.DataContext != null && this.DataContext.GetType() == typeof(ConversationViewModel))
                        {
                            ConversationViewModel vm = (ConversationViewModel)this.DataContext;
                            if (vm.TypeingIndicator)
                            {
                                if (_typeingIndicatorTimer == null)
                                {
                                    _typeingIndicatorTimer = new Forms.Timer();

                                    _typeingIndicatorTimer.Tick += new EventHandler(_typeingIndicatorTimer_Tick);         // timer event
                                }
                                //hide the tynig and reset the value hide after 30 sec
                                _typeingIndicatorTimer.Stop();
                                _typeingIndicatorTimer.Interval = 30000; // 30 seconds
                                _typeingIndicatorTimer.Start();

                            }
                            else
                            {
                                if (_typeingIndicatorTimer != null)
                                {
                                    _typeingIndicatorTimer.Stop();
                                }

                            }

                        }

                        break;

                    // Appends the view model's MessageText after the entry box's current content;
                    // the box is not cleared first. MessageEntryTextBox_PreviewKeyDown sets
                    // MessageText before sending, so a notification raised by that assignment also
                    // lands here.
                    case "MessageText":
                        if (this.DataContext != null && this.DataContext.GetType() == typeof(ConversationViewModel))
                        {
                            ConversationViewModel cvm = (ConversationViewModel)this.DataContext;

                            MessageEntryTextBox.AppendText("");
                            MessageEntryTextBox.AppendText(cvm.MessageText);



                        }
                        break;
                    // A one-shot request: after scrolling, IsScrollToMessage is set back to false,
                    // so the next request is a fresh change. If that reset raises a notification,
                    // the check above ignores it.
                    case "IsScrollToMessage":
                        if (this.DataContext != null && this.DataContext.GetType() == typeof(ConversationViewModel))
                        {
                            ConversationViewModel cvm = (ConversationViewModel)this.DataContext;
                            if (cvm.IsScrollToMessage)
                            {
                                ScrollToLastMessage();
                                cvm.IsScrollToMessage = false;
                            }
                        }
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));

            }

        }


        /// <summary>
        /// Fires 30 seconds after the last TypeingIndicator true and clears it. If the view model
        /// raises that change, the TypeingIndicator case of convm_PropertyChanged stops this timer.
        /// </summary>
        private void _typeingIndicatorTimer_Tick(object sender, EventArgs e)
        {
            try
            {


                if (this.DataContext == null) return;
                if (this.DataContext.GetType() != typeof(ConversationViewModel)) return;
                ConversationViewModel vm = (ConversationViewModel)this.DataContext;
                vm.TypeingIndicator = false;

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }


        }

        /// <summary>
        /// Get ScrollViewer
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            // Depth-first, pre-order search of the visual tree below o, o itself included; it
            // returns the first ScrollViewer found and tries siblings in child-index order. It
            // returns null when there is none, for example when o's template has not been applied
            // and it has no visual children yet, or when the walk throws (logged), as it does for
            // a null o.
            try
            {
                // Return the DependencyObject if it is a ScrollViewer
                if (o is ScrollViewer)
                { return o; }

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
                {
                    var child = VisualTreeHelper.GetChild(o, i);
                    DependencyObject result = ConversationView.GetScrollViewer(child);

                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }
            return null;
        }


        /// <summary>
        /// Runs once the list has regenerated its containers, and when IsScrollToMessage is
        /// requested. From the view model's state it picks one of three outcomes: a jump to
        /// ShowInConversationMessageId, a scroll to the end, or a return to the edge item after a
        /// chunk load. The first two also start _stopScrolltoLastMsg, whose ticks repeat the scroll
        /// later. Any exception is logged and ends the call.
        /// </summary>
        private void ScrollToLastMessage()
        {

            if (this.DataContext == null) return;
            try
            {
                if (this.DataContext.GetType() == typeof(ConversationViewModel))
                {
                    ConversationViewModel cvm = (ConversationViewModel)this.DataContext;

                    // The conversation's busy flag is cleared before any branch runs, so it drops
                    // even when no branch scrolls.
                    cvm.IsBusy = false;

                    // A jump to a specific message needs both the LoadPage state and a positive
                    // message id; an id of 0 means there is no target.
                    if (cvm.PageLoadInfo == PageLoadInfo.LoadPage && cvm.ShowInConversationMessageId > 0)
                    {

                        ScrollViewer objScrollViewer = GetScrollViewer(lstMessages) as ScrollViewer;
                        if (objScrollViewer != null)
                        {
                            if (_stopScrolltoLastMsg == null)
                            {
                                _stopScrolltoLastMsg = new Forms.Timer();
                                _stopScrolltoLastMsg.Interval = 2500;
                                _stopScrolltoLastMsg.Tick -= new EventHandler(_stopScrolltoLastMsg_Tick);
                                _stopScrolltoLastMsg.Tick += new EventHandler(_stopScrolltoLastMsg_Tick);
                            }
                            _stopScrolltoLastMsg.Start();
                        }

                        // Looks up the target by message id among cvm.Messages. Every element must
                        // be a MessageViewModel, or Cast throws and the outer catch ends the call.
                        var item = ((System.Collections.IEnumerable)cvm.Messages).Cast<MessageViewModel>()
                                      .Where(mv => mv.Message.Id == cvm.ShowInConversationMessageId).FirstOrDefault();

                        if (item != null)
                        {
                            if (lstMessages.Items.Count > 0)
                            {
                                // Selecting the item and scrolling it into view both go through
                                // lstMessages.Items; lstMessages_SelectionChanged reports the
                                // selection to the view model and then clears it.
                                int tempSelectedIndex = (lstMessages.Items.IndexOf(item));
                                lstMessages.SelectedIndex = tempSelectedIndex;
                                lstMessages.ScrollIntoView(lstMessages.Items[tempSelectedIndex]);
                            }

                        }
                    }
                    else if (cvm.PageLoadInfo == PageLoadInfo.LoadLastPage || cvm.Pager.IsLastPage)
                    {

                        //Scroll to End of Conversation


                        ScrollViewer objScrollViewer = GetScrollViewer(lstMessages) as ScrollViewer;
                        if (objScrollViewer != null)
                        {
                            // Reached when PageLoadInfo is LoadLastPage or the pager reports its
                            // last page; the view scrolls to the bottom, and the settle timer
                            // repeats that later.
                            objScrollViewer.ScrollToEnd();
                            if (_stopScrolltoLastMsg == null)
                            {
                                _stopScrolltoLastMsg = new Forms.Timer();
                                _stopScrolltoLastMsg.Interval = 2500;
                                _stopScrolltoLastMsg.Tick -= new EventHandler(_stopScrolltoLastMsg_Tick);
                                _stopScrolltoLastMsg.Tick += new EventHandler(_stopScrolltoLastMsg_Tick);
                            }
                            _stopScrolltoLastMsg.Start();
                        }
                    }
                    else
                    {
                        // The remaining case is a chunk loaded by lstMessages_Scroll: the
                        // page-loading flag is cleared and the view is brought back to
                        // lstItemInView.
                        if (cvm.Pager != null)
                        {
                            cvm.IsBusyLoadingPage = false;

                            #region "Loadpage"
                            try
                            {
                                // Both directions restore the same way: the first item whose Date
                                // equals the captured item's Date is selected, layout is updated,
                                // and the item is scrolled into view. Matching is by Date only, so
                                // of two items with equal Date the first wins. Example: at the top
                                // of a 50-item list, lstItemInView is Items[0]; if the previous
                                // chunk adds 20 items in front, that item now sits at index 20 and
                                // is scrolled back into view instead of the view staying at the
                                // new top.
                                if (bScrolledUp)
                                {
                                    if (lstItemInView != null)
                                    {
                                        // Every item in the list must implement IMessageDateTime,
                                        // or Cast throws; the inner catch logs it, and the gates
                                        // are still re-armed below.
                                        var itemUp = lstMessages.Items.Cast<IMessageDateTime>()
                                                    .Where(mv => mv.Date == ((IMessageDateTime)lstItemInView).Date).FirstOrDefault();
                                        if (itemUp != null)
                                        {
                                            if (lstMessages.Items.Count > 0)
                                            {
                                                int tempSelectedIndexUp = (lstMessages.Items.IndexOf(itemUp));
                                                lstMessages.SelectedIndex = tempSelectedIndexUp;
                                                // UpdateLayout forces a synchronous layout pass, so
                                                // the newly loaded items are measured before
                                                // ScrollIntoView positions the target.
                                                lstMessages.UpdateLayout();
                                                lstMessages.ScrollIntoView(lstMessages.Items[tempSelectedIndexUp]);
                                            }

                                        }
                                    }
                                    // Cleared whether or not the item was found, so a stale
                                    // capture is not reused for the next load.
                                    lstItemInView = null;
                                }
                                else
                                {
                                    if (lstItemInView != null)
                                    {
                                        var item = lstMessages.Items.Cast<IMessageDateTime>()
                                                                           .Where(mv => mv.Date == ((IMessageDateTime)lstItemInView).Date).FirstOrDefault();

                                        if (item != null)
                                        {
                                            if (lstMessages.Items.Count > 0)
                                            {
                                                int tempSelectedIndex = (lstMessages.Items.IndexOf(item));
                                                lstMessages.SelectedIndex = tempSelectedIndex;
                                                lstMessages.UpdateLayout();
                                                lstMessages.ScrollIntoView(lstMessages.Items[tempSelectedIndex]);
                                            }

                                        }
                                    }
                                    lstItemInView = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
                            }
                            // Both edges are re-armed only here, after the load has been
                            // displayed, so a chunk request cannot repeat until its result has
                            // been handled.
                            bTopPageLoadRequired = true;
                            bBottomPageLoadRequired = true;
                            #endregion
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }
        }

        /// <summary>
        /// Settle passes after a jump: the timer ticks at 2.5 s and 5 s. Both ticks clear the busy
        /// flags and reselect the target message in the LoadPage case. The second tick also resets
        /// the counter, stops and discards the timer and ends the request. For a message jump it
        /// zeroes ShowInConversationMessageId and sets PageLoadInfo to None once the item is found;
        /// for the end case it sets PageLoadInfo to None and scrolls to the end once more.
        /// </summary>
        void _stopScrolltoLastMsg_Tick(object sender, EventArgs e)
        {
            try
            {
                _scrollToLastMessageCount++;

                if (_scrollToLastMessageCount == 2)
                {
                    _scrollToLastMessageCount = 0;
                    if (_stopScrolltoLastMsg != null)
                    {
                        _stopScrolltoLastMsg.Stop();
                        // With the field back to null, the next ScrollToLastMessage creates a
                        // fresh timer with the count at zero; the stopped timer keeps its handler
                        // but does not tick again.
                        _stopScrolltoLastMsg = null;
                    }

                    if (this.DataContext == null) return;

                    if (this.DataContext.GetType() == typeof(ConversationViewModel))
                    {

                        ConversationViewModel cvm = (ConversationViewModel)this.DataContext;

                        cvm.IsBusyLoadingPage = false;
                        cvm.IsBusy = false;

                        if (cvm.PageLoadInfo == PageLoadInfo.LoadPage && cvm.ShowInConversationMessageId > 0)
                        {

                            var item = ((System.Collections.IEnumerable)cvm.Messages).Cast<MessageViewModel>()
                                          .Where(mv => mv.Message.Id == cvm.ShowInConversationMessageId).FirstOrDefault();

                            if (item != null)
                            {
                                if (lstMessages.Items.Count > 0)
                                {
                                    int tempSelectedIndex = (lstMessages.Items.IndexOf(item));
                                    lstMessages.SelectedIndex = tempSelectedIndex;
                                    lstMessages.ScrollIntoView(lstMessages.Items[tempSelectedIndex]);
                                    // Clearing the id and the state ends the jump, so later
                                    // ScrollToLastMessage calls no longer take the jump branch or
                                    // select this message again.
                                    cvm.ShowInConversationMessageId = 0;
                                    cvm.PageLoadInfo = PageLoadInfo.None;
                                }
                            }

                        }
                        else if (cvm.PageLoadInfo == PageLoadInfo.LoadLastPage || cvm.Pager.IsLastPage)
                        {
                            // PageLoadInfo goes back to None before the final scroll to the end.
                            cvm.PageLoadInfo = PageLoadInfo.None;
                            //Scroll to End of Conversation
                            ScrollViewer objScrollViewer = GetScrollViewer(lstMessages) as ScrollViewer;
                            if (objScrollViewer != null)
                            {
                                objScrollViewer.ScrollToEnd();

                            }
                        }

                    }
                }
                else
                {
                    // First tick: the same reselection of the target message, but without clearing
                    // the request, so the second tick can still find and reselect it.
                    if (this.DataContext == null) return;

                    if (this.DataContext.GetType() == typeof(ConversationViewModel))
                    {

                        ConversationViewModel cvm = (ConversationViewModel)this.DataContext;

                        cvm.IsBusyLoadingPage = false;
                        cvm.IsBusy = false;

                        if (cvm.PageLoadInfo == PageLoadInfo.LoadPage && cvm.ShowInConversationMessageId > 0)
                        {

                            var item = ((System.Collections.IEnumerable)cvm.Messages).Cast<MessageViewModel>()
                                          .Where(mv => mv.Message.Id == cvm.ShowInConversationMessageId).FirstOrDefault();

                            if (item != null)
                            {
                                if (lstMessages.Items.Count > 0)
                                {
                                    int tempSelectedIndex = (lstMessages.Items.IndexOf(item));
                                    lstMessages.SelectedIndex = tempSelectedIndex;
                                    lstMessages.ScrollIntoView(lstMessages.Items[tempSelectedIndex]);
                                }

                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }

        }


        // Scroll to the  last Attachment
        private void ScrollToLastAttachment()
        {
            // Scrolls the attachment strip's ScrollViewer fully to the right. Callers queue it at
            // Input priority after adding an attachment, so the binding and layout work that
            // creates the new item's container runs first. It does nothing when lstAttachment has
            // no ScrollViewer in its visual tree.
            try
            {
                ScrollViewer objScrollViewer = GetScrollViewer(lstAttachment) as ScrollViewer;
                if (objScrollViewer != null)
                {
                    objScrollViewer.ScrollToRightEnd();

                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }

        }

        #endregion
        #region "Message Entry Control"
        /// <summary>
        /// Refuses typed characters once the document text reaches 1000 characters. TextRange.Text
        /// includes paragraph breaks, so a single paragraph holding 998 characters measures 1000
        /// with its closing line break, and the next keystroke is swallowed. Pasted text does not
        /// pass through PreviewTextInput and is not limited here.
        /// </summary>
        private void MessageEntryTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            RichTextBox rtxb = (RichTextBox)sender;
            TextRange txtrange = new TextRange(rtxb.Document.ContentStart, rtxb.Document.ContentEnd);

            if (txtrange.Text.Length >= 1000) 
            {
                e.Handled = true;
            }
        }
        #endregion


        /// <summary>
        /// Derives IsTypingOn from the compose area: true when at least one attachment is selected
        /// or the plain text that EmojiHelper.GetPlainText extracts is non-empty, false otherwise.
        /// The IsTypingOn case of convm_PropertyChanged turns the change into typing notices.
        /// </summary>
        private void UpdateTypingStatus()
        {
            if (this.DataContext == null) return;
            if (this.DataContext.GetType() == typeof(ConversationViewModel))
            {

                ConversationViewModel ovevm = (ConversationViewModel)this.DataContext;
                bool hasEmoji = false;
                string plainText = EmojiHelper.GetPlainText(MessageEntryTextBox.Document, ref hasEmoji);

                if (ovevm.SelectedAttachments.Count > 0 || plainText.Length > 0)
                {
                    ovevm.IsTypingOn = true;
                }
                else
                {
                    ovevm.IsTypingOn = false;
                }

            }
        }
        /// <summary>
        /// Ticks every 10 seconds while IsTypingOn is true and repeats the typing-on notice.
        /// </summary>
        void _typeingOnTimer_Tick(object sender, EventArgs e)
        {
            if (this.DataContext == null) return;
            if (this.DataContext.GetType() == typeof(ConversationViewModel))
            {

                ConversationViewModel ovevm = (ConversationViewModel)this.DataContext;
                ovevm.SendTypingON();

            }
        }


        /// <summary>
        /// Each edit re-runs emoji parsing over the box and then recomputes the typing status;
        /// _isParsing stops the parse from recursing through any TextChanged events it causes.
        /// </summary>
        private void MessageEntryTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isParsing)
            {
                _isParsing = true;

                EmojiHelper.ParseText(MessageEntryTextBox, EmojiHelper.EmojiIconSize.Normal);
                UpdateTypingStatus();
                _isParsing = false;
            }
        }

        private void MessageEntryTextBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }


        /// <summary>
        /// Replaces WPF's paste with a plain, single-line insert. The original paste command is
        /// cancelled in every outcome, including failures, so clipboard formatting, images and line
        /// breaks do not enter the box through it.
        /// </summary>
        private void TextBoxPastingEventHandler(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                var text = "";
                var formats = e.DataObject.GetFormats();
                // UnicodeText is used whenever the data offers it, wherever it appears in the
                // format list; plain Text is used only otherwise. With neither, text stays empty
                // and nothing is inserted.
                foreach (var fmt in formats)
                {
                    if (fmt == DataFormats.UnicodeText)
                    {
                        text = e.DataObject.GetData(DataFormats.UnicodeText).ToString();
                        break;
                    }
                    if (fmt == DataFormats.Text)
                    {
                        text = e.DataObject.GetData(DataFormats.Text).ToString();
                    }
                }

                // Line breaks are removed rather than replaced by spaces, so lines run together:
                // one CR LF two CR LF becomes onetwo. Only trailing whitespace is trimmed; leading
                // spaces stay.
                text = text.Replace("\r", "").TrimEnd();
                text = text.Replace("\n", "").TrimEnd();

                // Only put text in, when allowed
                if (!String.IsNullOrWhiteSpace(text))
                {
                    // A selection that holds visible text is replaced; a selection of only
                    // whitespace stays in place, and the text goes in at the caret instead.
                    if (!String.IsNullOrWhiteSpace(MessageEntryTextBox.Selection.Text))
                    {
                        MessageEntryTextBox.Selection.Text = text;
                    }
                    else
                    {
                        // InsertTextInRun adds the text to the run at the caret position.
                        MessageEntryTextBox.CaretPosition.InsertTextInRun(text);
                    }
                }
                // Cancel the paste operation
                e.CancelCommand();
                e.Handled = true;
            }
            catch (Exception)
            {
                e.CancelCommand();
                e.Handled = true;
            }
        }
        #region "Message Entry Box Enter"
        private void MessageEntryTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {

        }

        #endregion


        #region "Attachment Button"

        private void AttachmentButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked share one body that reads IsChecked, so either event leaves
            // the options panel and the tooltip matching the button's current state.
            if (AttachmentButton.IsChecked == true)
            {
                grdAttachmentOptions.Visibility = System.Windows.Visibility.Visible;
                AttachmentButton.ToolTip = "Close Attachment";
                return;
            }
            grdAttachmentOptions.Visibility = System.Windows.Visibility.Collapsed;
            AttachmentButton.ToolTip = "Add Attachment";
        }

        private void AttachmentButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (AttachmentButton.IsChecked == true)
            {
                grdAttachmentOptions.Visibility = System.Windows.Visibility.Visible;
                AttachmentButton.ToolTip = "Close Attachment";
                return;
            }
            grdAttachmentOptions.Visibility = System.Windows.Visibility.Collapsed;
            AttachmentButton.ToolTip = "Add Attachment";
        }

        #endregion


        /// <summary>
        /// Max 7 attachment per MMS is supported
        /// Maximum Of Seven Attachments can be Sent In MMS
        /// </summary>
        /// <returns></returns>

        private bool IsMaxAttachmentsReached()
        {
            // Returns true, after showing the user a message box with the current count, when
            // seven or more attachments are already selected; with 6 it returns false and one more
            // may be added. A null DataContext, or one of another type, counts as not reached. The
            // check blocks nothing by itself: each caller has to stop on true.
            if (this.DataContext == null) return false;
            if (this.DataContext.GetType() == typeof(ConversationViewModel))
            {
                ConversationViewModel ovevm = (ConversationViewModel)this.DataContext;

                if (ovevm.SelectedAttachments.Count >= 7)
                {
                    MessageBox.Show("Maximum of seven attachments can be sent. There are " + ovevm.SelectedAttachments.Count.ToString() + " attachments already attached in this MMS.", "Message+");
                    return true;
                }
            }
            return false;
        }
        #region "PostCard"
        private void btnPostcard_Click(object sender, RoutedEventArgs e)
        {
            // An open postcard editor is recognized by a disabled AttachmentButton together with a
            // held window reference; instead of opening a second editor, the open one is restored
            // if minimized and raised. The limit check at the top runs before either branch.
            if (IsMaxAttachmentsReached())
                return;
            try
            {
                if (!AttachmentButton.IsEnabled && _postCardWindow != null)
                {
                    if (_postCardWindow.WindowState == WindowState.Minimized)
                    {
                        _postCardWindow.WindowState = WindowState.Normal;
                    }
                    _postCardWindow.Show();
                    // Topmost forces the window to the front; timer3 turns it off again one second
                    // later, so the editor does not stay above other windows.
                    _postCardWindow.Topmost = true;
                    _postCardWindow.BringIntoView();
                    _postCardWindow.Activate();
                    if (timer3 == null)
                    {
                        timer3 = new System.Windows.Threading.DispatcherTimer();
                        timer3.Interval = new TimeSpan(0, 0, 0, 1);
                        timer3.Tick += new EventHandler(timer_Tick3);
                    }
                    timer3.Start();
                    return;
                }
                else
                {
                    if (IsMaxAttachmentsReached())
                        return;
                    // A disabled AttachmentButton marks an editor as open: the audio, contact and
                    // video buttons return early while it is disabled. The button is enabled again
                    // when the window closes or the editor raises Attached.
                    AttachmentButton.IsEnabled = false;
                    this._postCardWindowViewModel = new PostCardViewModel();
                    this._postCardWindowViewModel.CaptionVM.IsFromPostCard = true;

                    this._postCardWindowViewModel.Attached += new EventHandler(_postCardWindowViewModel_Attached);
                    this._postCardWindow = new PostCardEditorWindow();
                    this._postCardWindow.Closed += new EventHandler(_postCardWindow_Closed);
                    this._postCardWindow.DataContext = this._postCardWindowViewModel;
                    this._postCardWindow.Show();
                    _postCardWindow.Topmost = true;
                    _postCardWindow.BringIntoView();
                    _postCardWindow.Activate();
                    if (timer3 == null)
                    {
                        timer3 = new System.Windows.Threading.DispatcherTimer();
                        timer3.Interval = new TimeSpan(0, 0, 0, 1);
                        timer3.Tick += new EventHandler(timer_Tick3);
                    }
                    timer3.Start();
                }
            }
            catch (Exception ex)
            {
                // On failure the button is re-enabled and unchecked, so the user can try again.
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
                AttachmentButton.IsEnabled = true;
                this.AttachmentButton.IsChecked = false;
            }
        }


        /// <summary>
        /// One-shot: the timer is stopped first, so the Topmost reset happens once per raise.
        /// </summary>
        void timer_Tick3(object sender, EventArgs e)
        {
            timer3.Stop();
            try
            {
                if (this._postCardWindow != null)
                {
                    _postCardWindow.Topmost = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closing the editor by any route re-enables the attachment button.
        /// </summary>
        void _postCardWindow_Closed(object sender, EventArgs e)
        {
            AttachmentButton.IsEnabled = true;
        }

        /// <summary>
        /// Handles the editor's Attached event. A null sender, or a sender that is not a
        /// PostCardViewModel, closes the window without adding anything; a PostCardViewModel sender
        /// adds its FinalImagePath as a picture attachment before closing. Every path then queues
        /// ScrollToLastAttachment, focuses the entry box and re-enables AttachmentButton. Only the
        /// adding path also sets _postCardWindow to null. On the other paths the closed window
        /// stays referenced, but btnPostcard_Click reopens only while AttachmentButton is disabled,
        /// so it builds a new editor instead.
        /// </summary>
        void _postCardWindowViewModel_Attached(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    this._postCardWindowViewModel = null;
                    if (this._postCardWindow != null)
                        this._postCardWindow.Close();

                    //  scroll to last attachment
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                    {
                        try
                        {
                            ScrollToLastAttachment();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                        }

                    }));


                    MessageEntryTextBox.Focus();
                    this.AttachmentButton.IsEnabled = true;
                    return;
                }

                if (sender.GetType() != typeof(PostCardViewModel))
                {
                    this._postCardWindowViewModel = null;
                    this._postCardWindow.Close();

                    //  scroll to last attachment
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                    {
                        try
                        {
                            ScrollToLastAttachment();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                        }

                    }));
                    MessageEntryTextBox.Focus();
                    this.AttachmentButton.IsEnabled = true;
                    return;
                }

                PostCardViewModel vm = (PostCardViewModel)sender;
                // The editor's FinalImagePath becomes the Picture attachment; a null path makes
                // the FileInfo constructor throw, which is logged and re-enables the button.
                FileInfo file = new FileInfo(vm.FinalImagePath);

                ((ConversationViewModel)this.DataContext).Addfile(file, WinWELNEFENDataLibrary.Enums.AttachmentType.Picture);

                this._postCardWindowViewModel = null;
                this._postCardWindow.Close();
                //  scroll to last attachment
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    try
                    {

                        ScrollToLastAttachment();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                    }

                }));
                MessageEntryTextBox.Focus();
                this.AttachmentButton.IsEnabled = true;
                this._postCardWindow = null;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
            }

        }
        #endregion

        #region "Image Editor"

        /// <summary>
        /// The same three outcomes as the postcard handler: a null or foreign sender closes the
        /// editor without adding anything, and an ImageEditorViewModel sender first adds its
        /// FinalImagePath as a picture. _imageWindow is not nulled on any path;
        /// btnPicture_Add_Click reuses it only while AttachmentButton is disabled, and both this
        /// handler and the Closed handler enable it again.
        /// </summary>
        void _imageWindowviewModel_Attach(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    this._imageWindowviewModel = null;
                    this._imageWindow.Close();
                    //  scroll to last attachment
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                    {
                        try
                        {

                            ScrollToLastAttachment();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                        }

                    }));
                    MessageEntryTextBox.Focus();
                    this.AttachmentButton.IsEnabled = true;
                    return;
                }

                if (sender.GetType() != typeof(ImageEditorViewModel))
                {
                    this._imageWindowviewModel = null;
                    this._imageWindow.Close();
                    //  scroll to last attachment
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                    {
                        try
                        {

                            ScrollToLastAttachment();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                        }

                    }));

                    MessageEntryTextBox.Focus();
                    this.AttachmentButton.IsEnabled = true;
                    return;
                }

                ImageEditorViewModel vm = (ImageEditorViewModel)sender;
                FileInfo file = new FileInfo(vm.FinalImagePath);

                ((ConversationViewModel)this.DataContext).Addfile(file, WinWELNEFENDataLibrary.Enums.AttachmentType.Picture);

                this._imageWindowviewModel = null;
                this._imageWindow.Close();
                //  scroll to last attachment
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    try
                    {

                        ScrollToLastAttachment();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                    }

                }));

                MessageEntryTextBox.Focus();
                this.AttachmentButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
            }

        }
        #endregion


        #region "Emoji Button"
        private void EmojiButtton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the picker; MessageEntryTextBox_PreviewKeyDown closes it on Return.
            EmojiPopup.IsOpen = !EmojiPopup.IsOpen;
        }
        #endregion


        #region "MessageEntryBox"
        private void MessageEntryTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Key.Return and Key.Enter are the same value, so both Enter keys send. No
                // modifier is checked, so Shift+Return sends as well, and the key event is not
                // marked handled.
                if (e.Key == Key.Return)
                {
                    EmojiPopup.IsOpen = false;
                    // While browsing offline, sending is blocked with a message box and the text
                    // stays in the box.
                    if (!SharedDataService.IsBrowseOffline)
                    {
                        bool hasEmoji = false;
                        // Plain text from the document; whether it contained emoji is recorded in
                        // hasEmoji and passed to OnSend.
                        string plainText = EmojiHelper.GetPlainText(MessageEntryTextBox.Document, ref hasEmoji);
                        if (this.DataContext.GetType() == typeof(ConversationViewModel))
                        {
                            // Before OnSend runs, MessageText is set with carriage returns removed
                            // and trailing whitespace trimmed, and IsTypingOn is set to false;
                            // through convm_PropertyChanged that stops the typing timer and sends
                            // typing-off.
                            this.MessageEntryTextBox.Focus();
                            ((ConversationViewModel)this.DataContext).MessageText = plainText.Replace("\r", "").TrimEnd();
                            ((ConversationViewModel)this.DataContext).IsTypingOn = false;
                            // When OnSend returns true, the box gets a new, empty FlowDocument;
                            // when it returns false, the content is not replaced here.
                            bool inMMSMode = ((ConversationViewModel)this.DataContext).OnSend(hasEmoji);
                            if (inMMSMode)
                            {
                                MessageEntryTextBox.Document = new FlowDocument();
                            }
                            this.MessageEntryTextBox.Focus();

                        }
                    }
                    else
                    {
                        MessageBox.Show("You are using the application in offline mode. Cannot send messages while browsing offline.", "Message+");
                    }
                }
            }
            catch (Exception ex)
            {

                // Only the message is logged here, without the stack trace.
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        #endregion

        #region "Edit Conversation"
        /// <summary>
        /// Toggles the edit button between Visible and Hidden; Hidden keeps its layout space,
        /// unlike the Collapsed used by the edit-mode Command. Either way, the attachment options
        /// close and AttachmentButton is unchecked, which runs AttachmentButton_Unchecked.
        /// </summary>
        private void btnEditConversation_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (this.btnEditConversation.Visibility == System.Windows.Visibility.Visible)
                {
                    btnEditConversation.Visibility = System.Windows.Visibility.Hidden;
                    grdAttachmentOptions.Visibility = System.Windows.Visibility.Collapsed;

                    AttachmentButton.IsChecked = false;

                }
                else
                {

                    btnEditConversation.Visibility = System.Windows.Visibility.Visible;
                    grdAttachmentOptions.Visibility = System.Windows.Visibility.Collapsed;

                    AttachmentButton.IsChecked = false;

                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }




        #endregion



        #region "Conversation VIew Message List"

        /// <summary>
        /// Turns a click on a message into the view model's SelectedMessage and then clears the
        /// list's own selection, so the same message can be chosen again and raise a new change.
        /// UnselectAll raises SelectionChanged again with nothing added, which passes through
        /// without effect. Selections made by ScrollToLastMessage arrive here too. Only a
        /// MessageViewModel as the first added item is forwarded; items of other types are ignored.
        /// </summary>
        private void lstMessages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.DataContext != null && e.AddedItems.Count >= 1 && e.AddedItems[0].GetType() == typeof(MessageViewModel))
                {

                    ((ConversationViewModel)this.DataContext).SelectedMessage = (MessageViewModel)e.AddedItems[0];

                }
                lstMessages.UnselectAll();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }

        }

        #endregion

        #region "Drag and drop of attachments"

        /// <summary>
        /// Accepts media items, files from the shell and attachments dragged from a conversation as
        /// a copy, and draws a 1-pixel border on MainBorder as the drop highlight. Other data
        /// leaves the effect as it was and draws no border.
        /// </summary>
        private void UserControl_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(typeof(MediaItem))
                    || e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop)
                    ||
                    e.Data.GetDataPresent(typeof(AttachmentViewModel))
                    )
                {
                    e.Effects = System.Windows.DragDropEffects.Copy;
                    MainBorder.BorderThickness = new Thickness(1);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        /// <summary>
        /// Adds dropped content to the conversation. The attachment limit is checked first; then
        /// exactly one data form is handled, in this order: MediaItem, FileDrop, Text,
        /// AttachmentViewModel. Media items and attachments from this same conversation are
        /// refused. The finally block clears the drop highlight on every exit, including the early
        /// returns.
        /// </summary>
        private void UserControl_Drop(object sender, System.Windows.DragEventArgs e)
        {

            try
            {

                try
                {
                    if (IsMaxAttachmentsReached())
                    {
                        RevertDropEffect();
                        return;
                    }

                    // Fix 5; Drag And Drop Path
                    // If the object date is mediaitem then it is the drop from cenral mediaitem holder
                    if (e.Data.GetDataPresent(typeof(MediaItem)))
                    {
                        MediaItem item = (MediaItem)e.Data.GetData(typeof(MediaItem));
                        if (item != null)
                        {
                            try
                            {
                                ConversationViewModel civm = (ConversationViewModel)this.DataContext;
                                // A media item from this same conversation is refused; the check
                                // compares against Conversation.ConversationId.
                                if (item.ConversationID == civm.Conversation.ConversationId)
                                {
                                    RevertDropEffect();
                                    return;
                                }

                                // The timestamp name is day, month, four-digit year, an
                                // underscore, then hours, minutes, seconds and milliseconds. The
                                // copy keeps the source's extension and goes into the source's own
                                // folder, so the original file is left untouched.
                                string timename = string.Format("{0}", DateTime.Now.ToString("ddMMyyyy_HHmmssfff"));
                                string filename = timename + Path.GetExtension(item.FileName);
                                FileInfo file = new FileInfo(item.FilePath);

                                string filepath = Path.Combine(file.DirectoryName, filename);
                                // FileInfo.CopyTo without an overwrite flag throws IOException if
                                // the target already exists; the catch below logs it and nothing
                                // is attached.
                                file.CopyTo(filepath);

                                string thumbnail = "";
                                // A thumbnail path starting with the client assembly's ;component
                                // prefix (compared case-insensitively) is an embedded resource and
                                // is reused as is; any other thumbnail is copied beside the
                                // original as thumb_ plus the same timestamp and its own
                                // extension.
                                if (!(item.ThumbnailPath.StartsWith("/WinWELNEFENClient;component", StringComparison.OrdinalIgnoreCase)))
                                {
                                    FileInfo thumb = new FileInfo(item.ThumbnailPath);
                                    thumbnail = Path.Combine(thumb.DirectoryName, "thumb_" + timename + Path.GetExtension(item.ThumbnailPath));
                                    thumb.CopyTo(thumbnail);
                                }
                                else
                                    thumbnail = item.ThumbnailPath;

                                civm.AddAttachment(filename, filepath, thumbnail, item.MediaType);

                            }
                            catch (Exception ex)
                            {
                                Logger.Log(new LogEntry(string.Format("Error while drag and drop in conversation view\n{0}", ex.ToString())));
                            }
                        }
                    }
                    // If the data is filedrop then the file is being dragged from file explorer.
                    else if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
                    {
                        try
                        {
                            string[] droppedFilePaths = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

                            ConversationViewModel civm = (ConversationViewModel)this.DataContext;
                            // Files are classified one by one, and those
                            // SharedDataService.GetMediaType reports as None are skipped silently.
                            // The limit is checked before each add, and the first refusal ends the
                            // loop. With 5 attached and 4 images dropped, two are added if each
                            // Addfile counts at once; the third triggers the message box and ends
                            // the loop.
                            foreach (string droppedFilePath in droppedFilePaths)
                            {
                                AttachmentType atype = SharedDataService.GetMediaType(droppedFilePath);

                                if (atype != AttachmentType.None)
                                {

                                    if (IsMaxAttachmentsReached())
                                        break;

                                    civm.Addfile(new FileInfo(droppedFilePath), atype);
                                }

                            }

                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
                        }

                    }
                    else if (e.Data.GetDataPresent(System.Windows.DataFormats.Text))
                    {
                        // Fix 1981 - Added logic to drag and drop sentence or line from Notepad.exe,  WordPAD.exe and sentences from all other text writng applications
                        //If the Dragged Text is from email then it comes with the formatting and prsent in Data Format as Rich Text Format.
                        // If the Dragged Text is from Web Page then it comes with the formatting and prsent in Data Format as Text and Data Format as OemText. 
                        string plainText = (string)e.Data.GetData(System.Windows.DataFormats.Text);
                        // Dropped text is appended at the end of the entry box after a space, not
                        // at the drop point.
                        MessageEntryTextBox.AppendText(" ");
                        MessageEntryTextBox.AppendText(plainText);


                    }
                    else if (e.Data.GetDataPresent(typeof(AttachmentViewModel)))
                    {
                        try
                        {
                            AttachmentViewModel dragedAttachmentVM = (AttachmentViewModel)e.Data.GetData(typeof(AttachmentViewModel));

                            ConversationViewModel civm = (ConversationViewModel)this.DataContext;
                            // An attachment dragged from this same conversation is refused; the
                            // check compares against Conversation.Id.
                            if (dragedAttachmentVM.ConversationId == civm.Conversation.Id)
                            {
                                RevertDropEffect();
                                return;
                            }
                            #region "Migration Fix for Drag over attachment" // for other conversation
                            if (dragedAttachmentVM != null && civm.Conversation.Id != dragedAttachmentVM.ConversationId)
                            {
                                if (dragedAttachmentVM.Attachment != null)
                                {
                                    // An attachment without a file path is reloaded through
                                    // QueryManager.GetAttachmentById, and the reloaded object
                                    // replaces the one on the dragged view model.
                                    if (String.IsNullOrEmpty(dragedAttachmentVM.Attachment.FilePath))
                                    {
                                        Attachment temp = QueryManager.GetAttachmentById(dragedAttachmentVM.Attachment.Id);
                                        dragedAttachmentVM.Attachment = temp;

                                    }

                                    // Both the file path and the thumbnail path are needed; if
                                    // either is still empty, nothing is attached and no message is
                                    // shown. The copy uses the same timestamp naming as the media
                                    // item path, and the attachment's MIMEType is passed as its
                                    // type.
                                    if (!String.IsNullOrEmpty(dragedAttachmentVM.Attachment.FilePath)
                                        && !String.IsNullOrEmpty(dragedAttachmentVM.Attachment.ThumbnailPath))
                                    {

                                        string timename = string.Format("{0}", DateTime.Now.ToString("ddMMyyyy_HHmmssfff"));
                                        string filename = timename + Path.GetExtension(dragedAttachmentVM.Attachment.FileName);
                                        FileInfo file = new FileInfo(dragedAttachmentVM.Attachment.FilePath);

                                        string filepath = Path.Combine(file.DirectoryName, filename);
                                        file.CopyTo(filepath);

                                        string thumbnail = "";
                                        if (!(dragedAttachmentVM.Attachment.ThumbnailPath.StartsWith("/WinWELNEFENClient;component", StringComparison.OrdinalIgnoreCase)))
                                        {
                                            FileInfo thumb = new FileInfo(dragedAttachmentVM.Attachment.ThumbnailPath);
                                            thumbnail = Path.Combine(thumb.DirectoryName, "thumb_" + timename + Path.GetExtension(dragedAttachmentVM.Attachment.ThumbnailPath));
                                            thumb.CopyTo(thumbnail);
                                        }
                                        else
                                        {
                                            thumbnail = dragedAttachmentVM.Attachment.ThumbnailPath;
                                        }

                                        civm.AddAttachment(filename, filepath, thumbnail, dragedAttachmentVM.Attachment.MIMEType);
                                    }
                                }
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
                        }
                    }
                    // The scroll is queued at Input priority so it runs after the binding and
                    // layout work the addition caused.
                    RevertDropEffect();
                    //Scroll to last attachment
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                    {
                        try
                        {

                            ScrollToLastAttachment();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                        }

                    }));
                }
                catch (Exception ex)
                {
                    Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
                }
            }
            finally
            {
                RevertDropEffect();
            }

        }

        private void UserControl_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            // Fix #1898 - Called before OnDrop event in some cases
            RevertDropEffect();
        }

        /// <summary>
        /// The single place that removes the drop highlight drawn by UserControl_DragEnter; it runs
        /// on drag leave, on every drop exit and on drops onto the entry box.
        /// </summary>
        private void RevertDropEffect()
        {
            MainBorder.BorderThickness = new Thickness(0);

        }

        private void InputControl_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Handling the preview event stops it from tunneling further inward, and the paired
            // bubbling DragOver, which shares these event arguments, arrives already handled.
            e.Handled = true;
        }

        #endregion

        #region "Attachment button"

        /// <summary>
        /// Image Attachment
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPicture_Add_Click(object sender, RoutedEventArgs e)
        {
            // With an image editor already open (AttachmentButton disabled and a window held),
            // restores and raises it the same way as the postcard path. Otherwise, after the limit
            // check, it asks for one image file starting in the Pictures folder, checks it with
            // SharedDataService.IsImage, and opens ImageEditorWindow in Attach mode on that file;
            // the edited result arrives through _imageWindowviewModel_Attach. Cancelling the
            // dialog, or a DataContext that is not a ConversationViewModel, does nothing.
            try
            {
                if (!AttachmentButton.IsEnabled && _imageWindow != null)
                {
                    if (_imageWindow.WindowState == WindowState.Minimized)
                    {
                        _imageWindow.WindowState = WindowState.Normal;
                    }
                    _imageWindow.Show();
                    _imageWindow.Topmost = true;
                    _imageWindow.BringIntoView();
                    _imageWindow.Activate();
                    if (this.imageWindowtimer == null)
                    {
                        this.imageWindowtimer = new System.Windows.Threading.DispatcherTimer();
                        this.imageWindowtimer.Interval = new TimeSpan(0, 0, 0, 1);
                        this.imageWindowtimer.Tick += new EventHandler(imageWindowtimer_Tick3);
                    }
                    this.imageWindowtimer.Start();
                    return;
                }
                else
                {
                    if (IsMaxAttachmentsReached())
                        return;

                    System.Windows.Forms.OpenFileDialog fD = new System.Windows.Forms.OpenFileDialog();
                    fD.Multiselect = false;
                    fD.Title = "Message+";
                    fD.AddExtension = true;
                    fD.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    fD.RestoreDirectory = true;
                    // Two filter entries joined by a bar, each a description and a pattern list;
                    // both list the same image extensions.
                    string str1 = "All Supported Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.jpe;*.tiff;*.tif;*.ico;";
                    string str2 = "|Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.jpe;*.tiff;*.tif;*.ico;";
                    fD.Filter = str1 + str2;
                    fD.Multiselect = false;

                    if (fD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        FileInfo file = new FileInfo(fD.FileName);

                        if (file != null)
                        {
                            if (this.DataContext.GetType() == typeof(ConversationViewModel))
                            {
                                // The dialog filter only narrows the listing;
                                // SharedDataService.IsImage decides, and a refused file shows a
                                // message and ends the click.
                                if (!SharedDataService.IsImage(fD.FileName))
                                {
                                    MessageBox.Show("Selected file is not a valid Image.", "Message+");
                                    return;

                                }
                                else
                                {

                                    this._imageWindowviewModel = new ImageEditorViewModel();
                                    this._imageWindowviewModel.Attached += new EventHandler(_imageWindowviewModel_Attach);
                                    this._imageWindowviewModel.OriginalPath = fD.FileName;

                                    this._imageWindowviewModel.ImageEditorAction = WinWELNEFENClient.Enums.ImageEditorAction.None;
                                    this._imageWindowviewModel.ImgEditorMode = WinWELNEFENClient.Enums.ImageEditorMode.Attach;

                                    this._imageWindow = new ImageEditorWindow();
                                    this._imageWindow.DataContext = this._imageWindowviewModel;
                                    this._imageWindow.Closed += new EventHandler(_imageWindow_ImageEditorClosed);
                                    this._imageWindow.Show();
                                    _imageWindow.Topmost = true;
                                    _imageWindow.BringIntoView();
                                    _imageWindow.Activate();
                                    // The button is disabled only after the window is shown; the
                                    // Closed handler and _imageWindowviewModel_Attach enable it
                                    // again.
                                    AttachmentButton.IsEnabled = false;
                                    if (this.imageWindowtimer == null)
                                    {
                                        this.imageWindowtimer = new System.Windows.Threading.DispatcherTimer();
                                        this.imageWindowtimer.Interval = new TimeSpan(0, 0, 0, 1);
                                        this.imageWindowtimer.Tick += new EventHandler(imageWindowtimer_Tick3);
                                    }
                                    this.imageWindowtimer.Start();

                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
                this.AttachmentButton.IsChecked = false;

            }
        }


        /// <summary>
        /// One-shot: the timer is stopped first, so the Topmost reset happens once per raise.
        /// </summary>
        void imageWindowtimer_Tick3(object sender, EventArgs e)
        {
            imageWindowtimer.Stop();
            try
            {
                if (this._imageWindow != null)
                {
                    _imageWindow.Topmost = false;
                }
            }
            catch (Exception)
            {
            }
        }

        void _imageWindow_ImageEditorClosed(object sender, EventArgs e)
        {
            AttachmentButton.IsEnabled = true;
        }

        /// <summary>
        /// Audio Attachment
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAudio_Add_Click(object sender, RoutedEventArgs e)
        {

            // Returns at once while an open editor window keeps AttachmentButton disabled.
            // Otherwise, within the limit, it asks for one audio file starting in the Music
            // folder, checks it with SharedDataService.IsAudio and adds it as an Audio attachment,
            // then queues the attachment strip scroll and refocuses the entry box.
            try
            {
                if (!AttachmentButton.IsEnabled)
                {
                    return;
                }
                if (IsMaxAttachmentsReached())
                    return;

                System.Windows.Forms.OpenFileDialog fD = new System.Windows.Forms.OpenFileDialog();
                fD.Multiselect = false;
                fD.Title = "Message+";
                fD.AddExtension = true;
                fD.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                fD.RestoreDirectory = true;
                string str1 = "All Supported Files|*.mp3;*.aif;*.aiff;*.aifc;*.wav";
                string str2 = "|Audio Files|*.mp3;*.aif;*.aiff;*.aifc;*.wav";
                fD.Filter = str1 + str2;
                fD.Multiselect = false;

                if (fD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileInfo file = new FileInfo(fD.FileName);

                    if (file != null)
                    {
                        if (!SharedDataService.IsAudio(fD.FileName))
                        {
                            MessageBox.Show("Selected is not a valid audio file.", "Message+");
                            return;

                        }
                        else
                        {
                            ((ConversationViewModel)this.DataContext).Addfile(file, WinWELNEFENDataLibrary.Enums.AttachmentType.Audio);

                            //Scroll to last attachment
                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                            {
                                try
                                {

                                    ScrollToLastAttachment();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                                }

                            }));
                            MessageEntryTextBox.Focus();

                        }



                    }
                }





            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
                this.AttachmentButton.IsChecked = false;

            }

        }

        /// <summary>
        /// VCf Attachment
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnContact_Add_Click(object sender, RoutedEventArgs e)
        {

            // Same flow for vCard files, with no initial folder set. The check is on the extension
            // itself and accepts exactly .vcf or .VCF, so a mixed-case extension such as .Vcf is
            // refused with a message even though the dialog lists the file.
            try
            {
                if (!AttachmentButton.IsEnabled)
                {
                    return;
                }
                if (IsMaxAttachmentsReached())
                    return;

                System.Windows.Forms.OpenFileDialog fD = new System.Windows.Forms.OpenFileDialog();
                fD.Multiselect = false;
                fD.Title = "Message+";
                fD.AddExtension = true;
                string str1 = "All Supported Files|*.vcf;";
                string str2 = "|V Cards|*.vcf;";
                fD.Filter = str1 + str2;
                fD.Multiselect = false;

                if (fD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileInfo file = new FileInfo(fD.FileName);

                    if (file != null)
                    {
                        if ((file.Extension.Equals(".vcf") || file.Extension.Equals(".VCF")))
                        {
                            ((ConversationViewModel)this.DataContext).Addfile(file, WinWELNEFENDataLibrary.Enums.AttachmentType.VCard);

                            //Scroll to last attachment
                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                            {
                                try
                                {

                                    ScrollToLastAttachment();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                                }

                            }));
                            MessageEntryTextBox.Focus();

                        }
                        else
                        {
                            MessageBox.Show("Selected file is not a valid vcard.", "Message+");
                            AttachmentButton.IsEnabled = true;
                            return;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
                this.AttachmentButton.IsChecked = false;
            }

        }

        /// <summary>
        /// Video Attachment
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVideo_Add_Click(object sender, RoutedEventArgs e)
        {

            // Same flow for video files, starting in the Videos folder; the file is checked with
            // SharedDataService.IsVideo and added as a Video attachment.
            try
            {
                if (!AttachmentButton.IsEnabled)
                {
                    return;
                }
                if (IsMaxAttachmentsReached())
                    return;

                System.Windows.Forms.OpenFileDialog fD = new System.Windows.Forms.OpenFileDialog();
                fD.Multiselect = false;
                fD.Title = "Message+";
                fD.AddExtension = true;
                fD.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                fD.RestoreDirectory = true;
                string sVideoExtension = "*.avi;*.mpeg;*.mp4;*.movie;*.mp2;*.mpa;*.mpg;*.qt;*.mov;*.3gp;*.3gpp;*.3gpp2;*.3g2";

                // Both entries reuse sVideoExtension, so the first reads All Supported Files
                // followed by the list ending in *.3g2; and the second Video Files with the same
                // list; a new extension only needs to be added to that one string.
                string str1 = "All Supported Files|"+sVideoExtension+";";
                string str2 = "|Video Files|" + sVideoExtension + ";" ;
                fD.Filter = str1 + str2;
                fD.Multiselect = false;

                if (fD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileInfo file = new FileInfo(fD.FileName);

                    if (file != null)
                    {
                        if (!SharedDataService.IsVideo(fD.FileName))
                        {
                            MessageBox.Show("Selected file is not a valid video.", "Message+");
                            return;

                        }
                        else
                        {
                            ((ConversationViewModel)this.DataContext).Addfile(file, WinWELNEFENDataLibrary.Enums.AttachmentType.Video);

                            //Scroll to last attachment
                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                            {
                                try
                                {

                                    ScrollToLastAttachment();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
                                }

                            }));
                            MessageEntryTextBox.Focus();

                        }



                    }
                }





            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
                this.AttachmentButton.IsChecked = false;

            }

        }

        #endregion

        #region "Loading Earlier Messages"

        /// <summary>
        /// Requests paging when the list's ScrollViewer sits at an edge. The event arguments are
        /// not read: only the current VerticalOffset is compared with 0 for the top and with
        /// ScrollableHeight for the bottom. Each request records the edge item in lstItemInView,
        /// asks the view model for the chunk, disarms the edge that fired and sets bScrolledUp.
        /// Once the list regenerates, ScrollToLastMessage restores the view and re-arms both edges.
        /// </summary>
        private void lstMessages_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            try
            {
                ScrollViewer objScrollViewer = GetScrollViewer(lstMessages) as ScrollViewer;
                if (objScrollViewer != null)
                {
                    // Bottom edge: requests a chunk only while armed and while the pager is not on
                    // its last page.
                    if (objScrollViewer.VerticalOffset == objScrollViewer.ScrollableHeight && bBottomPageLoadRequired) // Down
                    {
                        if (this.DataContext == null)
                            return;
                        if (this.DataContext.GetType() == typeof(ConversationViewModel))
                        {
                            ConversationViewModel vm = (ConversationViewModel)this.DataContext;
                            if (vm.Pager != null && !vm.Pager.IsLastPage)
                            {
                                // Load Next chunk when scrolled down
                                if (((CollectionView)lstMessages.Items).Count > 0)
                                {
                                    // The last item is remembered, or the one before it when the
                                    // last is a MessageGroup; with a single MessageGroup item the
                                    // index -1 is clamped to 0, so the group itself is remembered.
                                    lstItemInView = lstMessages.Items[((CollectionView)lstMessages.Items).Count - 1];
                                    if (lstItemInView.GetType() == typeof(MessageGroup))
                                    {
                                        int ind = ((CollectionView)lstMessages.Items).Count - 2;
                                        if (ind < 0)
                                            ind = 0;
                                        lstItemInView = lstMessages.Items[ind];
                                    }
                                }

                                // After a bottom request the top edge is armed at once, and the
                                // bottom edge stays disarmed until the load is displayed.
                                vm.LoadNextChunk();
                                bTopPageLoadRequired = true;
                                bBottomPageLoadRequired = false;
                                bScrolledUp = false;
                            }

                        }
                    }
                    // The top edge is checked after the bottom in the same call. When the content
                    // fits without scrolling, ScrollableHeight and VerticalOffset are both 0. An
                    // armed bottom request then arms the top, so a previous chunk is requested in
                    // the same call as well, leaving lstItemInView on the first item.
                    if (objScrollViewer.VerticalOffset == 0 && bTopPageLoadRequired) // Up
                    {
                        if (this.DataContext == null)
                            return;
                        if (this.DataContext.GetType() == typeof(ConversationViewModel))
                        {
                            ConversationViewModel vm = (ConversationViewModel)this.DataContext;
                            // Unlike the bottom edge, no first-page check is made here; whether a
                            // previous chunk exists is left to LoadPreviousChunk.
                            if (vm.Pager != null)
                            {
                                // Load previous chunk when scrolled up
                                if (((CollectionView)lstMessages.Items).Count > 0)
                                {
                                    // The first item is remembered, or the second when the first
                                    // is a MessageGroup; with only one item the index is clamped
                                    // back to 0.
                                    lstItemInView = lstMessages.Items[0];
                                    if (lstItemInView.GetType() == typeof(MessageGroup))
                                    {
                                        int ind = 1;
                                        if (ind > ((CollectionView)lstMessages.Items).Count - 1)
                                            ind = ((CollectionView)lstMessages.Items).Count - 1;
                                        lstItemInView = lstMessages.Items[ind];
                                    }
                                }

                                vm.LoadPreviousChunk();
                                bTopPageLoadRequired = false;
                                bBottomPageLoadRequired = true;
                                bScrolledUp = true;

                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }
        }

        // PreviewMouseWheel for loadprevious message 
        private void lstMessages_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Routes wheel turns through lstMessages_Scroll with made-up arguments, which that
            // handler ignores. Because this is a preview event, it runs before the ScrollViewer
            // applies the wheel, so the edge check uses the offset from before this notch. Rolling
            // up while already at the top therefore requests a chunk even though the view cannot
            // move further.
            try
            {

                if (e.Delta > 0)
                {
                    lstMessages_Scroll(sender, new System.Windows.Controls.Primitives.ScrollEventArgs(System.Windows.Controls.Primitives.ScrollEventType.ThumbTrack, 5));
                }

                else
                {
                    lstMessages_Scroll(sender, new System.Windows.Controls.Primitives.ScrollEventArgs(System.Windows.Controls.Primitives.ScrollEventType.ThumbTrack, -5));


                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }

        }

        private void lblContactName_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Clicking the contact name runs ShowRecepientsViewCommand with no parameter; a
                // DataContext of any other type is ignored.
                if (this.DataContext == null)
                    return;
                if (this.DataContext.GetType() == typeof(ConversationViewModel))
                {
                    ((ConversationViewModel)this.DataContext).ShowRecepientsViewCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString() + ex.StackTrace));
            }
        }
        #endregion
    }
    #endregion
}
