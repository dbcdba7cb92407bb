/*
 * Code-behind for an emoji picker that keeps a row of category radio buttons and an emoji list in
 * step with an EmojiViewModel. When the data context changes, the view model's category is pushed
 * onto the radio buttons while the locked flag is set. When the user checks a button, the choice
 * flows back to the view model unless that flag is set. Mouse and Return presses on the list
 * resolve the pressed ListViewItem to its Emoji and store it as the selected emoji. A mouse-up
 * raises SetFocus, and an unload during dispatcher shutdown uses reflection to null every entry in
 * WPF's internal effective-value storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Windows.Controls.Primitives;
using WinWELNEFENClient.ViewModels;
using System.Reflection.Emit;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
    public partial class EmojiView : UserControl
    {
        #region Private Properties

        /// <summary>
        /// Cached getter for the non-public Value property of the type named EffectiveValueEntry;
        /// filled on the first read of EffectiveValueEntryValueGetMethod.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter for DependencyObject's non-public EffectiveValues property, filled lazily
        /// by EffectiveValuesGetMethod.
        /// </summary>
        private MethodInfo effectiveValuesGetMethod;
        /// <summary>
        /// Set while the data-context handler drives the radio buttons, so RadioButton_Checked
        /// ignores those programmatic checks instead of writing the category back.
        /// </summary>
        private bool locked = false;
        #endregion

        #region Constructors

        public EmojiView()
        {
            InitializeComponent();
            // Subscribed here so the category buttons reflect the view model as soon as one is
            // assigned; ReleaseEventHandlers removes it.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(EmojiView_DataContextChanged);
        }

        #endregion

        #region Private Events

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Acts only while the dispatcher is shutting down; an ordinary unload leaves the
            // stored values untouched.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                var effectiveValues = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;

                if (effectiveValues == null)
                {
                    throw (new InvalidOperationException());
                }


                // Each slot of the array returned by the EffectiveValues getter is set to null
                // through Array.SetValue, one index at a time.
                for (var i = 0; i < effectiveValues.Length; i++)
                {
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception ex)
            {
            }
        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {

            get
            {


                if (this.effectiveValueEntryValueGetMethod == null)
                {


                    // The type is not public, so the types of every loaded assembly are searched
                    // for the first one with this name; if any lookup step below finds nothing,
                    // InvalidOperationException is thrown instead of caching a null.
                    var effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();

                    if (effectiveValueEntryType == null)
                    {
                        throw (new InvalidOperationException());
                    }


                    var p = effectiveValueEntryType.GetProperty("Value", BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);

                    if (p == null)
                    {
                        throw (new InvalidOperationException());
                    }

                    this.effectiveValueEntryValueGetMethod = p.GetGetMethod(true);

                    if (this.effectiveValueEntryValueGetMethod == null)
                    {
                        throw (new InvalidOperationException());
                    }
                }

                return this.effectiveValueEntryValueGetMethod;
            }
        }

        protected MethodInfo EffectiveValuesGetMethod
        {

            get
            {

                // Resolved once and then cached; DeclaredOnly restricts the search to members
                // declared on DependencyObject itself.
                if (this.effectiveValuesGetMethod == null)
                {
                    var dependencyObjectType = typeof(DependencyObject);

                    var p = dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance);
                    if (p == null)
                    {
                        throw (new InvalidOperationException());
                    }

                    // Passing true is required because the getter is non-public; without it
                    // GetGetMethod returns null and the next check throws.
                    this.effectiveValuesGetMethod = p.GetGetMethod(true);

                    if (this.effectiveValuesGetMethod == null)
                    {
                        throw (new InvalidOperationException());
                    }
                }

                return this.effectiveValuesGetMethod;
            }
        }

        /// <summary>
        /// Removes the constructor's subscription and clears every binding on the emoji list and on
        /// this control, for callers tearing the view down.
        /// </summary>
        public void ReleaseEventHandlers()
        {
            this.DataContextChanged -= EmojiView_DataContextChanged;
            BindingOperations.ClearAllBindings(lstEmojies);
            BindingOperations.ClearAllBindings(this);
        }

        private void EmojiView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
                return;
            // This is an exact type match, so a subclass of EmojiViewModel is ignored just like
            // any other type.
            if (this.DataContext.GetType() != typeof(ViewModels.EmojiViewModel))
                return;
            locked = true;
            try
            {
                // Maps the view model's category to its radio button; any value not listed, Home
                // included, checks optHome. Example: Sound checks optSound.
                switch ((((EmojiViewModel)this.DataContext).SelecetdEmojiCategory))
                {
                    case EmojiCategory.Heart:
                        optHeart.IsChecked = true;
                        break;
                    case EmojiCategory.Smiley:
                        optSmiley.IsChecked = true;
                        break;
                    case EmojiCategory.Characters:
                        optChars.IsChecked = true;
                        break;
                    case EmojiCategory.Sound:
                        optSound.IsChecked = true;
                        break;
                    case EmojiCategory.Nature:
                        optNature.IsChecked = true;
                        break;
                    default:
                        optHome.IsChecked = true;
                        break;
                }
                locked = false;
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
            finally
            {
                // Reset in finally so that an exception while checking a button cannot leave the
                // view locked and ignoring user clicks.
                locked = false;
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null)
                return;
            if (this.DataContext.GetType() != typeof(ViewModels.EmojiViewModel))
                return;
            if (locked)
                return;

            try
            {
                // Buttons are tested in a fixed order (Home, Heart, Smiley, Characters, Sound,
                // Nature), and the first whose IsChecked is true wins. A null IsChecked counts as
                // unchecked, and if no button is checked the category falls back to Home.
                if ((optHome.IsChecked.GetValueOrDefault() && optHome.IsChecked.HasValue))
                    ((EmojiViewModel)this.DataContext).SelecetdEmojiCategory = EmojiCategory.Home;
                else if ((optHeart.IsChecked.GetValueOrDefault() && optHeart.IsChecked.HasValue))
                    ((EmojiViewModel)this.DataContext).SelecetdEmojiCategory = EmojiCategory.Heart;
                else if ((optSmiley.IsChecked.GetValueOrDefault() && optSmiley.IsChecked.HasValue))
                    ((EmojiViewModel)this.DataContext).SelecetdEmojiCategory = EmojiCategory.Smiley;
                else if ((optChars.IsChecked.GetValueOrDefault() && optChars.IsChecked.HasValue))
                    ((EmojiViewModel)this.DataContext).SelecetdEmojiCategory = EmojiCategory.Characters;
                else if ((optSound.IsChecked.GetValueOrDefault() && optSound.IsChecked.HasValue))
                    ((EmojiViewModel)this.DataContext).SelecetdEmojiCategory = EmojiCategory.Sound;
                else if ((optNature.IsChecked.GetValueOrDefault() && optNature.IsChecked.HasValue))
                    ((EmojiViewModel)this.DataContext).SelecetdEmojiCategory = EmojiCategory.Nature;
                else
                    ((EmojiViewModel)this.DataContext).SelecetdEmojiCategory = EmojiCategory.Home;
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void lstEmojies_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext == null)
                return;
            if (this.DataContext.GetType() != typeof(ViewModels.EmojiViewModel))
                return;
            try
            {
                // Climbs from the element actually hit, such as a TextBlock inside the item
                // template, up the visual tree to the enclosing ListViewItem; clicks outside any
                // item reach the root, end at null and are ignored.
                var d = (DependencyObject)e.OriginalSource;
                while (d != null && !(d is ListViewItem))
                    d = VisualTreeHelper.GetParent(d);
                if (d == null)
                    return;
                // ItemFromContainer turns the container back into its data item, which then
                // becomes the view model's selected emoji.
                Emoji tVT = (Emoji)lstEmojies.ItemContainerGenerator.ItemFromContainer(d);
                if (tVT != null)
                {
                    ((EmojiViewModel)this.DataContext).SelecetdEmoji = tVT;
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void lstEmojies_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Raises SetFocus with this view as sender and no event data, so a subscriber can
            // react after a click on the list.
            SetFocus(this, null);
        }

        public event System.EventHandler SetFocus;

        #endregion

        private void lstEmojies_KeyDown(object sender, KeyEventArgs e)
        {
            // Return selects the emoji under keyboard focus, found by the same visual-tree walk as
            // the mouse handler; other keys are left alone.
            if (e.Key == Key.Return)
            {
                if (this.DataContext == null)
                    return;
                try
                {
                    var d = (DependencyObject)e.OriginalSource;
                    while (d != null && !(d is ListViewItem))
                        d = VisualTreeHelper.GetParent(d);
                    if (d == null)
                        return;
                    Emoji tVT = (Emoji)lstEmojies.ItemContainerGenerator.ItemFromContainer(d);
                    if (tVT != null)
                    {
                        ((EmojiViewModel)this.DataContext).SelecetdEmoji = tVT;
                    }
                }
                catch (Exception ex)
                {
                    WinWELNEFENCommon.Utilities.Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
                }
            }
        }

        /// <summary>
        /// Return checks this category button, which raises its Checked event if the button was not
        /// already checked, as a click would.
        /// </summary>
        private void optHeart_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                optHeart.IsChecked = true;
            }
        }

        private void optSmiley_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                optSmiley.IsChecked = true;
            }
        }

        private void optNature_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                optNature.IsChecked = true;
            }
        }

        private void optSound_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                optSound.IsChecked = true;
            }
        }

        private void optHome_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                optHome.IsChecked = true;
            }
        }

        private void optChars_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                optChars.IsChecked = true;
            }
        }

    }
}
