namespace WinWELNEFENClient.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using WinWELNEFENCommon.Utilities;
    using WinWELNEFENClient.ViewModels;

    /// <summary>
    /// Interaction logic for GroupCreationView.xaml
    /// </summary>
    public partial class GroupCreationView : UserControl
    {
        /// <summary>
        /// Get the EffectiveValueEntryValue method
        /// </summary>
        MethodInfo effectiveValueEntryValueGetMethod;

        /// <summary>
        /// Get the EffectiveValues method
        /// </summary>
        MethodInfo effectiveValuesGetMethod;

        public GroupCreationView()
        {
            this.InitializeComponent();
            // Ties the value cleanup to Unloaded; it only clears values once dispatcher shutdown
            // has started, so a control that is shown again keeps its values.
            this.Unloaded += this.Usercontrol_Unloaded;
        }

        /// <summary>
        /// Unload the User control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Contains State information and event data</param>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }
            // Any lookup or invoke failure is swallowed here, including the
            // InvalidOperationException thrown by the getters, so unloading never raises from this
            // handler.
            try
            {
                // EffectiveValues is a non-public property of DependencyObject reached through
                // reflection. Its getter runs on this control with no arguments, and the result is
                // read as an array of stored entries.
                Array effectiveValues = this.EffectiveValuesGetMethod.Invoke(
                    this,
                    null) as Array;

                // A null or non-array result becomes an exception, so the catch below ends the
                // cleanup without touching anything.
                if (effectiveValues == null)
                {
                    throw new InvalidOperationException();
                }

                // Each slot is set to null, which drops the references the stored property values
                // held. The array keeps its length.
                for (int i = 0; i <= effectiveValues.Length - 1; i++)
                {
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Get the EffectiveValueEntryValue method
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                // Cached per instance, like EffectiveValuesGetMethod.
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type of every loaded assembly and takes the first whose simple
                    // name is EffectiveValueEntry. Only Name is compared, not the namespace.
                    Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany((Assembly a) =>
                    {
                        return a.GetTypes();
                    }).Where((Type t) =>
                    {
                        return t.Name == "EffectiveValueEntry";
                    }).FirstOrDefault();

                    if (type == null)
                    {
                        throw new InvalidOperationException();
                    }

                    PropertyInfo propertyInfo = type.GetProperty(
                        "Value",
                        BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);

                    if (propertyInfo == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // Passing true lets GetGetMethod return a non-public accessor. Without it a
                    // non-public getter comes back null.
                    this.effectiveValueEntryValueGetMethod = propertyInfo.GetGetMethod(true);
                    if (this.effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return this.effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Get the EffectiveValues method
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {

                // The getter is looked up once per instance and cached. Every lookup failure
                // throws InvalidOperationException instead of returning null.
                if (this.effectiveValuesGetMethod == null)
                {
                    Type type = typeof(DependencyObject);
                    // DeclaredOnly with NonPublic limits the search to the non-public instance
                    // property declared on DependencyObject itself.
                    PropertyInfo propertyInfo = type.GetProperty(
                        "EffectiveValues",
                        BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic);

                    if (propertyInfo == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValuesGetMethod = propertyInfo.GetGetMethod(true);
                    if (this.effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return this.effectiveValuesGetMethod;
            }
        }
        #region Private Event

        private void ContactsListItemView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var contactList = (AddressListItemView)sender;
                AddressViewModel user = (AddressViewModel)contactList.DataContext;
                if (this.DataContext.GetType() == typeof(GroupCreationViewModel))
                {
                    GroupCreationViewModel viewModel = (GroupCreationViewModel)this.DataContext;
                    viewModel.SelectedMember = user;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }


        /// <summary>
        /// Handles the TextChanged event of the tbGroupName control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void tbGroupName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit of the name, even clearing it, enables the member panel. Nothing in this
            // view disables it again.
            this.addMemberPanel.IsEnabled = true;
        }

        /// <summary>
        /// Handles the GotFocus event of the txbAutoCompletedAddress control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void txbAutoCompletedAddress_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Width 0 frees the icon's space in the DockPanel. Hiding it alone would keep its
                // 20 units.
                this.SearchIcon.Width = 0;
                this.SearchIcon.Visibility = Visibility.Hidden;
                this.btnRomveText.Visibility = Visibility.Visible;
                // The placeholder lives in the box's own Text, so focus clears it only while the
                // placeholder is still shown. Typed text is kept.
                if (this.txbAutoCompletedAddress.Text == "Search Contacts")
                {
                    this.txbAutoCompletedAddress.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Handles the LostFocus event of the txbAutoCompletedAddress control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void txbAutoCompletedAddress_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SearchIcon.Visibility = Visibility.Visible;
                // Whitespace-only text counts as empty and brings the placeholder back.
                if (string.IsNullOrEmpty(this.txbAutoCompletedAddress.Text) || string.IsNullOrWhiteSpace(this.txbAutoCompletedAddress.Text))
                {
                    this.SearchIcon.Width = 20;
                    this.btnRomveText.Visibility = Visibility.Hidden;
                    this.txbAutoCompletedAddress.Text = "Search Contacts";
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Handles the OnButtonClick event of the btnRomveText control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnRomveText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restores the same state as losing focus with empty text: icon width 20, clear
                // button hidden, placeholder shown.
                this.SearchIcon.Width = 20;
                this.SearchIcon.Visibility = Visibility.Visible;
                this.btnRomveText.Visibility = Visibility.Hidden;
                this.txbAutoCompletedAddress.Text = "Search Contacts";
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        private void tbGroupName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Cancel starts as IsDefault in the XAML. Focusing the name box turns that off, so
            // Enter no longer triggers Cancel. Nothing here sets it back.
            this.btnCancel.IsDefault = false;
        }

        private void btnUploadPhoto_MouseEnter(object sender, MouseEventArgs e)
        {
            this.btnCancel.IsDefault = false;
        }

        /// <summary>
        /// Handles the OnButtonClick event of the btnRomveMember control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnRomveMember_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The template binds Tag to the list item, so it holds that member's view model.
                var addressToRemove = (AddressViewModel)(sender as Button).Tag;
                if (((GroupCreationViewModel)this.DataContext).Members == null)
                {
                    return;
                }

                if (null != addressToRemove && ((GroupCreationViewModel)this.DataContext).Members.Contains(addressToRemove))
                {
                    ((GroupCreationViewModel)this.DataContext).Members.Remove(addressToRemove);
                }

                // Saving needs at least two members, so both save buttons are disabled below two.
                // This handler never re-enables them.
                if (((GroupCreationViewModel)this.DataContext).Members.Count < 2)
                {
                    this.btnSave.IsEnabled = false;
                    this.btnSaveCompose.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Handles the DropDownClosing event of the txbAutoCompletedAddress control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedPropertyChangingEventArgs{bool}"/> instance containing the event data.</param>
        private void txbAutoCompletedAddress_DropDownClosing(
            object sender,
            RoutedPropertyChangingEventArgs<bool> e)
        {
            try
            {
                AutoCompleteBox autoComplete = sender as AutoCompleteBox;
                if (autoComplete != null && null != autoComplete.SelectedItem)
                {
                    // An item of another type gives null, which is still assigned as
                    // SelectedMember.
                    var selectedUser = autoComplete.SelectedItem as AddressViewModel;

                    // Exact type comparison, so a subclass of GroupCreationViewModel is ignored. A
                    // null DataContext throws and is logged.
                    if (this.DataContext.GetType() == typeof(GroupCreationViewModel))
                    {
                        GroupCreationViewModel viewModel = (GroupCreationViewModel)this.DataContext;
                        viewModel.SelectedMember = selectedUser;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the txbAutoCompletedAddress control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void txbAutoCompletedAddress_TextChanged(object sender, RoutedEventArgs e)
        {
            AutoCompleteBox ab = this.txbAutoCompletedAddress;
            // The same filter delegate is assigned again on every text change.
            ab.ItemFilter = this.FilterMembers;
        }

        /// <summary>
        /// Returns a value indicating whether a value in the item data
        /// source is a match for search text. Use this method to provide custom logic for
        /// filtering items based on search text.
        /// </summary>
        /// <param name="search">The current search text that is being queried.</param>
        /// <param name="value">A value in the item data source to check.</param>
        /// <returns>
        /// true if the specified value is a match for the search text;
        /// otherwise, false.
        /// </returns>
        private bool FilterMembers(string search, object value)
        {
            AddressViewModel address = value as AddressViewModel;
            if (null != address)
            {
                // Case-insensitive prefix match on the address content or the name. For example,
                // "jo" matches a contact named "John". Values that are not AddressViewModel never
                // match.
                if (address.Address.Content.ToLower().StartsWith(search.ToLower()))
                {
                    return true;
                }

                if (address.Name.ToLower().StartsWith(search.ToLower()))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion Private Event
    }
}
