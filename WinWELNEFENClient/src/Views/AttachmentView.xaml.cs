/*
 * Clears a control's internal per-property value storage when its Unloaded event fires during
 * dispatcher shutdown. The constructor subscribes the handler. The handler obtains
 * DependencyObject's non-public EffectiveValues getter through a lazily cached reflection lookup,
 * invokes it on this control, and sets each slot of the returned array to null. A second cached
 * getter, resolved by scanning loaded assemblies, targets the Value property of a type named
 * EffectiveValueEntry.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;



namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for AttachmentView.xaml
    /// </summary>
    public partial class AttachmentView : UserControl
    {
        /// <summary>
        /// Stays null until a lookup fully succeeds, so a failed lookup is retried on the next
        /// access.
        /// </summary>
        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;
        public AttachmentView()
        {
            InitializeComponent();
          
            this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
        }


        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing happens only once dispatcher shutdown has begun; an ordinary unload leaves
            // the control untouched.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                return;
            }
           
            // Any exception from the lookup, the invocation or the clearing is swallowed, so this
            // handler never throws.
            try
            {
                // A result that is not an Array becomes null and is treated as a failure.
                Array array = this.EffectiveValuesGetMethod.Invoke((object)this, (object[])null) as Array;

                if (array == null)
                {
                    throw new InvalidOperationException();
                }

                // Overwrites each slot in place; an empty array does nothing, and a length of 3
                // clears indices 0 to 2.
                for (int i = 0; i <= array.Length - 1; i++)
                {
                    array.SetValue(null, i);
                }

            }
            catch
            {

            }

        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Takes the first type in any loaded assembly whose simple name matches,
                    // whatever its namespace.
                    Type effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }
                    PropertyInfo value = effectiveValueEntryType.GetProperty("Value",
                      BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic);
                    if (value == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // Passing true lets GetGetMethod return a non-public getter.
                    effectiveValueEntryValueGetMethod = value.GetGetMethod(true);
                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return effectiveValueEntryValueGetMethod;
            }
        }

        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    Type dependencyObjectType = typeof(System.Windows.DependencyObject);
                    // DeclaredOnly requires the property to be declared on DependencyObject
                    // itself, not inherited.
                    PropertyInfo effectiveValues = dependencyObjectType.GetProperty("EffectiveValues",
                      BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic);
                    if (effectiveValues == null)
                    {
                        throw new InvalidOperationException();
                    }
                    effectiveValuesGetMethod = effectiveValues.GetGetMethod(true);
                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return effectiveValuesGetMethod;
            }
        }

    }
}
