/*
 * Handles Unloaded the same way as the vCard view. Only when the dispatcher has begun shutting
 * down does it fetch DependencyObject's internal EffectiveValues array by reflection and null out
 * each element. The MethodInfo getters resolve lazily and keep their result per control instance.
 * Any exception on that path, including a missing internal member, ends the handler silently.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for MediaGalleryVideoView.xaml
    /// </summary>
    public partial class MediaGalleryVideoView : UserControl
    {
        public MediaGalleryVideoView()
        {
            InitializeComponent();
            Unloaded += Usercontrol_Unloaded;
        }

        void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Returning on a live dispatcher means moving or closing this view during normal use
            // never touches its stored property values.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }

            try
            {
                // Invoke with no arguments calls the cached internal getter on this control. Both
                // the lookup throwing and a non-Array result end in the empty catch below.
                var effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;

                if (effectiveValues == null)
                    throw new InvalidOperationException();

                // The loop covers 0 through Length - 1, so a length of 2 clears slots 0 and 1,
                // while length 0 does nothing.
                for (var i = 0; i <= effectiveValues.Length - 1; i++)
                    effectiveValues.SetValue(null, i);
            }
            catch (Exception)
            {
            }
        }

        // Use reflection to get at an internal property of DependencyObject instance.
        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type of every loaded assembly and keeps the first named
                    // EffectiveValueEntry. A GetTypes failure propagates from here, since this
                    // getter has no catch of its own.
                    var effectiveValueEntryType = (from a in AppDomain.CurrentDomain.GetAssemblies()
                                                   from t in a.GetTypes()
                                                   where t.Name == "EffectiveValueEntry"
                                                   select t).FirstOrDefault();

                    if (effectiveValueEntryType == null)
                        throw new InvalidOperationException();

                    var valueProperty = effectiveValueEntryType.GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (valueProperty == null)
                        throw new InvalidOperationException();

                    effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);

                    if (effectiveValueEntryValueGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValueEntryValueGetMethod;
            }
        }

        MethodInfo effectiveValueEntryValueGetMethod;

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var dependencyObjectType = typeof(DependencyObject);

                    // DeclaredOnly with NonPublic restricts the search to an internal property
                    // declared on DependencyObject itself. Null means it was not found.
                    var effectiveValuesProperty = dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    if (effectiveValuesProperty == null)
                        throw new InvalidOperationException();

                    effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);

                    if (effectiveValuesGetMethod == null)
                        throw new InvalidOperationException();
                }

                return effectiveValuesGetMethod;
            }
        }

        MethodInfo effectiveValuesGetMethod;
    }
}
