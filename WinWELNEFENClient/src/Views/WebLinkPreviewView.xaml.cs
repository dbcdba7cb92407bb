namespace WinWELNEFENClient.Views
{
	using WinWELNEFENCommon;
	using System;
	using System.Linq;
	using System.Reflection;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for WebLinkPreviewView.xaml
	/// </summary>
	public partial class WebLinkPreviewView : UserControl
	{

		#region Member Variables

		// The values stored by the dependency object are not public, so the members used to reach
		// them are accessed using reflection
		private MethodInfo effectiveValueEntryValueGetMethod;
		private MethodInfo effectiveValuesGetMethod;

		#endregion

		public WebLinkPreviewView()
		{
			this.InitializeComponent();
		}

		#region Dependency Object Memory Leak Solution

		/// <summary>
		/// Called when the WPF control is being destroyed
		/// </summary>
		/// <param name="sender">
		/// Object where the event handler is attached
		/// </param>
		/// <param name="e">
		/// Event arguments
		/// </param>
		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			if (!this.Dispatcher.HasShutdownStarted)
			{
				return;
			}

			// Any failure here, including a missing non-public member or an unexpected result, is
			// swallowed so that unloading the view never throws.
			try
			{
				// We clear the values in each entry because we have a memory leak issue on dependency properties.
				var values = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
				if (values == null)
				{
					// Reaching this means the effective values storage was not an array, so there
					// is nothing that can be cleared by index.
					throw new InvalidOperationException();
				}

				for (int i = 0; i < values.Length; ++i)
				{
					// Setting each slot to null drops the references the entries held, so the
					// values they stored can be collected after the view is unloaded.
					values.SetValue(null, i);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Gets the <see cref="MethodInfo"/> that gets the effective value entry value
		/// </summary>
		protected MethodInfo EffectiveValueEntryValueGetMethod
		{
			get
			{
				if (this.effectiveValueEntryValueGetMethod == null)
				{
					// we now access private values so we can clear the values which prevents a memory leak issue
					var effectiveValueEntryClass = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).Where(t => t.Name == "EffectiveValueEntry").FirstOrDefault();
					if (effectiveValueEntryClass == null)
					{
						throw new InvalidOperationException();
					}

					PropertyInfo valueProperty = effectiveValueEntryClass.GetProperty("Value", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
					if (valueProperty == null)
					{
						throw new InvalidOperationException();
					}

					// Passing true is required because the getter is non-public; without it the
					// result would be null.
					this.effectiveValueEntryValueGetMethod = valueProperty.GetGetMethod(true);
					if (this.effectiveValueEntryValueGetMethod == null)
					{
						throw new InvalidOperationException();
					}
				}
				return this.effectiveValueEntryValueGetMethod;
			}
		}

		/// <summary>
		/// Gets a method to get the DependencyObject effective property.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// An exception is thrown if the DependencyObject is of the wrong type.
		/// </exception>
		protected MethodInfo EffectiveValuesGetMethod
		{
			get
			{
				// The lookup is cached per instance, so reflection runs at most once per view when
				// it succeeds.
				if (this.effectiveValuesGetMethod == null)
				{
					Type dependencyObject = typeof(DependencyObject);
					// DeclaredOnly restricts the search to DependencyObject itself, so a member of
					// the same name on a derived type is never picked up.
					PropertyInfo effectiveValuesProperty = dependencyObject.GetProperty("EffectiveValues", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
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

		#endregion
	}
}
