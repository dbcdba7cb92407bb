/*
 * Drives a conversation list. The view switches between default, edit and search action bars as
 * the view model's Mode changes, animates newly added rows, opens the selected conversation on
 * Enter, and positions a hover preview. Once the DataContext is a ConversationListViewModel, the
 * view subscribes to its PropertyChanged and to the shared messaging settings view model, and
 * reacts to auto-reply changes by rebuilding the rich text box document through a XAML
 * write-and-read round trip. On each unload it clears the control's internal effective-value array
 * through a lazily cached reflected getter. Most event handlers catch exceptions and log them
 * rather than let them escape.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Timers;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.Utilities;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for ConversationListView.xaml
    /// </summary>
    public partial class ConversationListView : UserControl
    {
        /// <summary>
        /// Cached getter of EffectiveValueEntry.Value, resolved on first read of
        /// EffectiveValueEntryValueGetMethod.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter of DependencyObject.EffectiveValues, resolved on first read of
        /// EffectiveValuesGetMethod and used by the unload handler.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        public ConversationListView()
        {
            InitializeComponent();
            // View-model subscriptions happen when the DataContext changes, because the
            // DataContext is not yet set at construction.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ConversationListView_DataContextChanged);
            // Items is cast to INotifyCollectionChanged so every addition to the displayed items,
            // whatever its source, reaches ListView_CollectionChanged.
            this.Unloaded += Usercontrol_Unloaded;
            ((System.Collections.Specialized.INotifyCollectionChanged)this.lstConversations.Items).CollectionChanged += ListView_CollectionChanged;
        }

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Invokes the parameterless getter on this instance; a non-array result becomes
                // null and is turned into an exception below.
                Array values = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;

                if (values == null)
                    throw new InvalidOperationException();

                // Walks indexes 0 through Length - 1 and nulls each slot; an empty array runs no
                // iterations.
                for (Int32 i = 0; i <= values.Length - 1; i++)
                    values.SetValue(null, i);
            }
            catch (Exception ex)
            {
                // Failures go to the common exception handler at Medium priority with an empty
                // message, whereas the other handlers here only write a log entry.
                WinWELNEFENCommon.Utilities.ExceptionHandler.HandleException(ex, "", WinWELNEFENCommon.Enums.ExceptionPriority.Medium);
            }
        }

        //<summary>
        //Returns the MethodInfo for EffectiveValueEntry.get
        //</summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    // Takes the first type named EffectiveValueEntry from all loaded assemblies,
                    // whatever its namespace.
                    Type effectiveValueEntryType =
                      AppDomain.CurrentDomain.GetAssemblies().
                      SelectMany(a => a.GetTypes()).
                      Where(t => t.Name == "EffectiveValueEntry").
                      FirstOrDefault();

                    if (effectiveValueEntryType == null)
                        throw new InvalidOperationException();

                    PropertyInfo effectiveValueEntryValueProperty =
                      effectiveValueEntryType.GetProperty("Value",
                      BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (effectiveValueEntryValueProperty == null)
                        throw new InvalidOperationException();

                    // GetGetMethod(true) also returns a non-public getter.
                    this.effectiveValueEntryValueGetMethod =
                      effectiveValueEntryValueProperty.GetGetMethod(true);

                    if (this.effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }
                return this.effectiveValueEntryValueGetMethod;
            }
        }

        //<summary>
        //Returns the MethodInfo for DependencyObject.EffectiveValues
        //</summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    Type dependencyObjectType = typeof(DependencyObject);

                    // DeclaredOnly restricts the search to members declared on DependencyObject
                    // itself.
                    PropertyInfo effectiveValuesProperty =
                      dependencyObjectType.GetProperty("EffectiveValues",
                      BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (effectiveValuesProperty == null)
                        throw new InvalidOperationException();

                    this.effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(nonPublic: true);

                    if (this.effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }
                return this.effectiveValuesGetMethod;
            }
        }

        void ConversationListView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Exact type comparison: a subclass of ConversationListViewModel does not match, and
            // no subscriptions are made for it.
            if (this.DataContext != null && this.DataContext.GetType() == typeof(ConversationListViewModel))
            {
                ((ConversationListViewModel)this.DataContext).Mode = ConversationListOperationMode.None;
                // The settings view model comes from SharedDataService, so auto-reply changes made
                // in settings reach this view; each matching DataContext change adds the handlers
                // again.
                SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.PropertyChanged += MessagingSettingsVM_PropertyChanged;
                ((ConversationListViewModel)this.DataContext).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ConversationListView_PropertyChanged);
            }
        }

        private void MessagingSettingsVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Both auto-reply cases run the same steps: updateAutoReply on the view model, then
            // its Document is written as XAML to a memory stream and read back as the FlowDocument
            // of rtbAutoReply.
            switch (e.PropertyName)
            {
                case "IsAutoReplyOn":
                    ((ConversationListViewModel)this.DataContext).updateAutoReply();
                    ConversationListViewModel autoReply = (ConversationListViewModel)this.DataContext;
                    MemoryStream stream = new MemoryStream();
                    autoReply.Document = null;
                    System.Windows.Markup.XamlWriter.Save(autoReply.Document, stream);
                    // The stream must be rewound after writing, or XamlReader.Load would start at
                    // the end and read nothing.
                    stream.Seek(0, SeekOrigin.Begin);
                    // 'as FlowDocument' yields null if the loaded root is some other element type.
                    this.rtbAutoReply.Document = System.Windows.Markup.XamlReader.Load(stream) as FlowDocument;
                    break;
                case "AutoReplyTxtMsg":
                    ((ConversationListViewModel)this.DataContext).updateAutoReply();
                    ConversationListViewModel autoReplyTxtMsg = (ConversationListViewModel)this.DataContext;
                    MemoryStream stream1 = new MemoryStream();
                    autoReplyTxtMsg.Document = null;
                    System.Windows.Markup.XamlWriter.Save(autoReplyTxtMsg.Document, stream1);
                    stream1.Seek(0, SeekOrigin.Begin);
                    this.rtbAutoReply.Document = System.Windows.Markup.XamlReader.Load(stream1) as FlowDocument;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// This event is used for gaining focus when pressing arrow keys
        /// in the conversations listview.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Sets Mode to None and subscribes to the view model's PropertyChanged again on load;
            // an inexact DataContext type skips this.
            if (this.DataContext != null && this.DataContext.GetType() == typeof(ConversationListViewModel))
            {
                ((ConversationListViewModel)this.DataContext).Mode = ConversationListOperationMode.None;
                ((ConversationListViewModel)this.DataContext).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ConversationListView_PropertyChanged);
            }

            // Focusing the list lets arrow keys move the selection at once.
            Keyboard.Focus(lstConversations);
        }

        //To add any animation when a new item is added in the ListView.
        private void ListView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        // Only e.NewItems[0] is animated; in an Add carrying several items, the
                        // rest appear without animation.
                        if (e.NewItems.Count > 0)
                        {
                            ListViewItem listViewItem = null;
                            // ContainerFromItem returns null when no container exists yet for the
                            // item, and then the row appears without animation.
                            listViewItem = this.lstConversations.ItemContainerGenerator.ContainerFromItem(e.NewItems[0]) as ListViewItem;

                            if (listViewItem != null)
                            {
                                // Grows the row height from 0 to 60 over 0.2 seconds; with
                                // BeginAnimation's default HoldEnd fill, Height stays held at 60
                                // afterwards.
                                DoubleAnimation OpeningAnimation = new DoubleAnimation()
                                {
                                    Duration = (Duration)TimeSpan.FromSeconds(0.2),
                                    From = 0,
                                    To = 60
                                };

                                listViewItem.BeginAnimation(ListViewItem.HeightProperty, OpeningAnimation);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Log text is the exception message followed by "StackTrace :" and the stack
                // trace.
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void lstConversations_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.DataContext == null)
                return;

            try
            {
                Mouse.SetCursor(Cursors.Wait);
                // A conversation opens only for Return with a selected row and an exactly typed
                // ConversationListViewModel context.
                if (e.Key == Key.Return && lstConversations.SelectedItem != null && this.DataContext.GetType() == typeof(ConversationListViewModel))
                {
                    ConversationListViewModel conversationListViewModel = (ConversationListViewModel)this.DataContext;
                    if (conversationListViewModel.Mode == ConversationListOperationMode.Edit)
                        return;
                    // Selected items of any other type are ignored.
                    if (lstConversations.SelectedItem.GetType() == typeof(ConversationViewModel))
                    {
                        ConversationViewModel conversationViewModel = ((ConversationViewModel)lstConversations.SelectedItem);
                        conversationViewModel.ShowInConversationMessageId = 0;    // 0 indicates last message
                        conversationViewModel.ShowConversationWindow();
                    }
                }
                Mouse.SetCursor(Cursors.Arrow);
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void lstConversations_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (Math.Abs(e.VerticalChange) > 0 && this.DataContext == null)
                    return;
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void ConversationListView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
                return;

            if (this.DataContext.GetType() != typeof(ConversationListViewModel))
                return;

            try
            {
                // Each Mode value shows exactly one of the three action bars; returning to None
                // also unchecks select-all and deselects every conversation and hides its
                // selection box.
                switch (e.PropertyName)
                {
                    case "Mode":
                        if (((ConversationListViewModel)this.DataContext).Mode == ConversationListOperationMode.Edit)
                        {
                            this.EditActionBar.Visibility = Visibility.Visible;
                            this.DefaultActionBar.Visibility = Visibility.Collapsed;
                            this.SearchActionBar.Visibility = Visibility.Collapsed;
                        }
                        if (((ConversationListViewModel)this.DataContext).Mode == ConversationListOperationMode.Search)
                        {
                            this.EditActionBar.Visibility = Visibility.Collapsed;
                            this.DefaultActionBar.Visibility = Visibility.Collapsed;
                            this.SearchActionBar.Visibility = Visibility.Visible;
                        }

                        if (((ConversationListViewModel)this.DataContext).Mode == ConversationListOperationMode.None)
                        {
                            this.EditActionBar.Visibility = Visibility.Collapsed;
                            this.DefaultActionBar.Visibility = Visibility.Visible;
                            this.SearchActionBar.Visibility = Visibility.Collapsed;
                            this.SelectAllCheckBox.IsChecked = false;
                            foreach (ConversationViewModel item in ((ConversationListViewModel)this.DataContext).ConversationViewModels)
                            {
                                item.IsSelected = false;
                                item.IsSelectionEnabled = Visibility.Collapsed;
                            }
                        }
                        break;
                    case "IsSelectAll":
                        // Only a false IsSelectAll is copied to the checkbox; true leaves it
                        // unchanged.
                        if (!((ConversationListViewModel)this.DataContext).IsSelectAll)
                            this.SelectAllCheckBox.IsChecked = false;
                        break;
                    case "LastMessage":
                        // The view model is captured before dispatching, so the lambda refreshes
                        // this instance even if DataContext changes meanwhile.
                        var clvm = (ConversationListViewModel)this.DataContext;
                        // Dispatcher.Invoke runs the refresh synchronously on the UI thread at
                        // DataBind priority, so a LastMessage change raised on another thread can
                        // still refresh ConversationsView; refresh errors are logged by the inner
                        // catch.
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
                            try
                            {
                                clvm.ConversationsView.Refresh();
                            }
                            catch (Exception ex)
                            {
                                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                            }
                        }));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Depth-first search: returns o if it is a ScrollViewer, otherwise the first ScrollViewer
        /// among its descendants in child order, or null if none.
        /// </summary>
        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            if (o is ScrollViewer)
            { return o; }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result is ScrollViewer)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// This function is used to scroll to the selected conversation.
        /// </summary>
        public void ScrollToLastMessage()
        {
            try
            {
                // A null DataContext throws here, and the catch below logs it.
                if (this.DataContext.GetType() == typeof(ConversationListViewModel))
                {
                    ConversationViewModel cvm = ((ConversationListViewModel)this.DataContext).SelectedConversation;
                    if (cvm != null)
                    {
                        lstConversations.ScrollIntoView(cvm);
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Depth-first search that tests each child before descending into it and returns the first
        /// descendant of type childItem; obj itself is never tested.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
                            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    var childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        private void txtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter in the search box runs SearchMessagesCommand with a null parameter; other
                // keys pass through.
                if (e.Key == Key.Enter)
                {
                    if (this.DataContext == null)
                        return;

                    if (this.DataContext.GetType() == typeof(ConversationListViewModel))
                    {
                        ConversationListViewModel clvm = (ConversationListViewModel)this.DataContext;
                        if (clvm != null)
                            clvm.SearchMessagesCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        //To add Live preview popup.
        private void ShowPreviewPopup(object sender, MouseEventArgs e)
        {
            if (this.DataContext == null)
                return;
            try
            {
                // Only events whose Source is the row itself and that arrive while the pointer is
                // over it produce a preview.
                ListViewItem item = e.Source as ListViewItem;

                if (item != null && item.IsMouseOver)
                {
                    // A direct cast: a row whose DataContext is not a ConversationViewModel
                    // throws, and the catch below logs it.
                    ConversationViewModel cvm = (ConversationViewModel)item.DataContext;
                    if (cvm != null)
                    {
                        // LoadLast3Messages runs on the hovered conversation before its preview is
                        // placed.
                        cvm.LoadLast3Messages();
                        Window window = Window.GetWindow(this);
                        if (window != null)
                        {
                            // The pointer's Y is measured from the window's top; above 347 selects
                            // the bottom preview variant with Top placement and offset 52,
                            // otherwise the top variant with Bottom placement and offset -52. For
                            // example Y = 400 picks Top, Y = 100 picks Bottom.
                            if (Mouse.GetPosition(window).Y > 347)
                            {
                                cvm.IsTopPreviewWindow = Visibility.Collapsed;
                                cvm.IsBottomPreviewWindow = Visibility.Visible;
                                cvm.PreviewWindowPlacementMode = System.Windows.Controls.Primitives.PlacementMode.Top;
                                cvm.PreviewWindowVerticalOffset = 52;
                            }
                            else
                            {
                                cvm.IsBottomPreviewWindow = Visibility.Collapsed;
                                cvm.IsTopPreviewWindow = Visibility.Visible;
                                cvm.PreviewWindowPlacementMode = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                                cvm.PreviewWindowVerticalOffset = -52;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        //This event is to close popup on mouse leave on the popup.
        private void PreviewPopup_LostFocus(object sender, RoutedEventArgs e)
        {
            // Closes the popup that raised the event; a sender that is not a Popup throws and is
            // logged.
            try
            {
                ((System.Windows.Controls.Primitives.Popup)sender).IsOpen = false;
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void tpPreviewWindow_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                ToolTip toolTip = sender as ToolTip;
                if (toolTip != null )
                {
                    // A new preview view is created on each opening and released in
                    // tpPreviewWindow_Closed, so a closed tooltip holds no view.
                    toolTip.Content = new ConverstionPreviewView() {  };
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void tpPreviewWindow_Closed(object sender, RoutedEventArgs e)
        {
            try
            {
                ToolTip toolTip = sender as ToolTip;
                if (toolTip != null )
                {
                    // Clearing Content drops the preview view created when the tooltip opened.
                    toolTip.Content = null;
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
    }
}
