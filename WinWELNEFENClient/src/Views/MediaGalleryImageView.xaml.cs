/*
 * Code-behind for a media gallery image view that wipes the control's internal dependency property
 * storage by reflection when it unloads while the dispatcher shuts down. The two protected
 * properties look up non-public WPF members and cache their getters in the private fields. The
 * unload handler invokes EffectiveValuesGetMethod on this control and nulls each array slot. A
 * lookup failure surfaces as InvalidOperationException, which the handler swallows.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace WinWELNEFENClient.Views
{
    public partial class MediaGalleryImageView : UserControl
    {
        #region Private Variables

        /// <summary>
        /// Cached getter for the Value property of EffectiveValueEntry; it stays null until
        /// EffectiveValueEntryValueGetMethod first succeeds.
        /// </summary>
        MethodInfo effectiveValueEntryValueGetMethod;
        /// <summary>
        /// Cached getter for DependencyObject.EffectiveValues; it stays null until
        /// EffectiveValuesGetMethod first succeeds.
        /// </summary>
        MethodInfo effectiveValuesGetMethod;

        #endregion

        #region Constructor

        public MediaGalleryImageView()
        {
            InitializeComponent();
            // On unload during dispatcher shutdown the control's stored property values are
            // cleared; see Usercontrol_Unloaded.
            this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Reads DependencyObject's non-public EffectiveValues array by reflection and sets every
        /// slot to null when the control unloads during dispatcher shutdown. Any failure, including
        /// the property not existing in the running WPF, is swallowed.
        /// </summary>
        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded also fires when the control is just removed from the visual tree; returning
            // here leaves its values intact in that case.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                Array _effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;

                if (_effectiveValues == null)
                    throw new System.InvalidOperationException();

                // Walks indices 0 to Length - 1, for example slots 0, 1 and 2 of a three-entry
                // array; SetValue is used because the element type is only known at run time.
                for (int i = 0; i <= _effectiveValues.Length - 1; ++i)
                    _effectiveValues.SetValue(null, i);
            }
            catch (Exception)
            {
            }
        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type in every loaded assembly and takes the first whose simple
                    // name matches, with no namespace check, so the first call can be slow.
                    Type _effectiveValueEntryType = AppDomain.CurrentDomain
                        .GetAssemblies()
                        .SelectMany(a => a.GetTypes())
                        .Where(t => t.Name == "EffectiveValueEntry")
                        .FirstOrDefault();

                    // The field is assigned only on the success path, so after a failed lookup
                    // every later read repeats the search and throws again.
                    if (_effectiveValueEntryType == null)
                        throw new System.InvalidOperationException();

                    PropertyInfo _effectiveValueEntryValueProperty = _effectiveValueEntryType.GetProperty(
                        "Value",
                        BindingFlags.NonPublic |
                        BindingFlags.Instance |
                        BindingFlags.DeclaredOnly);

                    if (_effectiveValueEntryValueProperty == null)
                        throw new System.InvalidOperationException();

                    this.effectiveValueEntryValueGetMethod = _effectiveValueEntryValueProperty.GetGetMethod(true);

                    if (this.effectiveValueEntryValueGetMethod == null)
                        throw new System.InvalidOperationException();
                }

                return this.effectiveValueEntryValueGetMethod;
            }
        }

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    Type _dependencyObjectType = typeof(DependencyObject);

                    // DeclaredOnly limits the search to members declared on DependencyObject
                    // itself, not on its base types.
                    PropertyInfo _effectiveValuesProperty = _dependencyObjectType.GetProperty(
                        "EffectiveValues",
                        BindingFlags.NonPublic |
                        BindingFlags.Instance |
                        BindingFlags.DeclaredOnly);

                    if (_effectiveValuesProperty == null)
                        throw new System.InvalidOperationException();

                    this.effectiveValuesGetMethod = _effectiveValuesProperty.GetGetMethod(true);

                    if (this.effectiveValuesGetMethod == null)
                        throw new System.InvalidOperationException();
                }

                return this.effectiveValuesGetMethod;
            }
        }


        #endregion

    }
}
