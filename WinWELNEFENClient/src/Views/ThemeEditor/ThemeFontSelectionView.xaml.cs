/*
 * A borderless theme font selection window with minimize, close and drag handlers. When the window
 * unloads, it uses reflection to fetch DependencyObject's non-public EffectiveValues getter. It
 * calls that getter on itself and sets every element of the returned array to null, and it ignores
 * any failure. Both MethodInfo properties look up their getter on first use and cache it in a
 * field. They throw InvalidOperationException when the type, property or accessor is not found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon.Utilities;
using System.Reflection;
using System.Linq;

namespace WinWELNEFENClient.Views.ThemeEditor
{
    public partial class ThemeFontSelectionView : Window
    {
        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;

        public ThemeFontSelectionView()
        {
            InitializeComponent();
            // The handler is attached here, so the stored values are cleared when the window
            // unloads.
            this.Unloaded += new RoutedEventHandler(ThemeFontSelectionView_Unloaded);
        }

        public void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            MinimizeWindow(sender, e);
        }

        public void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ThemeFontSelectionView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The getter takes no parameters, so the arguments are null; the as-cast gives
                // null if the result is not an Array.
                Array effectiveValues = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null)
                {
                    // The throw is caught below, so a missing array only leaves the stored values
                    // untouched.
                    throw new InvalidOperationException();
                }

                for (int i = 0; i < effectiveValues.Length; i++)
                {
                    // Entries are set to null and the array keeps its length.
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception) { }
        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                // A lookup that fails leaves the field null, so the next access tries again.
                if (this.effectiveValueEntryValueGetMethod == null)
                {
                    // FirstOrDefault returns the first type with this name in assembly load order;
                    // GetTypes can throw ReflectionTypeLoadException for an assembly whose types
                    // fail to load.
                    Type effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies().
                        SelectMany(a => a.GetTypes()).
                        Where(t => t.Name == "EffectiveValueEntry")
                        .FirstOrDefault();

                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // These flags match only an instance, non-public property declared on that
                    // type itself, not an inherited one.
                    PropertyInfo effectiveValueEntryValueProperty =
                        effectiveValueEntryType.GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

                    if (effectiveValueEntryValueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // Passing true lets the non-public accessor be returned; false would give null
                    // for it.
                    this.effectiveValueEntryValueGetMethod = effectiveValueEntryValueProperty.GetGetMethod(true);

                    if (this.effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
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
                    Type dependencyObjectType = typeof(DependencyObject);

                    // DeclaredOnly requires the property to sit on DependencyObject, and through
                    // inheritance the getter can still be invoked on this Window.
                    PropertyInfo effectiveValuesProperty =
                        dependencyObjectType.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (effectiveValuesProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValuesGetMethod = effectiveValuesProperty.GetGetMethod(true);

                    if (this.effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return this.effectiveValuesGetMethod;
            }
        }

        public void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void Window_StateChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        ///  minimize window
        /// </summary>
        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure is reported at low priority instead of escaping the click handler.
                WindowState = System.Windows.WindowState.Minimized;
            }
            catch (Exception exl)
            {
                ExceptionHandler.HandleException(exl, "Error occured while Minimizing the Window", ExceptionPriority.Low);
            }
        }
        /// <summary>
        /// Grid mouse down event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press drags the borderless window, as the main window's does.
            if (e.LeftButton == MouseButtonState.Pressed && this.WindowState == WindowState.Normal)
            {
                // DragMove throws unless the left button is down, which the condition ensures;
                // maximized and minimized windows are not dragged.
                DragMove();
                // Marking the event handled stops MouseDown from bubbling to parent elements.
                e.Handled = true;
            }
        }
    }
}
