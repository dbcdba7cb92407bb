/*
 * Runs a conversation window whose content switches among conversation, compose and recipients
 * panels according to the Command property of a ConversationWindowViewModel set as its
 * DataContext. Assigning that view model hooks its PropertyChanged event, and each Command change
 * runs ShowViews. ShowViews either shows one panel and collapses the others, or passes the message
 * view model to SharedDataService. Closing the window tears down view models, child windows,
 * bindings and named panels in a fixed order, and Unloaded uses reflection to null out
 * DependencyObject's non-public EffectiveValues slots. The window can be dragged by a grid, cannot
 * stay maximized, and logs most handler errors instead of rethrowing them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENClient.Views;
using WinWELNEFENCommon.Utilities;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Interop;
using WinWELNEFENDataLibrary;
using System.Windows.Forms;
namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for ConversationWindow.xaml
    /// </summary>
    public partial class ConversationWindow : BaseWindow
    {
        /// <summary>
        /// Getter of the non-public Value property of a type named EffectiveValueEntry, resolved on
        /// first access and then cached by EffectiveValueEntryValueGetMethod.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Getter of DependencyObject's non-public EffectiveValues property. It stays null until
        /// EffectiveValuesGetMethod is first read, which fills it.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        public ConversationWindow()
        {
            // Named panels such as ComposeView exist only after InitializeComponent, so it runs
            // before the handlers that touch them are attached.
            InitializeComponent();  
            DataContextChanged += ConversationWindow_DataContextChanged;
            Unloaded += ConversationWindow_Unloaded;         
        }
        

        /// <summary>
        /// Fetches this window's EffectiveValues array through reflection and sets every slot to
        /// null. If the property is missing, the getter returns something other than an Array, or
        /// anything else throws, the exception is swallowed and nothing further happens.
        /// </summary>
        void ConversationWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Invoke with a null argument list calls the parameterless instance getter on this
                // window. The 'as Array' cast turns a non-array result into null, which is treated
                // as failure.
                Array effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null)
                    throw new InvalidOperationException();

                for (int j = 0; j < effectiveValues.Length; j++)
                {
                    effectiveValues.SetValue(null, j);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Resolves the getter lazily by scanning every type in every assembly loaded in the
        /// current AppDomain and taking the first type whose simple name is EffectiveValueEntry.
        /// Any failed step throws InvalidOperationException and leaves the cache null, so the next
        /// access repeats the scan.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    Type undocType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (undocType == null)
                        throw new InvalidOperationException();
                    // DeclaredOnly with NonPublic and Instance limits the search to a non-public
                    // instance property declared on that type itself, not one it inherits.
                    PropertyInfo effectiveValueEntryValueField = undocType.GetProperty("Value", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (effectiveValueEntryValueField == null)
                        throw new InvalidOperationException();

                    // Passing true lets GetGetMethod return a non-public accessor. With false, a
                    // non-public getter would come back as null.
                    effectiveValueEntryValueGetMethod = effectiveValueEntryValueField.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }
                return effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Uses the same lazy cache as above, but looks the property up directly on
        /// DependencyObject, so the getter applies to this window or any other DependencyObject.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    Type dObjType = typeof(DependencyObject);
                    PropertyInfo effectiveValuesInitSlotProperty = dObjType.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (effectiveValuesInitSlotProperty == null)
                        throw new InvalidOperationException();
                    effectiveValuesGetMethod = effectiveValuesInitSlotProperty.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }
                return effectiveValuesGetMethod;
            }
        }

        /// <summary>
        /// A null context is ignored. Because the check compares GetType exactly, only a
        /// ConversationWindowViewModel itself is hooked, not a subclass.
        /// </summary>
        void ConversationWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null)
                return;

          
            try
            {
                // The handler is removed before it is added, so assigning the same view model
                // again leaves one subscription and ShowViews runs once per Command change.
                if (DataContext.GetType() == typeof(ConversationWindowViewModel))
                {
                    ((ConversationWindowViewModel)DataContext).PropertyChanged -= ConversationWindow_PropertyChanged;
                    ((ConversationWindowViewModel)DataContext).PropertyChanged += ConversationWindow_PropertyChanged;

                    this.Topmost = false;
                    this.Focus();
                    this.BringIntoView();
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with its message and stack trace and is not rethrown.
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Starts a window drag on a left-button press, but only in Normal state. The compose
        /// auto-complete dropdown is hidden before DragMove, which returns once the button is
        /// released. Setting Handled keeps the press from reaching other handlers.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed && WindowState == WindowState.Normal)
                {
                    ComposeView.HideAutoCompleteDropdown();
                    this.DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message));
            }
        }


        /// <summary>
        /// Marking the routed event handled stops the click from bubbling further once the window
        /// is minimized.
        /// </summary>
        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {  
            this.WindowState = System.Windows.WindowState.Minimized;
            e.Handled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Maps the view model's Command to panel visibility, testing each known command in turn.
        /// The three view commands each show one panel, give it the matching child view model as
        /// DataContext, and collapse the rest. The two message-info commands only pass
        /// MessageViewModel to SharedDataService and leave visibility unchanged. Any other value
        /// changes nothing.
        /// </summary>
        private void ShowViews()
        {

            // This check sits outside the try, so callers must make sure DataContext is not null;
            // ConversationWindow_PropertyChanged does this.
            if (DataContext.GetType() != typeof(ConversationWindowViewModel))
            {
                return;
            }

            try
            {
                if (((ConversationWindowViewModel)(DataContext)).Command == ConversationWindowCommands.ShowRecipientsView)
                {
                    ConversationView.Visibility = Visibility.Collapsed;
                    ComposeView.Visibility = Visibility.Collapsed;
                    RecipientsView.DataContext = ((ConversationWindowViewModel)(DataContext)).ConversationViewModel;
                    RecipientsView.Visibility = Visibility.Visible;
                    RecievedMessageInfoView.Visibility = Visibility.Collapsed;
                    MessageInfoView.Visibility = Visibility.Collapsed;
                }

                if (((ConversationWindowViewModel)(DataContext)).Command == ConversationWindowCommands.ShowComposeView)
                {
                    ConversationView.Visibility = Visibility.Collapsed;
                    // The compose view's handler is detached and reattached before its DataContext
                    // is set, so exactly one subscription sees the switch to ComposeViewModel.
                    ComposeView.DataContextChanged -= ComposeView.ComposeView_DataContextChanged;
                    ComposeView.DataContextChanged += ComposeView.ComposeView_DataContextChanged;
                    ComposeView.DataContext = ((ConversationWindowViewModel)(DataContext)).ComposeViewModel;                   
                    ComposeView.ShowJustMe();

                    ComposeView.Visibility = Visibility.Visible;
                    RecipientsView.Visibility = Visibility.Collapsed;
                    RecievedMessageInfoView.Visibility = Visibility.Collapsed;
                    MessageInfoView.Visibility = Visibility.Collapsed;
                }

                if (((ConversationWindowViewModel)(DataContext)).Command == ConversationWindowCommands.ShowConversation)
                {
                    ConversationView.Visibility = Visibility.Visible;
                    ConversationView.DataContext = ((ConversationWindowViewModel)(DataContext)).ConversationViewModel;
                    ComposeView.Visibility = Visibility.Collapsed;
                    RecipientsView.Visibility = Visibility.Collapsed;
                    RecievedMessageInfoView.Visibility = Visibility.Collapsed;
                    MessageInfoView.Visibility = Visibility.Collapsed;
                }
                if (((ConversationWindowViewModel)(DataContext)).Command == ConversationWindowCommands.ShowMessageInfo)
                {
                    SharedDataService.ShowMessageInfo(((ConversationWindowViewModel)(DataContext)).MessageViewModel);
                }
                if (((ConversationWindowViewModel)(DataContext)).Command == ConversationWindowCommands.ShowRecievedMessageInfo)
                {
                    SharedDataService.ShowRecievedMessageInfo(((ConversationWindowViewModel)(DataContext)).MessageViewModel);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }


        /// <summary>
        /// Only the Command property is acted on. Every other property name falls through the
        /// switch with no effect.
        /// </summary>
        void ConversationWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {                
                case ("Command"):
                    if (DataContext == null)
                        return;
                    ShowViews();
                    break;                
            }
        }

           /// <summary>
           /// Tears down the window in an order that depends on DataContext staying set until near
           /// the end. First the conversation view model is detached and emptied and the window
           /// view model releases its handlers. Then child windows are closed and subscriptions and
           /// child contexts are cleared. Bindings, panel fields and DataContext are nulled last.
           /// If DataContext is already null, GetType throws, the catch logs it, and only
           /// IsAudioVideoPlaying is reset.
           /// </summary>
           private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (DataContext.GetType() == typeof(ConversationWindowViewModel))
                {
                    if (((ConversationWindowViewModel)(DataContext)).ConversationViewModel != null)
                    {
                        ((ConversationWindowViewModel)DataContext).ConversationViewModel.ConversationWindow = null;
                        ((ConversationWindowViewModel)(DataContext)).ConversationViewModel.IsWindowClosed = true;
                        ((ConversationWindowViewModel)(DataContext)).ConversationViewModel.IsJustMe = false;
                        ConversationViewModel dataContext = ((ConversationWindowViewModel)DataContext).ConversationViewModel;
                        // Removing the view model's handler from this window's ContentRendered
                        // event drops the window's reference to that handler.
                        this.ContentRendered -= dataContext.ConversationWindow_ContentRendered;
                        dataContext.DeSelectAllandHideSelectionMode();
                        dataContext.SelectedAttachments.Clear();
                        dataContext.DisposeFlowDocs();
                        if (dataContext.Messages != null)
                        {
                            dataContext.Messages.Clear();
                        }
                        if (dataContext.MessagesView != null)
                        {

                            dataContext.MessagesView.Clear();

                        }
                        dataContext.IsMessagesLoaded = false;
                        dataContext.IsLast3MessagesLoaded = false;
                        if (dataContext.AllAttachments != null)
                        {
                            dataContext.AllAttachments.Clear();
                        }
                    }
                    ((ConversationWindowViewModel)(DataContext)).ReleaseEventHandlers();
                    if (((ConversationWindowViewModel)(DataContext)).ComposeViewModel != null)
                    {
                        ((ConversationWindowViewModel)(DataContext)).ComposeViewModel.ConversationWindow = null;
                        SharedDataService.ReSetPropertyChangedHadlerForComposeView(((ConversationWindowViewModel)(DataContext)).ComposeViewModel);
                    }
                    // Each child window is null-checked before Close. The image editor is reached
                    // through the compose view model, and only when ComposeView's context is
                    // exactly a ComposeViewModel.
                    if (ComposeView._postCardWindow != null)
                    {
                        ComposeView._postCardWindow.Close();
                    }
                    if (ConversationView._postCardWindow != null)
                    {
                        ConversationView._postCardWindow.Close();
                    }
                    if (((ContentControl)(ComposeView)).DataContext != null && ((ContentControl)(ComposeView)).DataContext.GetType() == typeof(ComposeViewModel))
                    {
                        if (((ComposeViewModel)((ContentControl)(ComposeView)).DataContext).imgEditorWindow != null)
                            ((Window)((ComposeViewModel)((ContentControl)(ComposeView)).DataContext).imgEditorWindow).Close();
                    }
                    if (ConversationView._imageWindow != null)
                    {
                        ConversationView._imageWindow.Close();
                    }
                    ((ConversationWindowViewModel)(DataContext)).PropertyChanged -= ConversationWindow_PropertyChanged;
                    // The PropertyChanged unsubscribe just above needs DataContext to still hold
                    // the view model. Dropping DataContextChanged here means the later DataContext
                    // = null no longer calls ConversationWindow_DataContextChanged.
                    DataContextChanged -= ConversationWindow_DataContextChanged;
                    this.ConversationView.ReleaseEventHandlers();
                    this.ComposeView.ReleaseEventHandlers();
                    // The panels' contexts are nulled before the window view model's child
                    // properties, so each panel releases its view model first.
                    ConversationView.DataContext = null;
                    ComposeView.DataContext = null;
                    MessageInfoView.DataContext = null;
                    RecievedMessageInfoView.DataContext = null;
                    RecipientsView.DataContext = null;
                    ((ConversationWindowViewModel)(DataContext)).ConversationViewModel = null;
                    ((ConversationWindowViewModel)(DataContext)).ComposeViewModel = null;
                    ((ConversationWindowViewModel)(DataContext)).MessageViewModel = null;
                   
                }

                // These calls run after the typed block, so they also run when DataContext is some
                // other type. After the panel fields below are nulled, any later member access
                // through them on this instance throws NullReferenceException.
                BindingOperations.ClearAllBindings(ConversationView);
                BindingOperations.ClearAllBindings(ComposeView);
                BindingOperations.ClearAllBindings(RecipientsView);
                BindingOperations.ClearAllBindings(MessageInfoView);
                BindingOperations.ClearAllBindings(RecievedMessageInfoView);
                BindingOperations.ClearAllBindings(this);
                ConversationView = null;
                ComposeView = null;
                RecipientsView = null;
                MessageInfoView = null;
                RecievedMessageInfoView = null;
                DataContext = null;
                // IsAudioVideoPlaying is reset on both the success path and the catch path, so a
                // failed teardown still clears this shared flag.
                SharedDataService.IsAudioVideoPlaying = false;                
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                SharedDataService.IsAudioVideoPlaying = false;
            }
        }

        /// <summary>
        /// Close raises Closed, which runs the Window_Closed teardown. An exception thrown from
        /// Close is only logged.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message));
            }
        }

        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            MinimizeWindow(sender, e);
        }

        /// <summary>
        /// Undoes a maximize by setting the state back to Normal as soon as it becomes Maximized.
        /// Topmost is raised during the change and cleared afterwards, so the window ends at its
        /// normal size and is not left on top.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                this.Topmost = true;
                WindowState = System.Windows.WindowState.Normal;
                this.Topmost = false;
            }
        }
    }
}
