/*
 * Code-behind for a user control that only loads its XAML, so any display and behaviour come from
 * that markup and its bindings.
 */
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENClient.ViewModels;
using System.Runtime.Serialization.Json;

namespace WinWELNEFENClient.Views
{
    public partial class Contact_AddressVew : UserControl
    {
        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public Contact_AddressVew()
        {
            InitializeComponent();
        }
        #endregion
    }
}
