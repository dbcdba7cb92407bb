/*
 * Code-behind for the messaging settings page, run against the shared MessagingSettingsViewModel
 * that SharedDataService supplies. It handles two features: auto reply, and a signature with a
 * short confirmation fade. Auto reply covers on/off, a list of saved replies with one editable
 * entry box, and an end that is none, a duration or a date. The Loaded handler binds the view
 * model, clears AutoReplyInfoDone and requests the reply info, and the on/off handlers stay idle
 * until that flag is true again. Save writes the end date, text and flags to the view model before
 * it calls AutoReplyEnable.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WinWELNEFENClient.CustomControls;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENCommon.Enums;
using Xceed.Wpf.Toolkit;
using MessageBox = System.Windows.MessageBox;
using System.Globalization;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for MessagingSettingsView.xaml
    /// </summary>
    public partial class MessagingSettingsView
    {
        /// <summary>
        /// The Loaded handler binds the view model each time the view is shown, and the Unloaded
        /// handler runs its cleanup only while the dispatcher is shutting down.
        /// </summary>
        public MessagingSettingsView()
        {
            InitializeComponent();
            // The DataContext is set here rather than in the constructor, so it is taken from
            // SharedDataService again on every load.
            Loaded += MessagingSettingsView_Loaded;
            Unloaded += Usercontrol_Unloaded;
        }

        private void Usercontrol_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // An ordinary unload, such as switching to another settings page, leaves the control
            // untouched; the cleanup below runs only once dispatcher shutdown has begun.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            //Fix for Mem Leak
            try
            {
                // Reads the non-public EffectiveValues storage that DependencyObject keeps for
                // this control and nulls every slot, which drops the values the control still
                // holds. Any reflection failure ends in the empty catch, so unloading never throws
                // from here.
                var array = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (array == null) { throw new InvalidOperationException(); }
                for (int i = 0; i <= array.Length - 1; i++)
                {
                    array.SetValue(null, i);
                }
                // Binds the shared messaging view model again after the stored values have been
                // cleared.
                DataContext = SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Lazily resolves and caches the non-public getter of Value on a type named
        /// EffectiveValueEntry. It finds that type by scanning every type of every assembly loaded
        /// in the current AppDomain and taking the first match by name. If the type, the property
        /// or its getter is not found, it throws InvalidOperationException and nothing is cached,
        /// so the next read scans again.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // This scan loads the type list of every assembly, so it is costly, which is
                    // why the result is kept in the backing field.
                    Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (type == null) { throw new InvalidOperationException(); }

                    PropertyInfo property = type.GetProperty("Value", BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic);
                    if (property == null) { throw new InvalidOperationException(); }

                    effectiveValueEntryValueGetMethod = property.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null) { throw new InvalidOperationException(); }
                }

                return effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Lazily resolves and caches the non-public getter of EffectiveValues declared on
        /// DependencyObject itself. DeclaredOnly is safe here because the property is looked up on
        /// the declaring type. If it is not found, it throws InvalidOperationException, which the
        /// Unloaded handler swallows.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    Type type = typeof(System.Windows.DependencyObject);
                    PropertyInfo property = type.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic);
                    if (property == null) { throw new InvalidOperationException(); }

                    effectiveValuesGetMethod = property.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null) { throw new InvalidOperationException(); }
                }

                return effectiveValuesGetMethod;
            }
        }

        /// <summary>
        /// Backing fields for the two reflection getters; they stay null until the first successful
        /// lookup.
        /// </summary>
        private System.Reflection.MethodInfo effectiveValueEntryValueGetMethod;
        private System.Reflection.MethodInfo effectiveValuesGetMethod;

        
        private void MessagingSettingsView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // In the designer no SharedDataService state exists, so binding and data requests are
            // skipped there.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                //Set AutoReplyInfoDone to false
                SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM.AutoReplyInfoDone = false;

                // The DataContext is set after the flag is cleared, so handlers reacting to the
                // new binding see AutoReplyInfoDone as false and return early.
                DataContext = SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.MessagingSettingsVM;

                //Get AutoReply Info
                ((MessagingSettingsViewModel)DataContext).GetAutoReplyInfo();

                //Draw default hours and minutes
                if (((MessagingSettingsViewModel)DataContext).HoursMessaging.Count == 0 && ((MessagingSettingsViewModel)DataContext).MinutesMessaging.Count == 0)
                {
                    // Hours run from 0 to 12 (13 values) and minutes from 0 to 59. The lists are
                    // filled only when both are empty, so reloading the view does not add the
                    // values twice.
                    for (int i = 0; i < 13; i++)
                    {
                        ((MessagingSettingsViewModel)DataContext).HoursMessaging.Add(i);
                    }

                    for (int i = 0; i < 60; i++)
                    {
                        ((MessagingSettingsViewModel)DataContext).MinutesMessaging.Add(i);
                    }
                }

                //Set default hours and minutes
                cbHours.SelectedItem = ((MessagingSettingsViewModel)DataContext).HoursMessaging[0];
                // Index 1 of the minutes list holds 1, so the default duration is 0 hours 1
                // minute. That is the smallest span that passes the future-time check in
                // btnSave_Click, where 0h 0m is rejected.
                cbMinutes.SelectedItem = ((MessagingSettingsViewModel)DataContext).MinutesMessaging[1];
            }
        }

        #region Event handlers

        //add textbox
        private void btnAddReplyMessage_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The button's Tag is the AutoReplyMessageViewModel of the row it sits on; its
                // text is copied before that row is changed below.
                var message = ((sender as Button).Tag as AutoReplyMessageViewModel).AutoReplyTxtMsg;

                // An empty or blank box is refused below and keeps the reply chosen before.
                if (!String.IsNullOrWhiteSpace(message))
                    ((MessagingSettingsViewModel)DataContext).SelectedAutoReplyMessage = message;

                // A finished, selectable copy of the typed text, used only when the list is
                // trimmed below.
                AutoReplyMessageViewModel autoReplyMsg = new AutoReplyMessageViewModel() { AutoReplyTxtMsg = message, IsRadioBtnVisible = true, IsSelectedAutoReplyMsg = true, IsTextFieldEnabled = false, AddRemoveImagePath = string.Empty };

                var currentMessage = (sender as Button).Tag as AutoReplyMessageViewModel;

                // A button without a message model in its Tag does nothing more.
                if (currentMessage == null) return;

                // Only the editable entry box has its radio button hidden, so a click on a row
                // that already holds a saved message changes nothing.
                if (!currentMessage.IsRadioBtnVisible)
                {
                    // check textbox is not empty
                    if (!String.IsNullOrEmpty(currentMessage.AutoReplyTxtMsg) && !String.IsNullOrWhiteSpace(currentMessage.AutoReplyTxtMsg))
                    {
                        // Turns the entry box into a saved, selected message: radio shown, text
                        // locked and add icon removed.
                        currentMessage.IsSelectedAutoReplyMsg = true;
                        currentMessage.IsRadioBtnVisible = true;
                        currentMessage.IsTextFieldEnabled = false;
                        currentMessage.AddRemoveImagePath = string.Empty;

                        // if there are 6 or more auto messages, remove the 5th and 6th entries and insert the new one at the top

                        if (((MessagingSettingsViewModel)DataContext).AutoReplyMessages.Count() >= 6)
                        {
                            ((MessagingSettingsViewModel)DataContext).AutoReplyMessages.RemoveAt(5);
                            ((MessagingSettingsViewModel)DataContext).AutoReplyMessages.RemoveAt(4);
                            ((MessagingSettingsViewModel)DataContext).AutoReplyMessages.Insert(0, autoReplyMsg);
                        }

                        // A fresh blank entry box with the add icon, editable and without a radio
                        // button. It replaces the box that was just turned into a saved message.
                        AutoReplyMessageViewModel newModel = new AutoReplyMessageViewModel { AutoReplyTxtMsg = "", IsRadioBtnVisible = false, IsSelectedAutoReplyMsg = false, IsTextFieldEnabled = true, AddRemoveImagePath = "/WinWELNEFENClient;component/Images/ico_attachment_plus.png" };

                        //Add new autoreply msg box
                       ((MessagingSettingsViewModel)DataContext).AddAutoReplyMessage(newModel);
                    }
                    else
                    {
                        // With empty or blank text the box stays editable, and nothing is added to
                        // the list.
                        MessageBox.Show("Please enter auto reply message.", "Message+");
                    }
                }

            }

            catch (Exception ex)
            {
                // Errors are logged at low priority, so the click never takes the page down.
                ExceptionHandler.HandleException(ex, string.Empty, ExceptionPriority.Low);
            }
        }

        /// <summary>
        /// Checking a message's radio makes that message's text the reply that Save will send.
        /// </summary>
        private void rbSelectAutoReplyText_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The radio's Tag carries its message model; without one the selection is left as
                // it was.
                var autoReply = ((sender as RadioButton).Tag as AutoReplyMessageViewModel);
                if (autoReply == null) return;
                ((MessagingSettingsViewModel)DataContext).SelectedAutoReplyMessage = autoReply.AutoReplyTxtMsg;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, string.Empty, ExceptionPriority.Low);
            }
        }

        /// <summary>
        /// Runs only for an exact MessagingSettingsViewModel and only after AutoReplyInfoDone is
        /// true again, so a check set by loading data does not start a request.
        /// </summary>
        private void rbAutoReplyOn_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext.GetType() != typeof(MessagingSettingsViewModel))
                return;

            try
            {
                if (!((MessagingSettingsViewModel)DataContext).AutoReplyInfoDone)
                    return;
                // The second branch is reached with more than one message only when IsAutoReplyOn
                // is already true. Turning auto reply on from off refreshes the info, marks the
                // view model busy and shows the stored end date in long date form, for example
                // "Monday, June 15, 2026" in en-US.
                if (((MessagingSettingsViewModel)DataContext).AutoReplyMessages.Count > 1 && !((MessagingSettingsViewModel)DataContext).IsAutoReplyOn)
                {
                    ((MessagingSettingsViewModel)DataContext).GetAutoReplyInfo();
                    ((MessagingSettingsViewModel)DataContext).IsBusy = true;
                    ((MessagingSettingsViewModel)DataContext).DateTimeText = ((MessagingSettingsViewModel)DataContext).AutoReplyEndDate.ToString("D");

                }
                else if (string.IsNullOrEmpty(((MessagingSettingsViewModel)DataContext).AutoReplyTxtMsg) && ((MessagingSettingsViewModel)DataContext).AutoReplyCheckFlag && ((MessagingSettingsViewModel)DataContext).AutoReplyMessages.Count > 1)
                {
                    // When a reply is already on but has no text and AutoReplyCheckFlag is set,
                    // the user is told and the switch goes back to off.
                    MessageBox.Show("Auto reply message is empty. Please add auto reply message.", "Message+");
                    ((MessagingSettingsViewModel)DataContext).IsAutoReplyOn = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, string.Empty, ExceptionPriority.Low);
            }
        }

        /// <summary>
        /// Uses the same type and AutoReplyInfoDone gates as the Checked handler, so loading data
        /// never disables auto reply.
        /// </summary>
        private void rbAutoReplyOn_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext.GetType() != typeof(MessagingSettingsViewModel))
                return;
            try
            {
                if (!((MessagingSettingsViewModel)DataContext).AutoReplyInfoDone)
                    return;
                // Unselects every message and calls AutoReplyDisable only when there is more than
                // one entry in the list.
                if (((MessagingSettingsViewModel)DataContext).AutoReplyMessages.Count > 1)
                {
                    for (int i = 0; i < ((MessagingSettingsViewModel)DataContext).AutoReplyMessages.Count; i++)
                    {
                        ((MessagingSettingsViewModel)DataContext).AutoReplyMessages[i].IsSelectedAutoReplyMsg = false;
                    }
                    ((MessagingSettingsViewModel)DataContext).AutoReplyDisable();
                }
                // The three end options are cleared even when the list had one entry, so turning
                // auto reply on again needs a fresh choice.
                rbDatePicker.IsChecked = false;
                rbDurationSetter.IsChecked = false;
                rbNoEndDate.IsChecked = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, string.Empty, ExceptionPriority.Low);
            }
        }

        private void dtpAutoReplayEndDate_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The calendar starts one day from now, so an end date can only be a later day.
            dtpAutoReplayEndDate.DisplayDateStart = DateTime.Now.AddDays(1);

            if (DataContext == null) return;

            if (DataContext.GetType() == typeof(MessagingSettingsViewModel))
            {
                // Restores which end option was saved. Duration wins when IsDurationSet is true;
                // otherwise a running reply shows "No End Date" or a specific date.
                if (((MessagingSettingsViewModel)DataContext).IsDurationSet == false)
                {
                    if (((MessagingSettingsViewModel)DataContext).IsAutoReplyOn)
                    {
                        // This literal must match the text btnSave_Click stores for the no end
                        // date option.
                        if (((MessagingSettingsViewModel)DataContext).DateTimeText == "No End Date")
                        {
                            rbNoEndDate.IsChecked = true;
                        }
                        else
                        {
                            // A dated reply rechecks the date option and shows the stored end in
                            // long date form.
                            rbDatePicker.IsChecked = true;
                            ((MessagingSettingsViewModel)DataContext).DateTimeText = ((MessagingSettingsViewModel)DataContext).AutoReplyEndDatev2.ToString("D");
                        }

                    }
                }
                else
                {
                    rbDurationSetter.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Marking the preview handled stops the ListView from selecting the row under a right
        /// click.
        /// </summary>
        private void lstAutoReplyMsg_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // disable auto selection on right click 
            e.Handled = true;
        }

        /// <summary>
        /// Clearing SelectedItem after each left click keeps the list's own selection empty; the
        /// chosen reply is kept by the radio buttons instead.
        /// </summary>
        private void lstAutoReplyMsg_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // disable auto selection on left click
            ListView listview = sender as ListView;
            if (listview != null)
                listview.SelectedItem = null;
        }

        /// <summary>
        /// Handling the right button release keeps the date picker from acting on right clicks.
        /// </summary>
        private void dtpAutoReplayEndDate_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // disable auto selection on right click 
            e.Handled = true;
        }

        /// <summary>
        /// Enter on a signature radio checks it, matched by its Content text "On" or "Off". Any
        /// other content is ignored.
        /// </summary>
        private void rbSignature_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var RadioBox = sender as RadioButton;
                if (RadioBox != null)
                {
                    // The Content text must match the labels in the XAML for the switch to find a
                    // case.
                    var tag= RadioBox.Content;
                    switch (tag.ToString())
                    {
                        case "On":
                            {
                                rbSignatureOn.IsChecked = true;
                                break;
                            }
                        case "Off":
                            {
                                rbSignatureOff.IsChecked = true;
                                break;
                            }
                    }

                }
            }
        }

        /// <summary>
        /// Enter on an auto reply radio checks it by Content text, which runs the Checked or
        /// Unchecked handlers above.
        /// </summary>
        private void autoReply_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var RadioBox = sender as RadioButton;
                if (RadioBox != null)
                {
                    var tag = RadioBox.Content;
                    switch (tag.ToString())
                    {
                        case "On":
                            {
                                rbAutoReplyOn.IsChecked = true;
                                break;
                            }
                        case "Off":
                            {
                                rbAutoReplyOff.IsChecked = true;
                                break;
                            }
                    }

                }
            }
        }

        /// <summary>
        /// Enter checks the radio button that raised the event. The sender must be a RadioButton,
        /// or the cast throws.
        /// </summary>
        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                RadioButton  rb = new RadioButton ();
                rb = (RadioButton)sender ;

                rb.IsChecked = true;


            }
        }

        /// <summary>
        /// Back and Delete are swallowed so the typed date cannot be erased. Every key but Tab
        /// opens the calendar, so Tab still moves focus away.
        /// </summary>
        private void dtpAutoReplayEndDate_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender != null)
            {
                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    e.Handled = true;
                }
                if (e.Key != Key.Tab)
                {
                    dtpAutoReplayEndDate.IsDropDownOpen = true;
                }
            }
        }

        /// <summary>
        /// Enter marks the list's current item as the selected auto reply message.
        /// </summary>
        private void lstAutoReplyMsg_KeyDown(object sender, KeyEventArgs e)
        {
            // select the auto reply message on enter

            if (e.Key == Key.Return)
            {
                var autoReply = (sender as ListView).SelectedItem as AutoReplyMessageViewModel;
                if (autoReply != null) autoReply.IsSelectedAutoReplyMsg = true;
            }
        }

        // On save click --> Save auto reply settings
        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nothing is saved without the messaging view model, and nothing is saved while
            // offline.
            if (DataContext == null)
                return;

            if (DataContext.GetType() == typeof(MessagingSettingsViewModel))
            {
                if (CommonUtility.IsConnectedToInternet())
                {
                    // Save acts only when auto reply is on. The end options are tested in this
                    // order, and the first one checked wins.
                    if (((bool)rbAutoReplyOn.IsChecked))
                    {
                        // No end date is stored as a fixed far-future moment with a +5:30 offset.
                        // The text "No End Date" is what dtpAutoReplayEndDate_Loaded looks for to
                        // recheck this option.
                        if (((bool)rbNoEndDate.IsChecked))
                        {
                            ((MessagingSettingsViewModel)DataContext).AutoReplyEndDatev2 = DateTimeOffset.Parse("1/1/2099 00:00 +5:30");

                            ((MessagingSettingsViewModel)DataContext).DateTimeText = "No End Date";
                            ((MessagingSettingsViewModel)DataContext).IsSaving = true;
                            ((MessagingSettingsViewModel)DataContext).AutoReplyTxtMsg = ((MessagingSettingsViewModel)DataContext).SelectedAutoReplyMessage;

                            ((MessagingSettingsViewModel)DataContext).AutoReplyEnable();
                            ((MessagingSettingsViewModel)DataContext).IsDurationSet = false;


                            // Each end option fills IsSaving and AutoReplyTxtMsg before calling
                            // AutoReplyEnable, then sets IsDurationSet for the Loaded handler to
                            // read back.
                            return;
                        }
                        if (((bool)rbDurationSetter.IsChecked))
                        {
                            // add selected duration to current time
                            DateTimeOffset todaysDate = DateTimeOffset.Now;

                            // Example: at 10:00 with 2 hours and 30 minutes selected, the end is
                            // 12:30 today. Past 21:30, 2 hours and 30 minutes rolls over to the
                            // next day.
                            var ModifiedDateCalculated = todaysDate.AddHours((int)cbHours.SelectedItem).AddMinutes((int)cbMinutes.SelectedItem);
                            
                            // Compares local clock values; 0 hours and 0 minutes gives the current
                            // moment or earlier, so it is refused.
                            if (ModifiedDateCalculated.DateTime <= DateTimeOffset.Now.DateTime)
                            {
                                MessageBox.Show("Please select a valid time interval","Message+");
                                return;
                            }
                            
                            ((MessagingSettingsViewModel)DataContext).AutoReplyEndDatev2 = ModifiedDateCalculated;
                            
                            ((MessagingSettingsViewModel)DataContext).IsSaving = true;
                            ((MessagingSettingsViewModel)DataContext).AutoReplyTxtMsg = ((MessagingSettingsViewModel)DataContext).SelectedAutoReplyMessage;
                            ((MessagingSettingsViewModel)DataContext).AutoReplyEnable();
                            ((MessagingSettingsViewModel)DataContext).IsDurationSet = true;
                            ((MessagingSettingsViewModel)DataContext).DateTimeText = ModifiedDateCalculated.ToString("f");


                            // The duration's end is shown with the full date and short time
                            // pattern, for example "Monday, June 15, 2026 12:30 PM" in en-US.
                            return;
                        }
                        // The date option needs a picked date; without one the code falls through
                        // to the prompt at the end.
                        if ((bool)rbDatePicker.IsChecked && dtpAutoReplayEndDate.SelectedDate.HasValue)
                        {
                            // The picked DateTime becomes a DateTimeOffset carrying the local
                            // offset.
                            DateTimeOffset datePickerDate = (DateTimeOffset)dtpAutoReplayEndDate.SelectedDate;
                                
                            // Example: a picked date of 15 March 2030 gives "03/15/2030", then
                            // "03/15/2030 00:00 " with a trailing space, which the exact format
                            // below matches.
                            string datecalculated = datePickerDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

                            string selctDatecalculated = string.Format("{0} 00:00 ", datecalculated);

                            CultureInfo US = new CultureInfo("en-US");
                            CultureInfo current = CultureInfo.CurrentCulture;

                            // Outside en-US, the invariant text is parsed back with US rules to
                            // give midnight of the picked day with no offset in the text.
                            if (current.Name != US.Name)
                            {
                                selctDatecalculated = selctDatecalculated.Replace("-", "/");
                                var parsedate = DateTime.ParseExact(selctDatecalculated, "MM/dd/yyyy HH:mm ", US, DateTimeStyles.None);

                                ((MessagingSettingsViewModel)DataContext).AutoReplyEndDatev2 = parsedate;

                            }
                            else
                            {
                                // In en-US, the date and its offset text are joined and parsed
                                // with DateTimeOffset.Parse, which also gives midnight of the
                                // picked day.
                                selctDatecalculated = string.Format("{0} 00:00 {1}", datePickerDate.Date.ToString("MM/dd/yyyy"), datePickerDate.Date.ToString("zzzz"));

                                ((MessagingSettingsViewModel)DataContext).AutoReplyEndDatev2 = DateTimeOffset.Parse(selctDatecalculated);
                            }

                            ((MessagingSettingsViewModel)DataContext).IsSaving = true;
                            ((MessagingSettingsViewModel)DataContext).AutoReplyTxtMsg = ((MessagingSettingsViewModel)DataContext).SelectedAutoReplyMessage;
                            ((MessagingSettingsViewModel)DataContext).AutoReplyEnable();
                            ((MessagingSettingsViewModel)DataContext).IsDurationSet = false;
                            ((MessagingSettingsViewModel)DataContext).DateTimeText = ((MessagingSettingsViewModel)DataContext).AutoReplyEndDatev2.ToString("D");
                            // A dated end is shown in long date form, the same form the Loaded
                            // handler writes.
                            return;
                        }


                        // Reached when no end option is checked, or when the date option is
                        // checked with no date picked.
                        MessageBox.Show("Please select the time interval before saving the Auto-Reply Message", "Message+");
                        return;
                    }
                }
                else
                {
                    // Offline saves are refused before any view model value is changed.
                    MessageBox.Show("You are not connected to internet. Please check the connection and retry again.", "Message+");
                }
            }
        }

        /// <summary>
        /// Enter on an end option checks it by Content text. These three labels must match the
        /// XAML.
        /// </summary>
        private void TimeInterval_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var radioBox = (sender as RadioButton).Content;
                
                switch (radioBox.ToString())
                {
                    case "No End Date":
                        {
                            rbNoEndDate.IsChecked = true;
                            break;
                        }
                    case "Set Duration For":
                        {
                            rbDurationSetter.IsChecked = true;
                            break;
                        }
                    case "Set End Date":
                        {
                            rbDatePicker.IsChecked = true;
                            break;
                        }
                }
            }
        }

        #endregion


        #region Signature animation on Save
        /// <summary>
        /// Shows the saved-signature notice in two stages. A first storyboard holds opacity at 1
        /// for 2 seconds as a delay; its completion then starts the fade-out.
        /// </summary>
        private void signatureAnimation()
        {
            tbSignatureSave.Visibility = System.Windows.Visibility.Visible;
            Storyboard sb = new Storyboard();
            sb.Completed += sbDelay_Completed;
            // An animation from 1 to 1 changes nothing visible; it only times the 2-second pause
            // before the fade.
            var animation = new DoubleAnimation(1, 1, new System.Windows.Duration(TimeSpan.FromSeconds(2)));
            Storyboard.SetTarget(animation, tbSignatureSave);
            Storyboard.SetTargetProperty(animation, new System.Windows.PropertyPath(System.Windows.UIElement.OpacityProperty));

            sb.Children.Add(animation);

            sb.Begin();
        }

        /// <summary>
        /// The second stage fades the notice from 1 to 0 over 1.5 seconds, so it disappears about
        /// 3.5 seconds after the save.
        /// </summary>
        private void sbDelay_Completed(object sender, EventArgs e)
        {
            Storyboard sb = new Storyboard();
            sb.Completed += sbfadeOut_Completed;
            var animation = new DoubleAnimation(1, 0, new System.Windows.Duration(TimeSpan.FromSeconds(1.5)));
            Storyboard.SetTarget(animation, tbSignatureSave);
            Storyboard.SetTargetProperty(animation, new System.Windows.PropertyPath(System.Windows.UIElement.OpacityProperty));

            sb.Children.Add(animation);

            sb.Begin();
        }
        /// <summary>
        /// Collapsing the notice at the end frees its layout space until the next save shows it
        /// again.
        /// </summary>
        private void sbfadeOut_Completed(object sender, EventArgs e)
        {
            tbSignatureSave.Visibility = System.Windows.Visibility.Collapsed;
        }
        #endregion
       
        #region Set Signature

        /// <summary>
        /// A non-blank signature is saved and turns the signature on. Empty or blank text is
        /// refused, and a blank box is emptied.
        /// </summary>
        private void btnSignatureSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WatermarkTextBox textData = this.tbSignature;
            if (DataContext == null) return;
            if (DataContext.GetType() == typeof(MessagingSettingsViewModel))
            {
                if (!String.IsNullOrEmpty(textData.Text.ToString()) && !String.IsNullOrWhiteSpace(textData.Text.ToString()))
                {
                    ((MessagingSettingsViewModel)DataContext).IsSignatureOn = true;
                    ((MessagingSettingsViewModel)DataContext).SignatureText = textData.Text;
                    signatureAnimation();
                }
                else
                {
                    MessageBox.Show("Signature Cannot be Empty ", "Message+", System.Windows.MessageBoxButton.OK);
                    tbSignature.Text = string.Empty;
                }

            }
        }

        /// <summary>
        /// Enter or Space on the save button runs the same check and save as a click.
        /// </summary>
        private void btnSignatureSave_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            WatermarkTextBox textData = this.tbSignature;
            if (DataContext == null) return;
            if (DataContext.GetType() == typeof(MessagingSettingsViewModel))
            {
                if (e.Key == Key.Return || e.Key == Key.Space)
                {
                    if (!String.IsNullOrEmpty(textData.Text) && !String.IsNullOrWhiteSpace(textData.Text))
                    {
                        ((MessagingSettingsViewModel)DataContext).IsSignatureOn = true;
                        ((MessagingSettingsViewModel)DataContext).SignatureText = textData.Text;
                        signatureAnimation();
                    }
                    else
                    {
                        MessageBox.Show("Signature Cannot be Empty ", "Message+", System.Windows.MessageBoxButton.OK);
                        tbSignature.Text = string.Empty;
                    }

                }
            }
        }

        /// <summary>
        /// Turning the signature off only clears IsSignatureOn; the saved SignatureText is kept.
        /// </summary>
        private void rbSignatureOff_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext == null) return;
            if (DataContext.GetType() == typeof(MessagingSettingsViewModel))
            {
                ((MessagingSettingsViewModel)DataContext).IsSignatureOn = false;
            }
        }

        /// <summary>
        /// Enter in the signature box saves as the button does. Focus then moves to the On radio
        /// whether or not the save succeeded, unless there is no DataContext.
        /// </summary>
        private void tbSignature_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                WatermarkTextBox textData = this.tbSignature;
                if (DataContext == null) return;
                if (DataContext.GetType() == typeof(MessagingSettingsViewModel))
                {
                    if (!String.IsNullOrEmpty(textData.Text.ToString()) && !String.IsNullOrWhiteSpace(textData.Text.ToString()))
                    {
                        ((MessagingSettingsViewModel)DataContext).IsSignatureOn = true;
                        ((MessagingSettingsViewModel)DataContext).SignatureText = textData.Text;
                        signatureAnimation();
                    }
                    else
                    {
                        MessageBox.Show("Signature Cannot be Empty ", "Message+", System.Windows.MessageBoxButton.OK);
                        tbSignature.Text = string.Empty;
                    }
                }

                //Set focus to On RadioButton

                rbSignatureOn.Focus();

            }
        }
        #endregion

        
    }

}
