/*
 * Sets up the login window with a new LoginViewModel as its DataContext and closes the window when
 * the view model raises RequestClose. On Unloaded, it uses reflection to reach the non-public
 * EffectiveValues property declared on DependencyObject and sets every element of the array it
 * returns to null. The reflected getters are looked up lazily and cached in fields of this
 * instance, so each lookup runs at most once per successful access.
 */
using System;
using System.Windows;
using System.Linq;
using WinWELNEFENCommon.Utilities;
using System.Windows.Controls.Primitives;
using System.ServiceModel;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    public partial class LoginView
    {
        private System.Reflection.MethodInfo effectiveValueEntryValueGetMethod;
        protected System.Reflection.MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                // The lookup runs only while the field is null. A failed lookup throws before
                // anything is cached, so the next access searches again.
                if (effectiveValueEntryValueGetMethod == null)
                {
                    // Scans every type of every loaded assembly and takes the first whose simple
                    // name matches, whatever its namespace.
                    var effectiveValueEntryType = AppDomain.CurrentDomain.GetAssemblies()
                                                           .SelectMany(a => a.GetTypes())
                                                           .Where(t => t.Name == "EffectiveValueEntry")
                                                           .FirstOrDefault();
                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // NonPublic together with DeclaredOnly limits the search to a non-public
                    // instance Value property declared on that type itself, not inherited.
                    var valueProperty = effectiveValueEntryType.GetProperty("Value", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                    if (valueProperty == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(nonPublic: true);

                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return effectiveValueEntryValueGetMethod;
            }
        }

        private LoginViewModel loginViewModel;
        private System.Reflection.MethodInfo effectiveValuesGetMethod;
        protected System.Reflection.MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (effectiveValuesGetMethod == null)
                {
                    var dep = typeof(DependencyObject);
                    // The property is read from DependencyObject itself, so the getter can be
                    // invoked on any WPF element, this view included.
                    var effectiveValues = dep.GetProperty("EffectiveValues", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);

                    if (effectiveValues == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValuesGetMethod = effectiveValues.GetGetMethod(nonPublic: true);

                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return effectiveValuesGetMethod;
            }
        }

        public LoginView()
        {
            InitializeComponent();

            loginViewModel = new LoginViewModel();
            this.DataContext = loginViewModel;
            // The view model requests closing through this event, and the handler below calls
            // Close.
            this.loginViewModel.RequestClose += new EventHandler(this.loginViewModel_RequestClose);

            var objApp = (App)Application.Current;
            Unloaded += Usercontrol_Unloaded;
        }


        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Any failure is swallowed, including the InvalidOperationException thrown by the
            // getters, so this step never stops the unload.
            try
            {
                // Invoking the cached getter on this view returns its backing array. A result that
                // is not an array becomes null through the cast and is rejected below.
                var effectiveValuesArray = EffectiveValuesGetMethod.Invoke(this, null) as System.Array;

                if (effectiveValuesArray == null)
                {
                    throw new InvalidOperationException();
                }

                // Each slot is set to null in place, while the array itself stays attached to the
                // object.
                for (int i = 0; i <= effectiveValuesArray.Length - 1; i++)
                {
                    effectiveValuesArray.SetValue(null, i);
                }
            }
            catch (Exception)
            {
            }
        }

        //######### Events triggered from the LoginViewModel class #########//

        private void loginViewModel_RequestClose(object sender, EventArgs e)
        {
            this.Close();
        }

    }
}
