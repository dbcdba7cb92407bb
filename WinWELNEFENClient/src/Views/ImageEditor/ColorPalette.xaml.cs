namespace WinWELNEFENClient.Views.ImageEditor
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Reflection;
    using System.Windows.Markup;
    #region definition of ColorPalette
    /// <summary>
    /// Interaction logic for ColorPalette.xaml
    /// It inherits from a UserControl and manages the selection of the various colors.
    /// </summary>
    public partial class ColorPalette : UserControl               // from UserControl
    {
        /// <summary>
        /// This is the constructor of the class
        /// </summary>
        public ColorPalette()
        {
            InitializeComponent();
            // The handler runs on every Unloaded, so a control that is reparented or re-shown has
            // its stored values cleared each time it leaves the tree.
            Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
        }

        /// <summary>
        /// This routine is called when the user control is closed
        /// </summary>
        /// <param name="sender">object invoking the routine</param>
        /// <param name="e">event handler</param>
        void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Any failure here, including reflection finding nothing, is swallowed, so unloading
            // never throws and the values may be left uncleared.
            try
            {
                // this is a work around to handle the bug for effective value in WPF
                Array oEntries = EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (oEntries == null) throw new InvalidOperationException();
                // Walks the whole array, so an empty array clears nothing; each slot is set to
                // null rather than removed, keeping the array length unchanged.
                for (int i = 0; i <= oEntries.Length - 1; i += 1)
                {
                    oEntries.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cached after the first successful lookup; a failed lookup leaves it null and the search
        /// repeats on the next access.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type in every loaded assembly and takes the first whose simple
                    // name matches, so this is slow on first use and a same-named type elsewhere
                    // could be picked.
                    Type oEffectiveValueEntryType =
                      AppDomain.CurrentDomain.GetAssemblies().
                                   SelectMany(a => a.GetTypes()).Where(t => t.Name ==
                                               "EffectiveValueEntry").FirstOrDefault();
                    if (oEffectiveValueEntryType == null)
                        throw new InvalidOperationException();

                    PropertyInfo pi = oEffectiveValueEntryType.GetProperty("Value",
                                                    BindingFlags.NonPublic |
                                                    BindingFlags.DeclaredOnly |
                                                    BindingFlags.Instance);
                    if (pi == null)
                        throw new InvalidOperationException();
                    // Passing true allows the non-public getter to be returned; without it the
                    // next check throws.
                    effectiveValueEntryValueGetMethod = pi.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }
                return effectiveValueEntryValueGetMethod;
            }
        }

        private MethodInfo effectiveValuesGetMethod;

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var doType = typeof(DependencyObject);
                    // The property is looked up on DependencyObject itself, so it is found
                    // regardless of which subclass this control is.
                    var pi = doType.GetProperty("EffectiveValues",
                                                 BindingFlags.NonPublic |
                                                 BindingFlags.DeclaredOnly |
                                                 BindingFlags.Instance);
                    if (pi == null)
                        throw new InvalidOperationException();
                    effectiveValuesGetMethod = pi.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }
                return effectiveValuesGetMethod;
            }
        }
        /// <summary>
        /// This routine is called to enable/disable 
        ///   the btnScrollRight / btnScrollLeft buttons
        /// </summary>
        /// <param name="sender">object invoking the routine</param>
        /// <param name="e">event handler</param>		
        private void sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (e.HorizontalOffset == 0)
                {
                    this.btnScrollLeft.IsEnabled = false;
                }
                else
                {
                    this.btnScrollLeft.IsEnabled = true;
                }
                // Exact double comparison: if the offset stops fractionally short of
                // ScrollableWidth the right button stays enabled; with no overflow both buttons
                // are disabled.
                if (e.HorizontalOffset == sv.ScrollableWidth)
                {
                    this.btnScrollRight.IsEnabled = false;
                }
                else
                {
                    this.btnScrollRight.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        /// <summary>
        /// This routine is called when the user clicks on the btnScrollLeft button
        /// </summary>
        /// <param name="sender">object invoking the routine</param>
        /// <param name="e">event handler</param>
        private void btnScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Steps five units per tick, five times the font strip's step; for example from
                // offset 12 one tick goes to 7, and ScrollViewer clamps at 0.
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset - 5);
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        /// <summary>
        /// This routine is called when the user clicks on the btnScrollRight button
        /// </summary>
        /// <param name="sender">object invoking the routine</param>
        /// <param name="e">event handler</param>
        private void btnScrollRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Steps five units per tick; for example from 12 one tick goes to 17, clamped by
                // ScrollViewer at ScrollableWidth.
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset + 5);
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }

        }

        #endregion ColorPalette class
    }
}
