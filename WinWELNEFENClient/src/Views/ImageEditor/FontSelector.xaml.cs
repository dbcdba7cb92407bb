namespace WinWELNEFENClient.Views.ImageEditor
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Reflection;
    using System.Windows.Markup;
    #region definition of FontSelector
    /// <summary>
    /// Interaction logic for FontSelector.xaml
    /// It inherits from a UserControl and manages the selection of font styles.
    /// </summary>
    public partial class FontSelector : UserControl           // from UserControl
    {

        /// <summary>
        /// This is the constructor of the class
        /// </summary>
        public FontSelector()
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
                // A null result means the reflected getter returned something that is not an
                // array; throwing here only jumps to the empty catch.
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
                    // name matches, so this is slow on first use and any type with that name in
                    // another assembly could be picked.
                    Type oEffectiveValueEntryType =
                      AppDomain.CurrentDomain.GetAssemblies().
                                   SelectMany(a => a.GetTypes()).Where(t => t.Name ==
                                               "EffectiveValueEntry").FirstOrDefault();
                    if (oEffectiveValueEntryType == null)
                        throw new InvalidOperationException();

                    // DeclaredOnly with NonPublic and Instance means only a non-public instance
                    // property declared directly on that type is found, not an inherited one.
                    PropertyInfo pi = oEffectiveValueEntryType.GetProperty("Value",
                                                    BindingFlags.NonPublic |
                                                    BindingFlags.DeclaredOnly |
                                                    BindingFlags.Instance);
                    if (pi == null)
                        throw new InvalidOperationException();
                    // Passing true allows the non-public getter to be returned; without it a
                    // private getter yields null and the next check throws.
                    effectiveValueEntryValueGetMethod = pi.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }
                return effectiveValueEntryValueGetMethod;
            }
        }

        /// <summary>
        /// Cached like the entry getter; the reflection lookup runs once per control instance, not
        /// once per application.
        /// </summary>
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
                // Exact comparison with 0 is used to disable the left button at the start of the
                // strip.
                if (e.HorizontalOffset == 0)
                {
                    this.btnScrollLeft.IsEnabled = false;
                }
                else
                {
                    this.btnScrollLeft.IsEnabled = true;
                }
                // Exact double comparison: if the offset stops fractionally short of
                // ScrollableWidth the right button stays enabled; when nothing overflows both
                // values are 0 and both buttons are disabled.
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
                // Moves one unit per click or repeat tick; ScrollViewer clamps the result, so
                // going past 0 does not produce a negative offset.
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset - 1);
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
                // Moves one unit per click or repeat tick; ScrollViewer clamps the offset at
                // ScrollableWidth.
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset + 1);
            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
    }
    #endregion end of FontSelector
}
