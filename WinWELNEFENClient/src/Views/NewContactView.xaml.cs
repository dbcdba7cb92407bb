/*
 * Code-behind for a contact-entry dialog whose outcome is driven by its ContactViewModel. When a
 * ContactViewModel becomes the DataContext, the window listens to its PropertyChanged. When
 * Command changes to Save or Cancel, the window detaches that listener, sets DialogResult to true
 * or false and closes. The close button enters the same path by setting the view model's Command
 * to Cancel. Other handlers minimize and drag the window, and on unload the control's internal
 * dependency property storage is cleared by reflection.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENCommon.Enums;
using WinWELNEFENCommon.Utilities;

namespace WinWELNEFENClient.Views
{
    public partial class NewContactView : Window
    {
        #region Private Variables

        /// <summary>
        /// Cached reflection getters, filled lazily by the two protected properties below and kept
        /// for the window's lifetime.
        /// </summary>
        MethodInfo effectiveValueEntryValueGetMethod;
        MethodInfo effectiveValuesGetMethod;

        #endregion
        #region Constructor

        public NewContactView()
        {
            InitializeComponent();
            // Removing before adding has no effect the first time and keeps the handler from being
            // attached twice.
            this.DataContextChanged -= new DependencyPropertyChangedEventHandler(NewContactView_DataContextChanged);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(NewContactView_DataContextChanged);
            // Unlike the gallery image view, this handler has no dispatcher-shutdown check, so
            // values are cleared on every unload.
            this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
        }

        #endregion

        #region Private Methods

        private void NewContactView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // The exact type comparison means a subclass of ContactViewModel is not listened
                // to. Detaching first keeps a reassigned view model from getting a second copy of
                // the handler.
                if (this.DataContext.GetType() == typeof(ContactViewModel))
                {
                    ((ContactViewModel)(this.DataContext)).PropertyChanged -= new PropertyChangedEventHandler(NewContactView_PropertyChanged);
                    ((ContactViewModel)(this.DataContext)).PropertyChanged += new PropertyChangedEventHandler(NewContactView_PropertyChanged);
                }
            }
        }

        private void NewContactView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.DataContext == null) { return; }
            if (this.DataContext.GetType() != typeof(ContactViewModel)) { return; }

            switch (e.PropertyName)
            {
                case "Command":
                    ContactViewModel vm = (ContactViewModel)this.DataContext;
                    switch (vm.Command)
                    {
                        case ContactViewModelCommands.Cancel:
                            ((ContactViewModel)(this.DataContext)).PropertyChanged -= new PropertyChangedEventHandler(NewContactView_PropertyChanged);
                            this.DialogResult = false;
                            this.Close();
                            break;
                        case ContactViewModelCommands.Save:
                            ((ContactViewModel)(this.DataContext)).PropertyChanged -= new PropertyChangedEventHandler(NewContactView_PropertyChanged);
                            // ShowDialog returns this value to the caller: true after Save here,
                            // false after Cancel above.
                            this.DialogResult = true;
                            this.Close();
                            break;
                    }
                    break;
            }
        }

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Any lookup or invoke failure, including InvalidOperationException from the getter
            // properties, is swallowed, so unloading does not throw from here.
            try
            {
                Array _effectiveValues = EffectiveValuesGetMethod.Invoke(this, null) as Array;

                if (_effectiveValues == null)
                    throw new System.InvalidOperationException();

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
                    // Scans all loaded assemblies for the first type whose simple name is
                    // EffectiveValueEntry; the getter is cached, so the scan repeats only until a
                    // lookup succeeds.
                    Type _effectiveValueEntryType = AppDomain.CurrentDomain
                        .GetAssemblies()
                        .SelectMany(a => a.GetTypes())
                        .Where(t => t.Name == "EffectiveValueEntry")
                        .FirstOrDefault();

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

                    // Resolves the non-public EffectiveValues property declared on
                    // DependencyObject; a null at any step throws InvalidOperationException and
                    // leaves the cache empty.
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

        /// <summary>
        /// Exceptions from changing WindowState are reported through ExceptionHandler at low
        /// priority rather than rethrown.
        /// </summary>
        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error occured while Minimizing the Window", ExceptionPriority.Low);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                if (this.DataContext.GetType() == typeof(ContactViewModel))
                {
                    // DialogResult becomes false first; assigning Cancel to Command afterward lets
                    // NewContactView_PropertyChanged detach its handler and close the window, if
                    // the view model raises the notification.
                    this.DialogResult = false;
                    ((ContactViewModel)this.DataContext).Command = ContactViewModelCommands.Cancel;
                }
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove requires the left button to be down, so other buttons are ignored;
                // marking the event handled keeps it from bubbling further.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Error occured while dragginng the Window", ExceptionPriority.Low);
            }
        }

        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // MinimizeWindow already catches its own exceptions, so this catch only logs what
                // escapes that handler.
                this.MinimizeWindow(sender, e);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // CloseButton_Click has no catch of its own, so its failures, such as setting
                // DialogResult on a window not shown with ShowDialog, are logged here with message
                // and stack trace.
                this.CloseButton_Click(sender, e);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }
        #endregion
    }

}
