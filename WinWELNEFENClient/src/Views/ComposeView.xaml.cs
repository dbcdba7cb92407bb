/*
 * Code-behind for a message compose panel that keeps a rich text message box, a recipient list fed
 * by an auto-complete box, and a horizontally scrolled attachment list in step with a
 * ComposeViewModel held in DataContext. Typed addresses, dropdown clicks and the change-address
 * popup all reach the recipient list through AddToRecipients, which enforces a 20-recipient cap
 * and a duplicate check and then calls ShowJustMe. Attachments come from file dialogs, a postcard
 * editor window and drag and drop; each of these first calls IsMaxAttachmentsReached, and most
 * queue ScrollToLastAttachment on the dispatcher afterwards. Message text is filtered on paste and
 * typing, parsed for emoji on each change, and sent on Return through the view model's OnSend. On
 * unload the control clears its non-public dependency property value store through cached
 * reflection getters.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.Views.ImageEditor;
using WinWELNEFENClient.ViewModels.ImageEditor;
using WinWELNEFENClient.Enums;



namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// ComposeView.xaml
    /// </summary>
    public partial class ComposeView : UserControl
    {
        /// <summary>
        /// Cached getter for the non-public Value property of a type named EffectiveValueEntry;
        /// filled on the first read of EffectiveValueEntryValueGetMethod and reused afterwards.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter for DependencyObject's non-public EffectiveValues property; filled lazily
        /// by EffectiveValuesGetMethod and invoked from the Unloaded handler.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;

        /// <summary>
        /// Re-entrancy flag for MessageEntryTextBox_TextChanged: while EmojiHelper.ParseText runs,
        /// any nested TextChanged sees true and skips parsing.
        /// </summary>
        private bool _isParsing = false;
        public ImageEditorWindow _imageWindow;
        /// <summary>
        /// Set each time the postcard button opens an editor; timer_Tick3 checks it for null before
        /// touching Topmost.
        /// </summary>
        public PostCardEditorWindow _postCardWindow;
        /// <summary>
        /// View model of the open postcard window, whose Attached event decides whether a picture
        /// is added; set to null once that event is handled.
        /// </summary>
        private PostCardViewModel _postCardWindowViewModel;
        /// <summary>
        /// One-shot timer, created on the first postcard open and reused after that, which lowers
        /// the postcard window's Topmost flag one second after the window is shown.
        /// </summary>
        private DispatcherTimer timer3;
        /// <summary>
        /// Wires these handlers in code: key handling on the address box, re-sync on DataContext
        /// change, the custom paste filter on the message box, emoji selection and focus hand-back
        /// from the emoji view, and the unload cleanup. InitializeComponent must run first because
        /// the named elements used below are created by it.
        /// </summary>
        public ComposeView()
        {
            this.InitializeComponent();

            txbAutoCompletedAddress.PreviewKeyDown +=new KeyEventHandler(txbAutoCompletedAddress_PreviewKeyDown);
            txbAutoCompletedAddress.KeyUp += new KeyEventHandler(txbAutoCompletedAddress_KeyUp);
            DataContextChanged += new DependencyPropertyChangedEventHandler(ComposeView_DataContextChanged);

            // AddPastingHandler routes each paste into MessageEntryTextBox through
            // TextBoxPastingEventHandler, which cancels the built-in paste and inserts single-line
            // plain text itself.
            DataObject.AddPastingHandler(MessageEntryTextBox, TextBoxPastingEventHandler);
            emogiView1.DataContextChanged += new DependencyPropertyChangedEventHandler(emogiView1_DataContextChanged);

            emogiView1.SetFocus += new EventHandler(emogiView1_SetFocus);

            Unloaded += new RoutedEventHandler(ComposeView_Unloaded);
        }

        /// <summary>
        /// Sets every slot of this control's EffectiveValues array to null by reflection when it
        /// leaves the visual tree. Any failure, including the getter throwing
        /// InvalidOperationException because the member is absent, is swallowed, so in that case
        /// the handler simply does nothing.
        /// </summary>
        private void ComposeView_Unloaded(object sender, RoutedEventArgs e)
        {
                // Set all effective values to null, reducing memory
                // demands.
                try{
                    // Invokes the cached non-public getter on this instance; the result must be an
                    // Array, otherwise the method throws and the empty catch ends the cleanup.
                    Array effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                    if (effectiveValues == null)
                    {
                        throw new InvalidOperationException();
                    }

                    for (int index = 0; index < effectiveValues.Length; ++index)
                    {
                        effectiveValues.SetValue(null, index);
                    }
                }
                catch (Exception)
                { 
                    
                }
            }
        

        /// <summary>
        /// Finds, once, the getter of the non-public instance Value property declared on the first
        /// loaded type whose simple name is EffectiveValueEntry, scanning every type in every
        /// assembly of the current domain. Each missing step throws InvalidOperationException; the
        /// result is cached in effectiveValueEntryValueGetMethod, so later reads skip the scan.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Matches on Name only, so the first type with that name in assembly load
                    // order wins, whatever its namespace.
                    Type EffectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies()
                                                    .SelectMany(assembly => assembly.GetTypes())
                                                    .Where(t => t.Name == "EffectiveValueEntry")
                                                    .FirstOrDefault();
                    if (EffectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // DeclaredOnly excludes inherited members, so the property must be declared on
                    // that exact type; GetGetMethod(true) then allows a non-public accessor.
                    PropertyInfo valueProperty = EffectiveValueEntryType.GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (valueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Returns the cached getter of DependencyObject's non-public instance EffectiveValues
        /// property, looking it up on first use. A missing property or accessor throws
        /// InvalidOperationException, which the Unloaded handler catches.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    Type elementType = typeof(DependencyObject);
                    PropertyInfo efvProperty = elementType.GetProperty("EffectiveValues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (efvProperty == null)
                    {
                        throw new InvalidOperationException();
                    }
                    effectiveValuesGetMethod = efvProperty.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return effectiveValuesGetMethod;
            }
        }
        
        /// <summary>
        /// Detaches these handlers: the DataContextChanged handler and the address box key handlers
        /// added in the constructor, the paste filter, the emoji view model's PropertyChanged, and
        /// emogiView1's DataContextChanged. Removing a freshly created delegate works because
        /// delegates compare equal when their target and method match.
        /// </summary>
        public void ReleaseEventHandlers()
        {
            DataContextChanged -= new DependencyPropertyChangedEventHandler(ComposeView_DataContextChanged);
            txbAutoCompletedAddress.PreviewKeyDown -= new KeyEventHandler(txbAutoCompletedAddress_PreviewKeyDown);
            txbAutoCompletedAddress.KeyUp -= new KeyEventHandler(txbAutoCompletedAddress_KeyUp);

            DataObject.RemovePastingHandler(MessageEntryTextBox, TextBoxPastingEventHandler);

            // The exact type test means a subclass of EmojiViewModel is not unhooked here, which
            // matches the same test used when subscribing.
            if(emogiView1.DataContext != null && emogiView1.DataContext.GetType() == typeof(EmojiViewModel))
            {
                (emogiView1.DataContext as EmojiViewModel).PropertyChanged -= EmojiViewModel_PropertyChanged;
            }
            emogiView1.DataContextChanged -= emogiView1_DataContextChanged;
        }

        /// <summary>
        /// Hooks EmojiViewModel_PropertyChanged onto the emoji view's new view model. Removing
        /// before adding keeps exactly one subscription when the same instance is set again. A null
        /// DataContext, or any type other than exactly EmojiViewModel, is ignored.
        /// </summary>
        void emogiView1_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (emogiView1.DataContext == null)
            {
                return;
            }
            if (emogiView1.DataContext.GetType() == typeof(EmojiViewModel))
            {
                (emogiView1.DataContext as EmojiViewModel).PropertyChanged -= new PropertyChangedEventHandler(EmojiViewModel_PropertyChanged);
                (emogiView1.DataContext as EmojiViewModel).PropertyChanged += new PropertyChangedEventHandler(EmojiViewModel_PropertyChanged);
            }
        }

        /// <summary>
        /// Rebuilds the message box for the new DataContext, starting from a fresh FlowDocument on
        /// every path. Only a ComposeViewModel has its stored MessageText written back, its
        /// AttachComplete hooked and the Just Me option refreshed; null or any other type leaves an
        /// empty document.
        /// </summary>
        public void ComposeView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MessageEntryTextBox.IsEmpty = true;
            if (DataContext == null)
            {
                MessageEntryTextBox.Document = new FlowDocument();
                return;
            }

            if (DataContext.GetType() == typeof(ComposeViewModel))
            {
                MessageEntryTextBox.Document = new FlowDocument();
                // On a fresh document the caret sits at its start, so the draft text is inserted
                // as the document's first run; an offset of 0 returns a pointer at that same spot.
                var currentCaretPosition = MessageEntryTextBox.CaretPosition.GetPositionAtOffset(0,LogicalDirection.Forward);
                MessageEntryTextBox.CaretPosition = currentCaretPosition;
                MessageEntryTextBox.CaretPosition.InsertTextInRun((DataContext as ComposeViewModel).MessageText);

                (DataContext as ComposeViewModel).AttachComplete += new EventHandler(ComposeView_AttachComplete);
                ShowJustMe();
            }
            else
            {
                MessageEntryTextBox.Document = new FlowDocument();
            }
        }

        /// <summary>
        /// Queues ScrollToLastAttachment at Input priority so it runs later on the dispatcher,
        /// after this handler has returned, then focuses the message box. Failures in either part
        /// are logged rather than rethrown.
        /// </summary>
        void ComposeView_AttachComplete(object sender, EventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    try
                    {
                        ScrollToLastAttachment();
                    }
                    catch (Exception ex)
                    {
                        WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + ex.StackTrace));
                    }
                }));
                MessageEntryTextBox.Focus();
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
        }

        /// <summary>
        /// Inserts the emoji whenever the emoji view model reports a change named SelecetdEmoji.
        /// The case label must match that name exactly as it is raised, spelling included; other
        /// property names are ignored. A null view model or a null selection does nothing.
        /// </summary>
        void EmojiViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelecetdEmoji":

                    EmojiViewModel viewModel = emogiView1.DataContext as EmojiViewModel;

                    if (viewModel == null)
                        return;

                    if (viewModel.SelecetdEmoji == null)
                        return;

                    InsertEmoji(viewModel.SelecetdEmoji);
                    break;
            }
        }

        /// <summary>
        /// Places the emoji as a 22 by 22 Image inside an InlineUIContainer at the caret, deleting
        /// any selected text first. BeginChange and EndChange group the delete and the insert into
        /// one change block for the RichTextBox. Errors, such as an icon URI that cannot be
        /// resolved, are logged.
        /// </summary>
        private void InsertEmoji(Emoji emo)
        {
            if (emo == null)
                return;
            try
            {
                MessageEntryTextBox.BeginChange();
                // if text is selected then delete it
                if (MessageEntryTextBox.Selection.Text != string.Empty)
                {
                    MessageEntryTextBox.Selection.Text = string.Empty;
                }

                TextPointer pointer = null;
                pointer = MessageEntryTextBox.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = new BitmapImage(new Uri(@"pack://application:,,," + emo.Icon, UriKind.RelativeOrAbsolute));

                image.Width = 22; //fix the jumping emoji icons
                image.Height = 22; //fix the jumping emoji icons

                image.Stretch = Stretch.Fill;

                // The InlineUIContainer constructor that takes a TextPointer inserts the new
                // inline at that position.
                InlineUIContainer cont = new InlineUIContainer(image, pointer);

                cont.BaselineAlignment = BaselineAlignment.Center;

                MessageEntryTextBox.CaretPosition = pointer;

                MessageEntryTextBox.EndChange();
                // After EndChange, a null next insertion position means the caret is at the very
                // end of the document, so the box is scrolled to the end to keep the new emoji in
                // view.
                pointer = MessageEntryTextBox.CaretPosition.GetNextInsertionPosition(LogicalDirection.Forward);
                if (pointer == null)
                {
                    MessageEntryTextBox.ScrollToEnd();
                }
                MessageEntryTextBox.Focus();
                Keyboard.Focus(MessageEntryTextBox);
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns both logical focus and keyboard focus to the message box when the emoji view
        /// asks for it.
        /// </summary>
        void emogiView1_SetFocus(object sender, EventArgs e)
        {
            MessageEntryTextBox.Focus();
            Keyboard.Focus(MessageEntryTextBox);
        }

        /// <summary>
        /// Replaces WPF's paste into the message box with a plain-text insert. Unicode text is
        /// preferred: its format ends the loop at once, while plain Text is only remembered and can
        /// be overwritten by a later Unicode entry. Line breaks are stripped and trailing white
        /// space trimmed, then the text replaces a non-blank selection or goes in at the caret. The
        /// paste command is cancelled on every path, including errors, so rich content does not go
        /// through the default paste.
        /// </summary>
        private void TextBoxPastingEventHandler(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                var PasteText = "";
                var dataFormats = e.DataObject.GetFormats();

                foreach (var format in dataFormats)
                {
                    if (format == DataFormats.UnicodeText)
                    {
                        PasteText = e.DataObject.GetData(DataFormats.UnicodeText, true).ToString();
                        break;
                    }
                    else if (format == DataFormats.Text)
                    {
                        PasteText = e.DataObject.GetData(DataFormats.Text, true).ToString();
                    }
                }
                // Worked example: Hello\r\nworld \r\n becomes Hello\nworld \n, then Hello\nworld
                // after TrimEnd, then Helloworld; the lines are joined with no space between them.
                PasteText = PasteText.Replace("\r", "").TrimEnd();
                PasteText = PasteText.Replace("\n", "").TrimEnd();
                // A paste made up only of white space or line breaks inserts nothing, but the
                // paste is still cancelled below.
                if (!string.IsNullOrWhiteSpace(PasteText))
                {
                    // A selection holding only white space counts as empty, so the text goes in at
                    // the caret and the selection stays in place.
                    if (!string.IsNullOrWhiteSpace(MessageEntryTextBox.Selection.Text))
                    {
                        MessageEntryTextBox.Selection.Text = PasteText;
                    }
                    else
                    {
                        MessageEntryTextBox.CaretPosition.InsertTextInRun(PasteText);
                    }
                }
                e.CancelCommand();
                e.Handled = true;
            }
            catch (Exception)
            {
                e.CancelCommand();
                e.Handled = true;
            }
           
        }

        /// <summary>
        /// Blocks typed input once the document holds 1000 or more characters, counted after
        /// removing carriage returns and line feeds. The check runs before the new input is added,
        /// so a document at 999 characters still accepts one more keystroke and then reaches 1000.
        /// </summary>
        private void MessageEntryTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            RichTextBox rt = (RichTextBox)sender;
            var txtRange = new TextRange(rt.Document.ContentStart, rt.Document.ContentEnd);
            var str = txtRange.Text.Replace("\r", "").Replace("\n","");
            if (str.Length >= 1000)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs EmojiHelper.ParseText on every edit; the _isParsing flag stops edits made by the
        /// parser itself from starting a second, nested parse.
        /// </summary>
        private void MessageEntryTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isParsing)
            {
                _isParsing = true;
                EmojiHelper.ParseText(MessageEntryTextBox, EmojiHelper.EmojiIconSize.Normal);
                _isParsing = false;
            }
        }

        /// <summary>
        /// Closes the address suggestion dropdown; public so it can be called from outside this
        /// class.
        /// </summary>
        public void HideAutoCompleteDropdown()
        {
            txbAutoCompletedAddress.IsDropDownOpen = false;
        }

        private void MessageEntryTextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// On Return, closes the emoji popup and, unless the app is browsing offline, converts the
        /// document to plain text, stores it on the view model and calls OnSend. The document is
        /// cleared only when OnSend returns true, so a refused send keeps the draft on screen.
        /// </summary>
        private void txtMessage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {

                EmojiPopup.IsOpen = false;

                if (!SharedDataService.IsBrowseOffline)
                {
                    bool hasEmoji = false;
                    // GetPlainText also reports through hasEmoji whether an emoji was found, and
                    // that flag is passed to OnSend; carriage returns are removed and trailing
                    // white space trimmed before the text is stored.
                    var messageText = EmojiHelper.GetPlainText(MessageEntryTextBox.Document, ref hasEmoji);
                    (DataContext as ComposeViewModel).MessageText = messageText.Replace("\r", "")
                                                                            .TrimEnd();

                    var flagCheck = (DataContext as ComposeViewModel).OnSend(hasEmoji);

                    if (flagCheck)
                    {
                        MessageEntryTextBox.Document = new FlowDocument();
                    }
                }
                else
                {
                    MessageBox.Show("You are using the application in offline mode. Cannot send messages while browsing offline.", "Message+", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Selects the whole document, from ContentStart to ContentEnd.
        /// </summary>
        private void RefreshMsgTextBox()
        {
            var richTextCaretPositionStart = MessageEntryTextBox.Document.ContentStart;
            var richTextCaretPositionEnd = MessageEntryTextBox.Document.ContentEnd;
            MessageEntryTextBox.Selection.Select(richTextCaretPositionStart, richTextCaretPositionEnd);
        }
                
        /// <summary>
        /// Turns the address box's current state into a recipient. A highlighted dropdown item is
        /// added as it is. Otherwise the typed text is lowercased and, if it is not an e-mail
        /// address, cut down to its digits with only the last ten kept; it must then pass the
        /// e-mail or mobile check. A valid value is matched first against the current recipients,
        /// then against the shared address list, and only then wrapped in a new Custom address. The
        /// box is cleared at the end on every path.
        /// </summary>
        private void HandleAutoCompletedAddress()
        {
            AddressViewModel selectedAddress = txbAutoCompletedAddress.SelectedItem as AddressViewModel;
            if (selectedAddress != null)
            {
                AddToRecipients(selectedAddress);
            }
            else
            {
                string SearchText = txbAutoCompletedAddress.SearchText.ToLower();
                if (!string.IsNullOrEmpty(SearchText))
                {
                    if (!CommonUtility.IsValidEmail(SearchText))
                    {
                        // Worked example: +44 (20) 1234-5678 keeps only its digits, 442012345678,
                        // which is twelve long, so Substring keeps the last ten, 2012345678.
                        Regex rgx = new Regex("[^0-9]");
                        SearchText = rgx.Replace(SearchText, "");
                        if (SearchText.Length > 10)
                        {
                            SearchText = SearchText.Substring(SearchText.Length - 10);
                        }
                    }
                    if (CommonUtility.IsValidEmail(SearchText) || CommonUtility.IsValidMobileNumber(SearchText))
                    {
                        ObservableCollection<AddressViewModel> param = (DataContext as ComposeViewModel).Recipients;
                        // The comparison is exact string equality on Address.Content, so a stored
                        // number with different formatting does not match the normalised value.
                        var SearchResult = param.Where(res => res.Address.Content == SearchText).FirstOrDefault();
                        if (SearchResult == null)
                        {
                            ObservableCollection<AddressViewModel> searchResults = WELNEFENMainViewModel.AddressesViewModel.AddressViewModels;
                            var ExistingAddress = searchResults.Where(advm => advm.Address.Content == SearchText).FirstOrDefault();
                            if (ExistingAddress != null)
                            {
                                AddToRecipients(ExistingAddress);
                            }
                            else
                            {
                                // No known address matched, so a new Address with
                                // ContentType.Custom is built from the normalised text.
                                Address address = new Address();
                                address.Content = SearchText;
                                address.ContentType = ContentType.Custom;

                                AddressViewModel newAdress = new AddressViewModel(address);
                                AddToRecipients(newAdress);
                            }
                        }
                        else
                        {
                            // The value is already a recipient; AddToRecipients finds it in the
                            // list and reports it as already added.
                            AddressViewModel rec = SearchResult as AddressViewModel;
                            AddToRecipients(rec);
                        }
                    }
                    else
                    {
                        // Invalid input is reported and the box cleared.
                        MessageBox.Show("Number/Email is not a valid recipient!", "Message+", MessageBoxButton.OK);
                        txbAutoCompletedAddress.Text = "";
                    }
                }
            }
            txbAutoCompletedAddress.Text = String.Empty;
        }

        /// <summary>
        /// To add the address to the selected address collection
        /// </summary>
        /// <param name="addressViewModel"></param>
        private void AddToRecipients(AddressViewModel addressViewModel)
        {
            // Adds to the view model's Recipients only when DataContext is exactly
            // ComposeViewModel, which requires a non-null DataContext. The count cap is checked
            // before the duplicate test, so with 20 recipients even a duplicate gets the limit
            // message. Contains relies on AddressViewModel equality.
            if (DataContext.GetType() == typeof(ComposeViewModel))
            {
                if ((DataContext as ComposeViewModel).Recipients.Count >= 20)
                {
                    MessageBox.Show("Maximum Limit of Recipients exceeded. Only maximum of 20 Recipients can be added to a conversation.", "Message+", MessageBoxButton.OK);
                    txbAutoCompletedAddress.Text = String.Empty;
                    return;
                }
                if ((DataContext as ComposeViewModel).Recipients.Contains(addressViewModel))
                {
                    MessageBox.Show("Recipient '" + addressViewModel.Name + "' has already been added.", "Message+", MessageBoxButton.OK);
                    return;
                }
                (DataContext as ComposeViewModel).Recipients.Add(addressViewModel);
                // Adding the second recipient makes ShowJustMe reveal the Just Me option; the new
                // entry is then selected and scrolled into view.
                ShowJustMe();
                lstSelectedAddresses.SelectedItem = addressViewModel;
                lstSelectedAddresses.ScrollIntoView(addressViewModel);
            }
        }

        /// <summary>
        /// Return, Tab and Oem1 (the semicolon key on a US layout) commit the typed address and are
        /// marked handled, so Tab does not move focus and the semicolon is not typed. Backspace in
        /// an empty box removes the last recipient instead.
        /// </summary>
        private void txbAutoCompletedAddress_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab || e.Key == Key.Oem1)
            {
                HandleAutoCompletedAddress();
                e.Handled = true;
            }
            else if (e.Key == Key.Back && txbAutoCompletedAddress.Text == String.Empty && lstSelectedAddresses.Items.Count > 0 && DataContext.GetType() == typeof(ComposeViewModel))
            {
                ComposeViewModel vm = (DataContext as ComposeViewModel);
                // Removes Recipients[Count - 1]; the Items.Count > 0 test on the list guards this
                // index as long as the list shows Recipients.
                vm.Recipients.Remove(vm.Recipients[vm.Recipients.Count - 1]);
                ShowJustMe();
            }
        }

        /// <summary>
        /// Shows the Just Me option only when there are two or more recipients; with zero or one it
        /// is collapsed and IsJustMe is reset to false. The exact type check requires a non-null
        /// DataContext.
        /// </summary>
        public void ShowJustMe()
        {
            if (DataContext.GetType() == typeof(ComposeViewModel))
            {
                ComposeViewModel viewModel = DataContext as ComposeViewModel;
                if (viewModel != null)
                {
                    if (viewModel.Recipients.Count > 1)
                    {

                        viewModel.IsJustMeVisible = Visibility.Visible;
                        if (!viewModel.IsJustMe)
                        {
                            viewModel.IsJustMe = false;
                        }
                    }
                    else
                    {
                        viewModel.IsJustMeVisible = Visibility.Collapsed;
                        viewModel.IsJustMe = false;
                    }
                }
            }
        }

        /// <summary>
        /// While search text exists, every semicolon is removed from the box's text after each key
        /// release, so a semicolon typed or pasted in does not stay in the address.
        /// </summary>
        private void txbAutoCompletedAddress_KeyUp(object sender, KeyEventArgs e)
        {
            if (!string.IsNullOrEmpty(txbAutoCompletedAddress.SearchText))
                txbAutoCompletedAddress.Text = txbAutoCompletedAddress.Text.Replace(";", "");
        }

        /// <summary>
        /// Returns true and tells the user when the ComposeViewModel already holds seven or more
        /// attachments. A null DataContext, or one that is not exactly ComposeViewModel, counts as
        /// not full. Callers check this before opening a picker or accepting a drop.
        /// </summary>
        private bool IsMaxAttachmentsReached()
        {
            if (this.DataContext == null)
            {
                return false;
            }
            if (this.DataContext.GetType() == typeof(ComposeViewModel))
            {
                ComposeViewModel vm = (this.DataContext as ComposeViewModel);

                if (vm.SelectedAttachments.Count >= 7)
                {
                    MessageBox.Show("Maximum of seven attachments can be sent. There are " + vm.SelectedAttachments.Count + " attachments already attached in this MMS.", "Message+");
                    return true;
                }
            }
            return false;
        }

        private void btnAttachment_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Keyboard handling for the selected recipients list. Delete removes each selected
        /// recipient, selects the first one left and closes the change-address popup; Return opens
        /// that popup for the selection; any other key closes it.
        /// </summary>
        private void Contacts_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                ComposeViewModel composeViewModel = null;
                // The loop ends only because removing an item from Recipients also drops it from
                // SelectedItems, so it needs lstSelectedAddresses bound to that collection and a
                // ComposeViewModel DataContext.
                while (lstSelectedAddresses.SelectedItems.Count != 0)
                {
                    if (DataContext.GetType() == typeof(ComposeViewModel))
                    {
                        composeViewModel = (DataContext as ComposeViewModel);
                        composeViewModel.Recipients.Remove((AddressViewModel)lstSelectedAddresses.SelectedItem);
                        ShowJustMe();
                    }
                }
                if (composeViewModel != null && composeViewModel.Recipients.Count > 0)
                    lstSelectedAddresses.SelectedItem = composeViewModel.Recipients[0];

                popupChangeAddress.IsOpen = false;
            }
            else if (e.Key == Key.Return)
            {
                ShowDestinationType();
            }
            else
            {
                popupChangeAddress.IsOpen = false;
            }
        }

        /// <summary>
        /// Clicking the address column puts focus in the auto-complete box.
        /// </summary>
        private void ColumnDefinition_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            txbAutoCompletedAddress.Focus();
        }

        /// <summary>
        /// Toggles the emoji popup; Return in the message box also closes it.
        /// </summary>
        private void EmojiButtton_Click(object sender, RoutedEventArgs e)
        {
            EmojiPopup.IsOpen = !EmojiPopup.IsOpen;
        }

        /// <summary>
        /// Accepts media items, file lists and attachment view models as copy drops and shows a
        /// one-pixel border as the drop highlight; other data leaves Effects unchanged.
        /// </summary>
        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(typeof(MediaItem)) ||
                    e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(typeof(AttachmentViewModel)))
                {
                    e.Effects = DragDropEffects.Copy;
                    MainBorder.BorderThickness = new Thickness(1);
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Adds dropped content as attachments. Media items and attachment view models are first
        /// copied beside their source file under a timestamp name, with a non-resource thumbnail
        /// copied under thumb_ plus the same name, and then passed to AddAttachment. Dropped files
        /// go through Addfile one by one. Afterwards the attachment list is scrolled to its end on
        /// the dispatcher and the highlight is removed.
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // A full list refuses the whole drop; the check also shows the limit message.
                if (IsMaxAttachmentsReached())
                {
                    RevertDropEffect();
                    return;
                }
                if (e.Data.GetDataPresent(typeof(MediaItem)))
                {
                    MediaItem drop = (MediaItem)e.Data.GetData(typeof(MediaItem));
                    if (drop != null)
                    {
                        try
                        {

                            ComposeViewModel vm = (DataContext as ComposeViewModel);
                            // ddMMyyyy_HHmmssfff gives an 18-character name down to milliseconds,
                            // and the extension of the source FileName is then added.
                            // FileInfo.CopyTo without overwrite throws if that name already
                            // exists, and the inner catch logs it.
                            string FileName = String.Format("{0}", DateTime.Now.ToString("ddMMyyyy_HHmmssfff"));                          
                            string FullFileName = FileName + Path.GetExtension(drop.FileName);
                            FileInfo fileDetails = new FileInfo(drop.FilePath);
                            string thumpFilename = Path.Combine(fileDetails.DirectoryName, FullFileName);
                            string OriginalPath = thumpFilename;
                            fileDetails.CopyTo(thumpFilename);
                            // A thumbnail path starting with /WinWELNEFENClient;component refers
                            // to a resource packed in the client assembly rather than a file, so
                            // it is passed through unchanged instead of copied.
                            if (!drop.ThumbnailPath.StartsWith("/WinWELNEFENClient;component", StringComparison.OrdinalIgnoreCase))
                            {
                                FileInfo fileDetails_Thumb = new FileInfo(drop.ThumbnailPath);
                                var thumbFileName = Path.Combine(fileDetails_Thumb.DirectoryName, "thumb_" + FileName + Path.GetExtension(drop.ThumbnailPath));
                                fileDetails_Thumb.CopyTo(thumbFileName);
                            
                                vm.AddAttachment(FullFileName, OriginalPath, thumbFileName, drop.MediaType);
                            }
                            else
                            {                              
                                vm.AddAttachment(FullFileName, OriginalPath, drop.ThumbnailPath, drop.MediaType);
                            }
                        }
                        catch (Exception ex)
                        {
                            WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(string.Format("Error while drag and drop in compose view\n{0}", ex.ToString())));
                        }

                    }
                }
                else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    String[] files = (String[])e.Data.GetData(DataFormats.FileDrop);
                    ComposeViewModel vm = (DataContext as ComposeViewModel);
                    // Files whose media type is NONE are skipped. The limit is rechecked before
                    // each accepted file, so dropping ten images with four already attached adds
                    // three, then stops with the limit message.
                    foreach (string file in files)
                    {
                        AttachmentType type = SharedDataService.GetMediaType(file);
                        if (type != AttachmentType.NONE)
                        {
                            if (IsMaxAttachmentsReached())
                            {
                                break;
                            }
                            vm.Addfile(new FileInfo(file), type);
                        }
                    }
                }
                else if (e.Data.GetDataPresent(typeof(AttachmentViewModel)))
                {
                    AttachmentViewModel attdrop = (AttachmentViewModel)e.Data.GetData(typeof(AttachmentViewModel));
                    if (attdrop != null && attdrop.Attachment != null)
                    {
                        // An attachment without a file path is reloaded by Id through QueryManager
                        // and the view model's Attachment replaced, then the same copy steps as
                        // for a media item follow. Both the file path and the thumbnail path must
                        // be present, or nothing is added.
                        if (string.IsNullOrEmpty(attdrop.Attachment.FilePath))
                        {
                            Attachment attch = QueryManager.GetAttachmentById(attdrop.Attachment.Id);
                            attdrop.Attachment = attch;
                        }
                        if (!string.IsNullOrEmpty(attdrop.Attachment.FilePath) && !string.IsNullOrEmpty(attdrop.Attachment.ThumbnailPath))
                        {
                            ComposeViewModel vm = (DataContext as ComposeViewModel);
                            string FileName = String.Format("{0}", DateTime.Now.ToString("ddMMyyyy_HHmmssfff"));
                            string FullFileName = FileName + Path.GetExtension(attdrop.Attachment.FileName);
                            FileInfo fileDetails = new FileInfo(attdrop.Attachment.FilePath);

                            string filename = Path.Combine(fileDetails.DirectoryName, FullFileName);
                            string OriginalPath = filename;
                            fileDetails.CopyTo(filename);
                            if (!attdrop.Attachment.ThumbnailPath.StartsWith("/WinWELNEFENClient;component", StringComparison.OrdinalIgnoreCase))
                            {                                
                                FileInfo fileDetails_Thumb = new FileInfo(attdrop.Attachment.ThumbnailPath);
                                var thumbFilename = Path.Combine(fileDetails_Thumb.DirectoryName, "thumb_" + FileName + Path.GetExtension(attdrop.Attachment.ThumbnailPath));
                                fileDetails_Thumb.CopyTo(thumbFilename);
                                
                                vm.AddAttachment(FullFileName, OriginalPath, thumbFilename, attdrop.Attachment.MIMEType);
                            }
                            else
                            {
                                vm.AddAttachment(FullFileName, OriginalPath, attdrop.Attachment.ThumbnailPath, attdrop.Attachment.MIMEType);
                            }
                        }
                    }
                }
                // Queued at Input priority so the scroll runs after this drop handler has
                // returned.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    try
                    {
                        ScrollToLastAttachment();
                    }
                    catch (Exception ex)
                    {
                        WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + ex.StackTrace));
                    }
                }));
                RevertDropEffect();
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "Stacktrace:" + ex.StackTrace));
            }
        }

        /// <summary>
        /// Leaving the control without dropping removes the highlight border.
        /// </summary>
        private void UserControl_DragLeave(object sender, DragEventArgs e)
        {
            try
            {
                RevertDropEffect();
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Resets MainBorder's thickness to zero, undoing the change made in DragEnter.
        /// </summary>
        private void RevertDropEffect()
        {
            try
            {
                MainBorder.BorderThickness = new Thickness(0);

            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Marking the tunnelling DragOver as handled keeps the input control from running its own
        /// drag-over handling.
        /// </summary>
        private void InputControl_PreviewDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        #region Common

        /// <summary>
        /// Returns the scrollviewer within the specified element
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            // Depth-first, pre-order search of the visual tree: o itself is returned if it is a
            // ScrollViewer; otherwise children are searched in index order and the first match
            // wins. Returns null when there is none.
            if (o is ScrollViewer)
            { return o; }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Scroll the scroll bar to end
        /// </summary>
        private void ScrollToLastAttachment()
        {
            try
            {
                // Finds the attachment list's own ScrollViewer inside its template; scrolling to
                // the right end assumes the list lays items out horizontally, with the newest
                // last.
                ScrollViewer sv = (object)GetScrollViewer(lstAttachment) as ScrollViewer;

                if (sv != null)
                {
                    sv.ScrollToRightEnd();
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        #endregion Common

        /// <summary>
        /// Removes the recipient selected in the list; nothing happens if the view model or the
        /// selection is missing.
        /// </summary>
        private void RemoveRecipientMenu_Click(object sender, RoutedEventArgs e)
        {
            ComposeViewModel vm = DataContext as ComposeViewModel;
            AddressViewModel recipient = lstSelectedAddresses.SelectedItem as AddressViewModel;
            if (vm != null && recipient != null)
            {
                vm.Recipients.Remove(recipient);
                ShowJustMe();
            }
        }

        /// <summary>
        /// Adds FilterRecipients to the auto-complete box's ItemFilter predicate, which decides
        /// which suggestions stay in the dropdown.
        /// </summary>
        private void txbAutoCompletedAddress_TextChanged(object sender, RoutedEventArgs e)
        {
            txbAutoCompletedAddress.ItemFilter += FilterRecipients;
        }

        /// <summary>
        /// Keeps a suggestion when the trimmed, lowercased search text occurs anywhere in the
        /// address content or, failing that, in the name; for example, a search of " Ann" matches a
        /// contact named Joanna. Items that are not AddressViewModel are filtered out, as are items
        /// whose fields throw, such as a null Name; the error is logged.
        /// </summary>
        private bool FilterRecipients(string search, object value)
        {
            AddressViewModel recipient = value as AddressViewModel;
            bool returnValue = false;
            try
            {
                if (recipient != null)
                {
                    if (recipient.Address.Content.Trim().ToLower().Contains(search.Trim().ToLower()))
                    {
                        returnValue = true;
                    }
                    else if (recipient.Name.Trim().ToLower().Contains(search.Trim().ToLower()))
                    {
                        returnValue = true;
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString()));
            }
            return returnValue;
        }

        /// <summary>
        /// Moving keyboard focus into the message box commits whatever is typed in the address box,
        /// so a typed address is not lost when the user goes straight to writing.
        /// </summary>
        private void MessageEntryTextBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            HandleAutoCompletedAddress();
        }

        /// <summary>
        /// Opens a postcard editor window with a new PostCardViewModel, after the same enabled and
        /// attachment-limit checks as the other attachment buttons. The compose view model's
        /// attachments are disabled while the editor is open, and _postCardWindow_Closed turns them
        /// back on. The window is shown topmost and activated, and timer3 clears the topmost flag a
        /// second later. On error the attachment button is re-enabled and unchecked.
        /// </summary>
        private void btnPostcard_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (this.AttachmentButton.IsEnabled == false)
                {
                    return;
                }
                if (IsMaxAttachmentsReached())
                {
                    return;
                }
                _postCardWindowViewModel = new PostCardViewModel();
                _postCardWindowViewModel.CaptionVM.IsFromPostCard = true;
                _postCardWindowViewModel.Attached += new EventHandler(_postCardWindowViewModel_Attached);
                _postCardWindow = new PostCardEditorWindow();
                _postCardWindow.Closed += new EventHandler(_postCardWindow_Closed);
                _postCardWindow.DataContext = _postCardWindowViewModel;
                _postCardWindow.Show();
                (DataContext as ComposeViewModel).IsAttachmentEnabled = false;
               
                _postCardWindow.Topmost = true;
                _postCardWindow.BringIntoView();
                _postCardWindow.Activate();
                if (timer3 == null)
                {
                    timer3 = new DispatcherTimer();
                    // TimeSpan(0, 0, 0, 1) takes days, hours, minutes and seconds, giving one
                    // second.
                    timer3.Interval = new TimeSpan(0, 0, 0, 1);
                    timer3.Tick += new EventHandler(timer_Tick3);
                }
                timer3.Start();

            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
                this.AttachmentButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Stops the timer first so it fires once per Start, then drops Topmost if a postcard
        /// window is still referenced.
        /// </summary>
        void timer_Tick3(object sender, EventArgs e)
        {
            timer3.Stop();
            try
            {
                if (_postCardWindow != null)
                {
                    _postCardWindow.Topmost = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Re-enables attachments whenever the postcard window closes, including when the Attached
        /// handler closes it.
        /// </summary>
        void _postCardWindow_Closed(object sender, EventArgs e)
        {
            (DataContext as ComposeViewModel).IsAttachmentEnabled = true;
        }

        /// <summary>
        /// Handles the postcard editor's Attached event. A null sender, or any sender other than a
        /// PostCardViewModel, closes the window without adding anything; a PostCardViewModel sender
        /// has its FinalImagePath added as a Picture attachment first. Every branch closes the
        /// window, queues the scroll to the last attachment, focuses the message box and re-enables
        /// attachments.
        /// </summary>
        void _postCardWindowViewModel_Attached(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    _postCardWindowViewModel = null;
                    _postCardWindow.Close();
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                    {
                        try
                        {
                            ScrollToLastAttachment();
                        }
                        catch (Exception ex)
                        {
                            WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + ex.StackTrace));
                        }
                    }));
                    MessageEntryTextBox.Focus();
                    (DataContext as ComposeViewModel).IsAttachmentEnabled = true;
                    return;
                }
                // The test is on the exact type, so a subclass of PostCardViewModel is treated
                // like any other sender here.
                if (sender.GetType() != typeof(PostCardViewModel))
                {
                    _postCardWindowViewModel = null;
                    _postCardWindow.Close();
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                    {
                        try
                        {
                            ScrollToLastAttachment();
                        }
                        catch (Exception ex)
                        {
                            WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + ex.StackTrace));
                        }
                    }));
                    MessageEntryTextBox.Focus();
                    (DataContext as ComposeViewModel).IsAttachmentEnabled = true;
                    return;
                }
                PostCardViewModel vmpOSTCARD = (PostCardViewModel)sender;
                // FinalImagePath names the file that Addfile receives as a Picture attachment.
                FileInfo FInfo = new FileInfo(vmpOSTCARD.FinalImagePath);
                (DataContext as ComposeViewModel).Addfile(FInfo, AttachmentType.Picture);
                _postCardWindowViewModel = null;
                _postCardWindow.Close();
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    try
                    {
                        ScrollToLastAttachment();
                    }
                    catch (Exception ex)
                    {
                        WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + ex.StackTrace));
                    }
                }));
                MessageEntryTextBox.Focus();
                (DataContext as ComposeViewModel).IsAttachmentEnabled = true;
                // After a successful attach the window reference is cleared, so a later
                // timer_Tick3 finds null.
                _postCardWindow = null;
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
                this.AttachmentButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Lets the user pick one image and opens the image editor in Attach mode on it, instead of
        /// attaching the file directly; attachments are disabled on the view model here. A file
        /// that fails SharedDataService.IsImage is refused with a message.
        /// </summary>
        private void btnPicture_Add_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (this.AttachmentButton.IsEnabled == false)
                {
                    return;
                }
                if (IsMaxAttachmentsReached())
                {
                    return;
                }
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Multiselect = false;
                openFileDialog.Title = "Message+";
                openFileDialog.AddExtension = true;
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                openFileDialog.RestoreDirectory = true;

                // The two strings join into a WinForms filter made of description|patterns pairs:
                // All Supported Files first, then Image Files, each with the same extensions.
                string filterSupportive = "All Supported Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.jpe;*.tiff;*.tif;*.ico;";
                string filter = "|Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.jpe;*.tiff;*.tif;*.ico;";
                openFileDialog.Filter = filterSupportive + filter;
                openFileDialog.Multiselect = false;

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileInfo inputFile = new FileInfo(openFileDialog.FileName);
                    if (DataContext.GetType() == typeof(ComposeViewModel))
                    {
                        if (WinWELNEFENClient.Utilities.SharedDataService.IsImage(openFileDialog.FileName))
                        {
                            (DataContext as ComposeViewModel).ImgEditorVM = new WinWELNEFENClient.ViewModels.ImageEditorViewModel();
                            (DataContext as ComposeViewModel).ImgEditorVM.OriginalPath = openFileDialog.FileName;
                            (DataContext as ComposeViewModel).ImgEditorVM.ImageEditorAction = ImageEditorAction.None;
                            (DataContext as ComposeViewModel).ImgEditorVM.ImgEditorMode = ImageEditorMode.Attach;
                            (DataContext as ComposeViewModel).ShowImageEditorWindow();
                            (DataContext as ComposeViewModel).IsAttachmentEnabled = false;
                        }
                        else
                        {
                            MessageBox.Show("Selected file is not a valid Image.", "Message+");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
                this.AttachmentButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Re-enables attachments when the image editor window closes.
        /// </summary>
        void _imageWindow_Closed(object sender, EventArgs e)
        {
            (DataContext as ComposeViewModel).IsAttachmentEnabled = true;
        }

        /// <summary>
        /// Picks one audio file, starting in the Music folder, and checks it with
        /// SharedDataService.IsAudio. A passing file is added through Addfile as Audio, the scroll
        /// to the last attachment is queued and the message box focused; otherwise a message is
        /// shown. Any error is logged and the attachment button re-enabled and unchecked.
        /// </summary>
        private void btnAudio_Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.AttachmentButton.IsEnabled == false)
                {
                    return;
                }
                if (IsMaxAttachmentsReached())
                {
                    return;
                }
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Multiselect = false;
                openFileDialog.Title = "Message+";
                openFileDialog.AddExtension = true;
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                openFileDialog.RestoreDirectory = true;

                string filterSupportive = "All Supported Files|*.mp3;*.aif;*.aiff;*.aifc;*.wav";
                string filter = "|Audio Files|*.mp3;*.aif;*.aiff;*.aifc;*.wav";
                openFileDialog.Filter = filterSupportive + filter;
                openFileDialog.Multiselect = false;

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileInfo InputFile = new FileInfo(openFileDialog.FileName);

                    if (InputFile != null)
                    {
                        if (WinWELNEFENClient.Utilities.SharedDataService.IsAudio(openFileDialog.FileName))
                        {
                            (DataContext as ComposeViewModel).Addfile(InputFile, WinWELNEFENDataLibrary.Enums.AttachmentType.Audio);
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                            {
                                try
                                {
                                    ScrollToLastAttachment();
                                }
                                catch (Exception ex)
                                {
                                    WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + ex.StackTrace));
                                }
                            }));
                            MessageEntryTextBox.Focus();
                        }
                        else
                        {
                            MessageBox.Show("Selected is not a valid audio file.", "Message+");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
                this.AttachmentButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Picks one vCard file and adds it as a vCard attachment. Only an extension of exactly
        /// .vcf or .VCF is accepted, so a mixed-case name such as card.Vcf is refused; on refusal,
        /// attachments are re-enabled on the view model.
        /// </summary>
        private void btnContact_Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.AttachmentButton.IsEnabled == false)
                {
                    return;
                }
                if (IsMaxAttachmentsReached())
                {
                    return;
                }
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Multiselect = false;
                openFileDialog.Title = "Message+";
                openFileDialog.AddExtension = true;

                string filterSupportive = "All Supported Files|*.vcf;";
                string filter = "|V Cards|*.vcf;";
                openFileDialog.Filter = filterSupportive + filter;
                openFileDialog.Multiselect = false;

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileInfo InputFile = new FileInfo(openFileDialog.FileName);

                    if (InputFile != null)
                    {
                        if (InputFile.Extension.Equals(".vcf") || InputFile.Extension.Equals(".VCF"))
                        {
                            (DataContext as ComposeViewModel).Addfile(InputFile, WinWELNEFENDataLibrary.Enums.AttachmentType.vCard);
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                            {
                                try
                                {
                                    ScrollToLastAttachment();
                                }
                                catch (Exception ex)
                                {
                                    WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + ex.StackTrace));
                                }
                            }));
                            MessageEntryTextBox.Focus();
                        }
                        else
                        {
                            MessageBox.Show("Selected file is not a valid vcard.", "Message+");
                            (DataContext as ComposeViewModel).IsAttachmentEnabled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
                this.AttachmentButton.IsChecked = false;
            }
        }


        /// <summary>
        /// Same flow as the audio button, for video: it starts in the Videos folder, validates with
        /// SharedDataService.IsVideo and adds the file as Video.
        /// </summary>
        private void btnVideo_Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.AttachmentButton.IsEnabled == false)
                {
                    return;
                }
                if (IsMaxAttachmentsReached())
                {
                    return;
                }
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Multiselect = false;
                openFileDialog.Title = "Message+";
                openFileDialog.AddExtension = true;

                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                openFileDialog.RestoreDirectory = true;

                string filterSupportive = "All Supported Files|*.avi;*.mpeg;*.mp4;*.movie;*.mp2;*.mpa;*.mpg;*.qt;*.mov;*.3gp;*.3gpp;*.3gpp2;*.3g2;";
                string filter = "|Video Files|*.avi;*.mpeg;*.mp4;*.movie;*.mp2;*.mpa;*.mpg;*.qt;*.mov;*.3gp;*.3gpp;*.3gpp2;*.3g2;";
                openFileDialog.Filter = filterSupportive + filter;
                openFileDialog.Multiselect = false;

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileInfo InputFile = new FileInfo(openFileDialog.FileName);

                    if (InputFile != null)
                    {
                        if (WinWELNEFENClient.Utilities.SharedDataService.IsVideo(openFileDialog.FileName))
                        {
                            (DataContext as ComposeViewModel).Addfile(InputFile, WinWELNEFENDataLibrary.Enums.AttachmentType.Video);
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                            {
                                try
                                {
                                    ScrollToLastAttachment();
                                }
                                catch (Exception ex)
                                {
                                    WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + ex.StackTrace));
                                }
                            }));
                            MessageEntryTextBox.Focus();
                        }
                        else
                        {
                            MessageBox.Show("Selected is not a valid video file.", "Message+");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString() + ex.StackTrace));
                this.AttachmentButton.IsEnabled = true;
                this.AttachmentButton.IsChecked = false;
            }
        }

        /// <summary>
        /// The attachment options grid and the button tooltip follow the view model's
        /// IsAttachmentChecked rather than the event itself; without a ComposeViewModel, checking
        /// just shows the options.
        /// </summary>
        private void AttachmentButton_Checked(object sender, RoutedEventArgs e)
        {

            if ((this.DataContext as ComposeViewModel) == null)
            {
                this.grdAttachmentOptions.Visibility = System.Windows.Visibility.Visible;
                this.AttachmentButton.ToolTip = "Close Attachment";
                return;
            }

            if ((this.DataContext as ComposeViewModel).IsAttachmentChecked == true)
            {
                this.grdAttachmentOptions.Visibility = System.Windows.Visibility.Visible;
                this.AttachmentButton.ToolTip = "Close Attachment";
            }
            else
            {
                this.grdAttachmentOptions.Visibility = System.Windows.Visibility.Collapsed;
                this.AttachmentButton.ToolTip = "Add Attachment";
            }
        }

        /// <summary>
        /// Mirror of the Checked handler: with a ComposeViewModel the state again comes from
        /// IsAttachmentChecked, so the options stay visible after an uncheck if that flag is still
        /// true; without one, the options are hidden.
        /// </summary>
        private void AttachmentButton_Unchecked(object sender, RoutedEventArgs e)
        {

            if ((this.DataContext as ComposeViewModel) == null)
            {
                this.grdAttachmentOptions.Visibility = System.Windows.Visibility.Collapsed;
                this.AttachmentButton.ToolTip = "Add Attachment";
                return;
            }

            if ((this.DataContext as ComposeViewModel).IsAttachmentChecked == true)
            {
                this.grdAttachmentOptions.Visibility = System.Windows.Visibility.Visible;
                this.AttachmentButton.ToolTip = "Close Attachment";
            }
            else
            {
                this.grdAttachmentOptions.Visibility = System.Windows.Visibility.Collapsed;
                this.AttachmentButton.ToolTip = "Add Attachment";
            }
        }

        /// <summary>
        /// Adds a suggestion clicked in the dropdown when the event's OriginalSource is exactly an
        /// AddressViewModel; any other source is ignored and errors are swallowed. The box is then
        /// cleared, the event marked handled and focus returned to the box for the next address.
        /// </summary>
        private void txbAutoCompletedAddress_ItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (e.OriginalSource != null && e.OriginalSource.GetType() == typeof(AddressViewModel))
                {
                    AddressViewModel addViewModel = (AddressViewModel)e.OriginalSource;
                    if (addViewModel != null)
                    {
                        AddToRecipients(addViewModel);
                    }
                }
            }
            catch (Exception)
            {
            }
            txbAutoCompletedAddress.Text = string.Empty;
            e.Handled = true;
            txbAutoCompletedAddress.Focus();
        }

        /// <summary>
        /// Runs as each recipient ListBoxItem loads and attaches HandleRecipientClick through
        /// AttachedEvents, so clicking a recipient can open the change-address popup.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AttachedEvents.AddClickHandler(sender as ListBoxItem, HandleRecipientClick);
        }

        /// <summary>
        /// Opens the change-address popup only when the selected recipient has a ContactViewModel
        /// with at least one associated address; otherwise nothing changes. Errors are logged.
        /// </summary>
        private void ShowDestinationType()
        {
            try
            {
                if (lstSelectedAddresses.SelectedItem != null)
                {
                    AddressViewModel selectedRecipient = (AddressViewModel)lstSelectedAddresses.SelectedItem;
                    if (selectedRecipient != null && selectedRecipient.ContactViewModel != null && selectedRecipient.ContactViewModel.AssociatedAddresses.Count > 0)
                    {
                        popupChangeAddress.IsOpen = true;
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString() + ex.StackTrace));
            }

        }

        /// <summary>
        /// Swaps the selected recipient for the address chosen in lstAdds, and choosing the same
        /// address just closes the popup. Otherwise the old recipient is removed before
        /// AddToRecipients runs, so a swap at the 20-recipient cap still succeeds. If the chosen
        /// address is already another recipient, the old one is still removed and the duplicate
        /// message is shown. The popup then closes and focus goes to lstAdds.
        /// </summary>
        private void ChangeDestinationType()
        {
            if (DataContext == null)
            {
                return;
            }
            try
            {
                if (lstAdds.SelectedItem != null)
                {
                    AddressViewModel selectedContact = (AddressViewModel)lstAdds.SelectedItem;
                    if (selectedContact != null && DataContext.GetType() == typeof(ComposeViewModel))
                    {
                        AddressViewModel selectecRecipient = (AddressViewModel)lstSelectedAddresses.SelectedItem;
                        if (selectecRecipient != null)
                        {
                            if(selectecRecipient.Equals(selectedContact))
                            {popupChangeAddress.IsOpen = false;
                            return;
                            }
                            if ((DataContext as ComposeViewModel).Recipients.Contains(selectecRecipient))
                            {
                                (DataContext as ComposeViewModel).Recipients.Remove(selectecRecipient);
                            }
                            AddToRecipients(selectedContact);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString() + ex.StackTrace));
            }
            popupChangeAddress.IsOpen = false;
            lstAdds.Focus();
            Keyboard.Focus(lstAdds);
        }

        private void HandleRecipientClick(object sender, RoutedEventArgs e)
        {
            ShowDestinationType();
        }


        /// <summary>
        /// Attaches HandleChangeDestinationTypeClick to each address item in the popup list as it
        /// loads.
        /// </summary>
        private void OnChangeDestinationTypeLoaded(object sender, RoutedEventArgs e)
        {
            AttachedEvents.AddClickHandler(sender as ListBoxItem, HandleChangeDestinationTypeClick);
        }


        private void HandleChangeDestinationTypeClick(object sender, RoutedEventArgs e)
        {
            ChangeDestinationType();
        }

        /// <summary>
        /// Return in the popup list applies the highlighted address, the keyboard counterpart of
        /// clicking it.
        /// </summary>
        private void lstAdds_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ChangeDestinationType();
            }
        }

    }
}
