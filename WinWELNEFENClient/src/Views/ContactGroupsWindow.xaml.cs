/*
 * Switches a contacts window between a list of contacts and groups and a group-creation form,
 * acting on Command property changes raised by its view models rather than on button clicks. The
 * constructor binds both child controls and subscribes to the list view model and the window view
 * model. The creation view model is subscribed only when a NewGroup command opens the form. Saving
 * or cancelling a group clears the form and returns to the list, and a save also rebuilds the list
 * view model from scratch. Contact editing and composing go to the main view model from
 * SharedDataService, and on unload the window's dependency-property value array is reset through
 * reflection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.Utilities;
using System.Reflection;
using WinWELNEFENClient.ViewModels;
using System.Windows.Input;
using System.ComponentModel;
using WinWELNEFENClient.Views;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for ContactGroupsWindow.xaml
    /// </summary>
    public partial class ContactGroupsWindow : Window
    {
        /// <summary>
        /// Window-level view model that holds both the list view model and the group creation view
        /// model; every handler reads its current children through it, so a child replaced here is
        /// seen by later events.
        /// </summary>
        ContactGroupsWindowViewModel contactGroupsWindowViewModel = null;
        /// <summary>
        /// Cache for the getter of the non-public EffectiveValueEntry.Value property, filled by
        /// EffectiveValueEntryValueGetMethod on first read.
        /// </summary>
        MethodInfo effectiveValueEntryValueGetMethod = null;
        /// <summary>
        /// Cache for the getter of the non-public DependencyObject.EffectiveValues property, filled
        /// on first read and used by the unload handler.
        /// </summary>
        MethodInfo effectiveValuesGetMethod = null;

        public ContactGroupsWindow(ContactGroupsWindowViewModel mainContactGroupsWindowViewModel)
        {
            // InitializeComponent must run first so that the named child controls exist before
            // their DataContext and ItemsSource are set below.
            InitializeComponent();
             contactGroupsWindowViewModel = mainContactGroupsWindowViewModel;
            // Command changes on the list view model open the creation form or the contact editor;
            // ReloadContactGroupsView repeats this subscription for each replacement list view
            // model.
            contactGroupsWindowViewModel.ContactGroupsViewModel.PropertyChanged+=new PropertyChangedEventHandler(ContactGroupsViewModel_PropertyChanged);
            contactGroupsWindowViewModel.PropertyChanged += new PropertyChangedEventHandler(ContactGroupsWindowViewModel_PropertyChanged);
            // Each child control gets its own view model, so bindings in one form never see the
            // other form's properties.
            this.ctrlContactGroupsView.DataContext = contactGroupsWindowViewModel.ContactGroupsViewModel;
            this.ctrlContactGroupsCreationView.DataContext = contactGroupsWindowViewModel.GroupCreationViewModel;
            // ItemsSource is set directly on the inner list instead of through a binding, which is
            // why ReloadContactGroupsView must reassign it after swapping the view model.
            this.ctrlContactGroupsView.listViewGroups.ItemsSource = contactGroupsWindowViewModel.ContactGroupsViewModel.ContactGroupsView;

            this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
        }


        /// <summary>
        /// On unload, resets every entry of this window's effective-value array. For an array of
        /// structs, Array.SetValue with null stores the element type's default value. Any failure,
        /// including a missing internal property, is swallowed, so unloading is never interrupted.
        /// </summary>
        void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Use reflection to clear the EffectiveValueEntry[] array of all dependency properties.
                Array effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                // A null result is turned into an exception so it ends in the catch below like any
                // other reflection failure.
                if (effectiveValues == null)
                    throw new InvalidOperationException();
                for (int i = 0; i < effectiveValues.Length; i++)
                    effectiveValues.SetValue(null, i);
            }
            catch(Exception exc)
            {
                // It's possible that .NET will break this. For cleanliness we ignore it.
            }
        }

        /// <summary>
        /// Looks up the getter of the internal EffectiveValueEntry.Value property once and returns
        /// the cached MethodInfo afterwards. Each lookup step that finds nothing throws
        /// InvalidOperationException and leaves the field null, so the next read tries again.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                // Only the first successful read pays for the lookup: the query below scans every
                // type of every loaded assembly and keeps the first one whose simple name is
                // EffectiveValueEntry, without checking its namespace.
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Get the type of the internal EffectiveValueEntry struct

                    Type entryType = (from domainAssembly in AppDomain.CurrentDomain.GetAssemblies()
                                      from assemblyType in domainAssembly.GetTypes()
                                      where assemblyType.Name == "EffectiveValueEntry"
                                      select assemblyType).FirstOrDefault();

                    if (entryType == null)
                            throw new InvalidOperationException();
                    // Get the EffectiveValueEntry.Value property

                    PropertyInfo valueProperty = entryType.GetProperty("Value", BindingFlags.NonPublic |
                                                                                BindingFlags.Instance |
                                                                                BindingFlags.DeclaredOnly);
                    // Get the EffectiveValueEntry.Value property "get" method

                    if (valueProperty == null)
                            throw new InvalidOperationException();
                    // Passing true lets GetGetMethod return a non-public accessor; with false it
                    // would return null here and reach the throw below.
                    effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                            throw new InvalidOperationException();
                }

                return effectiveValueEntryValueGetMethod;
            }
        } // EffectiveValueEntryValueGetMethod


        /// <summary>
        /// Looks up the getter of DependencyObject's non-public EffectiveValues property once and
        /// caches it. DeclaredOnly works because the property is searched on DependencyObject
        /// itself, and the getter can be invoked on this window because Window derives from
        /// DependencyObject.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    // Get the DependencyObject.EffectiveValues property

                    Type doType = typeof(DependencyObject);

                    PropertyInfo effectiveValues = doType.GetProperty("EffectiveValues", BindingFlags.NonPublic |
                                                                                         BindingFlags.Instance |
                                                                                         BindingFlags.DeclaredOnly);
                    // Get the DependencyObject.EffectiveValues property "get" method

                    if (effectiveValues == null)
                            throw new InvalidOperationException();
                    // Passing true is required because the accessor is non-public.
                    effectiveValuesGetMethod = effectiveValues.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                            throw new InvalidOperationException();
                }

                return effectiveValuesGetMethod;
            }
        } // EffectiveValuesGetMethod
                 


        /// <summary>
        /// Acts only on the list view model's Command property: NewGroup shows the creation form,
        /// EditContact opens the editor for the selected contact, and NewContact opens it for a
        /// blank Contact. Other property names and commands are ignored, and any exception is
        /// logged instead of reaching the code that set the command.
        /// </summary>
        void ContactGroupsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.PropertyName))
                {
                    switch (e.PropertyName)
                    {
                        case "Command":
                            // The creation form's handler is attached here, when the form is
                            // opened, not in the constructor; DataContext is set again so the form
                            // binds to whatever GroupCreationViewModel the window view model holds
                            // now.
                            if (contactGroupsWindowViewModel.ContactGroupsViewModel.Command == ContactGroupsViewModelCommands.NewGroup)
                            {
                                ShowCreateGroupView();
                                this.ctrlContactGroupsCreationView.DataContext = contactGroupsWindowViewModel.GroupCreationViewModel;
                                contactGroupsWindowViewModel.GroupCreationViewModel.PropertyChanged += new PropertyChangedEventHandler(GroupCreationViewModel_PropertyChanged);
                            }
                            else if (contactGroupsWindowViewModel.ContactGroupsViewModel.Command == ContactGroupsViewModelCommands.EditContact)
                            {
                                // EditContact with nothing selected does nothing.
                                if (contactGroupsWindowViewModel.ContactGroupsViewModel.SelectedContact!= null)
                                {
                                    Contact editSelectedContact = contactGroupsWindowViewModel.ContactGroupsViewModel.SelectedContact.Contact;
                                    ShowContactView(contactGroupsWindowViewModel.ContactGroupsViewModel.SelectedContact);
                                }
                            }
                            else if (contactGroupsWindowViewModel.ContactGroupsViewModel.Command == ContactGroupsViewModelCommands.NewContact)
                            {
                                // A new ContactViewModel around an empty Contact takes the same
                                // save-and-reload path as an edited one.
                                ShowContactView(new ContactViewModel(new Contact()));
                            }
                            break;
                        
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception message and stack trace are joined into one log entry.
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry( exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        /// <summary>
        /// Compose to the selected contact or group, or to the group just saved.
        /// </summary>
        void ContactGroupsWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only Command changes are acted on; any other property of the window view model
                // returns at once.
                if (e.PropertyName != "Command")
                    return;
                ContactGroupsViewModel groups = contactGroupsWindowViewModel.ContactGroupsViewModel;
                // SaveComposeView composes to the creation form's Members. ComposeView composes to
                // a selected group's members, or to a selected contact's default address. For a
                // contact, that address is wrapped in a one-item sequence and filtered, so a
                // contact with no default address yields an empty sequence rather than a null
                // entry. Any other command or selection type does nothing.
                if (contactGroupsWindowViewModel.Command == ContactGroupsWindowViewModelCommands.SaveComposeView)
                    SharedDataService.GetWELNEFENMainViewModel().ShowComposeView(contactGroupsWindowViewModel.GroupCreationViewModel.Members);
                else if (contactGroupsWindowViewModel.Command == ContactGroupsWindowViewModelCommands.ComposeView && groups.SelectedContactGroup is ContactGroupViewModel)
                    SharedDataService.GetWELNEFENMainViewModel().ShowComposeView(((ContactGroupViewModel)groups.SelectedContactGroup).GroupMembers);
                else if (contactGroupsWindowViewModel.Command == ContactGroupsWindowViewModelCommands.ComposeView && groups.SelectedContactGroup is ContactViewModel)
                    SharedDataService.GetWELNEFENMainViewModel().ShowComposeView(new[] { ((ContactViewModel)groups.SelectedContactGroup).GetDefaultAddressVM() }.Where(address => address != null));
            }
            catch (Exception exception)
            {
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        /// <summary>
        /// Opens the contact editor; the list is rebuilt after the save has put the contact in
        /// the shared list (queued at the same priority).
        /// </summary>
        private void ShowContactView(ContactViewModel contactViewModel)
        {
            // The contact view model goes to the main view model first; only then is the list
            // rebuild queued.
            SharedDataService.GetWELNEFENMainViewModel().SaveToContact(contactViewModel);
            // Background priority runs ReloadContactGroupsView after this handler returns and
            // after any higher-priority queued work, so the list is not rebuilt inside the Command
            // change that triggered it.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(ReloadContactGroupsView));
        }

        /// <summary>
        /// Handles the group creation events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void GroupCreationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.PropertyName))
                {
                
                    // GroupName changes enable adding members; Command changes dispatch the add,
                    // cancel and two save commands.
                    switch (e.PropertyName)
                    {
                        case "GroupName":
                            // Typing a name enables the add-member controls; clearing the name
                            // again leaves them enabled, because only ResetGroupCreationUIElement
                            // disables them.
                            if (!string.IsNullOrEmpty(contactGroupsWindowViewModel.GroupCreationViewModel.GroupName))
                            {
                                this.ctrlContactGroupsCreationView.btnAddMember.IsEnabled = true;
                                this.ctrlContactGroupsCreationView.addMemberPanel.IsEnabled = true;
                            }                            
                            break;

                        case "Command":
                            if (contactGroupsWindowViewModel.GroupCreationViewModel.Command == GroupCreationViewModelCommands.addMember)
                            {
                                // addMember runs before EnableSaveButtons so that the save check
                                // sees the member count including the new member.
                                addMember();
                                EnableSaveButtons();
                            }
                            else if (contactGroupsWindowViewModel.GroupCreationViewModel.Command == GroupCreationViewModelCommands.cancelGroupCreation)
                            {
                                // Cancel resets the buttons, clears the form data and returns to
                                // the list without rebuilding it.
                                ResetGroupCreationUIElement();
                                ClearData();
                                ShowContactGroupView();
                            }
                            else if (contactGroupsWindowViewModel.GroupCreationViewModel.Command == GroupCreationViewModelCommands.saveGroup)
                            {
                                // save the group
                                ResetGroupCreationUIElement();
                                ClearData();
                                ShowContactGroupView();
                                // Save follows the same steps as cancel and then rebuilds the list
                                // view model, so the new group shows up in the list.
                                ReloadContactGroupsView();
                            }
                            else if (contactGroupsWindowViewModel.GroupCreationViewModel.Command == GroupCreationViewModelCommands.saveGroupCompose)
                            {
                                // save the group
                                ResetGroupCreationUIElement();
                                // This branch takes the same steps as saveGroup; this window
                                // composes to the form's members only in
                                // ContactGroupsWindowViewModel_PropertyChanged, on
                                // SaveComposeView.
                                ClearData();
                                ShowContactGroupView();
                                ReloadContactGroupsView();
                            }
                            break;
                    }
                    

                }
            }
            catch (Exception exception)
            {
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry( exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        #region ShowViews

        /// <summary>
        /// Hides the view of all the group and contact and shows the group creation 
        /// view.
        /// </summary>
        private void ShowCreateGroupView()
        {
            // hide the contact group view 
            this.ctrlContactGroupsCreationView.Visibility = Visibility.Visible;
            // The two controls share the window: one is made visible and the other is collapsed,
            // so the collapsed one takes up no space.
            this.ctrlContactGroupsView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hides the view of all the group and contact and the group creation 
        /// view.
        /// </summary>
        private void ShowCreateContactView()
        {
            // hide the contact group view 
            this.ctrlContactGroupsView.Visibility = Visibility.Collapsed;
            this.ctrlContactGroupsCreationView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds the list by creating a fresh ContactGroupsViewModel, so its contents are
        /// reloaded by that constructor rather than changed in place.
        /// </summary>
        private void ReloadContactGroupsView()
        {
            try
            {
                contactGroupsWindowViewModel.ContactGroupsViewModel = new ContactGroupsViewModel();
            
                // The old subscription belongs to the replaced instance, so the new one needs its
                // own; without it, Command changes from the rebuilt list would go unheard.
                contactGroupsWindowViewModel.ContactGroupsViewModel.PropertyChanged += new PropertyChangedEventHandler(ContactGroupsViewModel_PropertyChanged);
                this.ctrlContactGroupsView.DataContext = contactGroupsWindowViewModel.ContactGroupsViewModel;
                // Because ItemsSource is set directly, changing DataContext alone would leave the
                // list showing the old collection.
                this.ctrlContactGroupsView.listViewGroups.ItemsSource = contactGroupsWindowViewModel.ContactGroupsViewModel.ContactGroupsView;
            }
            catch (Exception exception)
            {
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry( exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }
        #endregion

      


        

    #region PER INSTANCE WINDOW FUNCTIONS ( MINIMIZE CLOSE)

        ///// <summary>
        ///// Minimized the window to the taskbar.
        ///// </summary>
        ///// <param name="sender"></param>
        ///// <param name="e"></param>
        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                #region BUSINESS_LOGIC
                this.WindowState = WindowState.Minimized;
                #endregion
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception, "Error occured while Minimizing the Window", ExceptionPriority.Low);
            }
        }

        /// <summary>
        /// Handles the close button click event for the main windows.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            #region BUSINESS LOGIC
            this.Close();
            #endregion
        }

        /// <summary>
        /// Handles the mouse down event for the main window. When the user presses the left mouse button,
        /// the main window is moved to new position.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left button is down, so
                // this check guards it.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                    // Marking the event handled stops it from bubbling further once the drag
                    // finishes.
                    e.Handled = true;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception, "Error occured while dragginng the Window", ExceptionPriority.Low);
            }

        }
        #endregion

        /// <summary>
        /// Adds the trimmed search text as a group member. It is refused if a current member
        /// matches it by address content or trimmed name. Otherwise it is looked up among the known
        /// addresses, and failing that it is accepted as a new address if it is a valid mobile
        /// number or email. Empty text or the placeholder adds nothing, and in every case the
        /// search box returns to its placeholder state.
        /// </summary>
        private void addMember()
        {
            try
            {
                // Emptiness is tested after trimming, but the placeholder is compared untrimmed;
                // for example, text of only spaces is skipped as empty.
                if (!string.IsNullOrEmpty(this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text.Trim()) && !this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text.Equals("Search Contacts"))
                {

                    // A match on either address content or name counts as a duplicate, so typing a
                    // member's display name is caught as well as typing their number.
                    AddressViewModel existingMember = contactGroupsWindowViewModel.GroupCreationViewModel.Members.Where(advm => advm.Address.Content == this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text.Trim() ||  advm.Name.Trim() == this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text.Trim()).FirstOrDefault();
                    if (existingMember != null)
                    {
                        MessageBox.Show(existingMember.Name + " has been already added to group members.", "Message+");
                    }
                    else
                    {
                        // Known addresses are matched the same way; if several share a name,
                        // FirstOrDefault takes the first.
                        AddressViewModel contact = contactGroupsWindowViewModel.GroupCreationViewModel.Addresses.AddressViewModels.Where(advm => advm.Address.Content == this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text.Trim() ||  advm.Name.Trim() == this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text.Trim()).FirstOrDefault();

                        if (contact != null)
                            AddToGroupMembers(contact);
                        else if (CommonUtility.IsValidMobileNumber(this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text.Trim()) || CommonUtility.IsValidEmail(this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text.Trim()))
                        {
                            // Text that matches no known address becomes a bare Address with only
                            // Content set.
                            Address address = new Address() { Content = this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text.Trim() };
                            AddressViewModel addressViewModel = new ViewModels.AddressViewModel(address);
                            AddToGroupMembers(addressViewModel);
                        }
                        else
                        {
                            MessageBox.Show("Number/Email is not a valid recipient!", "Message+", MessageBoxButton.OK);
                        }
                    }
                }

                // Puts the search box back to its placeholder look: the text, the search icon's
                // width and visibility, and the hidden clear-text button.
                this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text = null;
                this.ctrlContactGroupsCreationView.SearchIcon.Width = 20;
                this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text = "Search Contacts";
                this.ctrlContactGroupsCreationView.btnRomveText.Visibility = Visibility.Collapsed;
                this.ctrlContactGroupsCreationView.SearchIcon.Visibility = Visibility.Visible;
            }
            catch (Exception exception)
            {
        Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(exception.Message.ToString())); 
            }
        }

        /// <summary>
        /// Applies the member limit and the duplicate rule. With 20 members already present any add
        /// is refused, so a group with 19 members can grow to exactly 20. Duplicates are tested
        /// with Members.Contains, which relies on AddressViewModel equality rather than the text
        /// match in addMember.
        /// </summary>
        private void AddToGroupMembers(AddressViewModel addressViewModel)
        {
            try
            {
                if (contactGroupsWindowViewModel.GroupCreationViewModel.Members.Count >= 20)
                {
                    MessageBox.Show("Only 20 group members are allowed, cannot add more", "Message+", MessageBoxButton.OK);
                    return;
                }
                if (!contactGroupsWindowViewModel.GroupCreationViewModel.Members.Contains(addressViewModel))
                {
                    contactGroupsWindowViewModel.GroupCreationViewModel.Members.Add(addressViewModel);
                    // Selecting the new item and scrolling to it makes it visible in the members
                    // list.
                    this.ctrlContactGroupsCreationView.lstSelectedAddresses.SelectedItem = addressViewModel;
                    this.ctrlContactGroupsCreationView.lstSelectedAddresses.ScrollIntoView(addressViewModel);
                }
                else
                {
                    MessageBox.Show("Group Member '" + addressViewModel.Name + "' has already been added.", "Message+", MessageBoxButton.OK);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception, "Error occured while Adding Group Members", ExceptionPriority.Low);
            }
        }


        private void ShowContactGroupView()
        {
            // hide the contact group creation view 
            this.ctrlContactGroupsCreationView.Visibility = Visibility.Collapsed;
            this.ctrlContactGroupsView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns the creation form to its starting state: both save buttons, the add-member
        /// button and its panel are disabled, and Cancel becomes the default button, so Enter
        /// triggers it.
        /// </summary>
        private void ResetGroupCreationUIElement()
        {
            try
            {
                this.ctrlContactGroupsCreationView.btnSave.IsEnabled = false;
                this.ctrlContactGroupsCreationView.btnSaveCompose.IsEnabled = false;
                this.ctrlContactGroupsCreationView.btnAddMember.IsEnabled = false;
                this.ctrlContactGroupsCreationView.addMemberPanel.IsEnabled = false;
                this.ctrlContactGroupsCreationView.btnCancel.IsDefault = true;
            }
            catch (Exception exception)
            {
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        private void ClearData()
        {
            try
            {
                // Clears the group, name, members, picture path and typed address so the next
                // group starts from an empty form and is stored as a new group.
                contactGroupsWindowViewModel.GroupCreationViewModel.ContactGroup = null;
                this.ctrlContactGroupsCreationView.tbGroupName.Text = null;
                contactGroupsWindowViewModel.GroupCreationViewModel.Members = null;
                this.contactGroupsWindowViewModel.GroupCreationViewModel.GroupPicturePath = null;
                this.ctrlContactGroupsCreationView.txbAutoCompletedAddress.Text = null;
            }
            catch (Exception exception)
            {
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        private void EnableSaveButtons()
        {
            try
            {
                // Saving needs at least two members. With one member, Count > 1 is false and the
                // save buttons stay as they were; this method only ever enables them.
                if (contactGroupsWindowViewModel.GroupCreationViewModel.Members.Count > 1)
                {
                    this.ctrlContactGroupsCreationView.btnSave.IsEnabled = true;
                    this.ctrlContactGroupsCreationView.btnSaveCompose.IsEnabled = true;
                }
            }
            catch (Exception exception)
            {
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        #region Events

        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Forwards to MinimizeWindow and logs anything that escapes it.
                this.MinimizeWindow(sender, e);
            }
            catch (Exception exception)
            {
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry( exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Forwards to CloseButton_Click and logs anything that escapes it.
                CloseButton_Click(sender, e);
            }
            catch (Exception exception)
            {
                Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(exception.Message + "StackTrace :  " + exception.StackTrace));
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Any maximize is undone by setting the state back to Normal, so the window never
            // stays maximized; Topmost is raised for the change and then cleared.
            if (this.WindowState == WindowState.Maximized)
            {
                this.Topmost = true;
                this.WindowState = System.Windows.WindowState.Normal;
                this.Topmost = false;
            }
        }
        #endregion
    }
}
