/*
 * Shows a contact list with a search box. As each name TextBlock loads, any case-insensitive
 * occurrence of the search text is rebuilt as bold red runs. The Select button copies the list's
 * selected ContactViewModel items into the ContactsSelectionViewModel's SelectedContacts. On
 * unload during dispatcher shutdown, the control fetches its internal EffectiveValues array
 * through a lazily resolved, cached reflection getter and nulls every entry. Both reflection
 * properties follow one pattern: resolve once, store the result in a private field, and throw
 * InvalidOperationException if any lookup step returns null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WinWELNEFENClient.CustomControls;
using System.Windows.Documents;
using WinWELNEFENCommon.Utilities;
using System.Windows.Controls.Primitives;
using WinWELNEFENClient.ViewModels;
using System.Reflection;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for contactsSelectionView.xaml
    /// </summary>
    public partial class ContactsSelectionView : UserControl
    {
        public ContactsSelectionView()
        {
            this.InitializeComponent();
            this.Unloaded += Usercontrol_Unloaded;
        }

        /// <summary>
        /// On unload once dispatcher shutdown has started, reads this control's non-public DependencyObject.EffectiveValues array and
        /// sets every slot to null. Any failure, including a missing reflection member, lands in
        /// the empty catch and is ignored.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Ordinary unloads while the application keeps running return here, so the values are
            // cleared only once shutdown is under way.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                var resourceDictionary = EffectiveValuesGetMethod.Invoke(this, null) as Array;

                if (resourceDictionary == null)
                {
                    throw new InvalidOperationException();
                }

                // An empty array skips the loop; otherwise each index from 0 to Length - 1 is set
                // to null.
                for (int i = 0; i <= resourceDictionary.Length - 1; i++)
                {
                    resourceDictionary.SetValue(null, i); // calling the setter
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds the first type named EffectiveValueEntry in any loaded assembly, takes the
        /// non-public getter of its Value property and caches it; if any step finds nothing it
        /// throws and the cache stays null, so the next access searches again.
        /// </summary>
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // The match is on the simple name only, so a same-named type in another
                    // namespace would be taken if found first; an assembly whose types fail to
                    // load makes GetTypes throw.
                    var effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();

                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // the EffectiveValueEntry.Value property getter
                    var valueProperty = effectiveValueEntryType.GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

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
        /// Resolves the non-public getter of DependencyObject.EffectiveValues on first use and
        /// caches it; DeclaredOnly works because the property is looked up on DependencyObject
        /// itself, and the getter is then invoked on this derived control.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var dependencyObjectType = typeof(DependencyObject);

                    // internal property
                    var effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (effectiveValuesProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);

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
        /// Highlights the search text in a name only when both strings are non-empty and the name
        /// contains it, ignoring case. Example: search "an" and name "Anna" give IndexOf 0, so
        /// HighlightText runs; search "x" leaves the name plain.
        /// </summary>
        private void txtName_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBlock tb = sender as TextBlock;
                string strTextBoxTitle = txtSearchText.Text;
                string strTextBlockTitle = tb.Text;
                if (strTextBoxTitle.Length > 0 && strTextBlockTitle.Length > 0
                    && !string.IsNullOrWhiteSpace(tb.Text) 
                    && strTextBlockTitle.IndexOf(strTextBoxTitle, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    HighlightText(ref tb, txtSearchText.Text, Colors.White);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Splits tb's text around each case-insensitive match: the part before becomes a plain
        /// Run, the match becomes a bold red Run, and the rest is carried into the next pass; the
        /// last leftover Run is appended after the loop. Example: "banana" with "an" yields "b",
        /// bold "an", "", bold "an", "a". partToBold must be non-empty, as txtName_Loaded ensures,
        /// since an empty string always matches.
        /// </summary>
        public static void HighlightText(ref TextBlock tb, string partToBold, Color color)
        {
            try
            {
                Run run = new Run();
                // Text is read before Inlines.Clear, which empties it.
                string text = tb.Text;
                tb.Inlines.Clear();
                while (text.ToLower().Contains(partToBold.ToLower()))
                {
                    run.Text = text.Substring(0, text.IndexOf(partToBold, StringComparison.CurrentCultureIgnoreCase));
                    tb.Inlines.Add(run);

                    run = new Run();
                    run.Text = text.Substring(text.IndexOf(partToBold, StringComparison.CurrentCultureIgnoreCase), partToBold.Length);
                    run.FontWeight = FontWeights.Bold;
                    run.Foreground = new SolidColorBrush(Colors.Red);
                    tb.Inlines.Add(run);

                    run = new Run();
                    run.Text = text.Substring(text.IndexOf(partToBold, StringComparison.CurrentCultureIgnoreCase) + partToBold.Length, text.Length - (text.IndexOf(partToBold, StringComparison.CurrentCultureIgnoreCase) + partToBold.Length));
                    text = run.Text;
                }
                tb.Inlines.Add(run);
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry(Ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Replaces SelectedContacts with the items selected in listViewGroups; the exact-type
        /// checks skip subclasses and other item types, and Contains keeps duplicates out.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null DataContext, or one of another type, leaves SelectedContacts untouched.
                if (this.DataContext == null)
                {
                    return;
                }

                if (this.DataContext.GetType() == typeof(ContactsSelectionViewModel))
                {
                    ContactsSelectionViewModel contactSelectionVM = (ContactsSelectionViewModel)this.DataContext;

                    contactSelectionVM.SelectedContacts.Clear();

                    foreach (object item in this.listViewGroups.SelectedItems)
                    {
                        if (item.GetType() == typeof(ContactViewModel))
                        {
                            var contact = (ContactViewModel)item;

                            if (!contactSelectionVM.SelectedContacts.Contains(contact))
                            {
                                contactSelectionVM.SelectedContacts.Add(contact);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Logger.Log(new LogEntry("OnSaveAddress: " + Ex.Message + "StackTrace :  " + Ex.StackTrace));
            }
        }
    }
}
