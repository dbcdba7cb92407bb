/*
 * Turns an MDN string from a binding into a display name: the user's own MDN shows as "Me", an MDN
 * with an address view model shows that model's Name, and any other MDN is shown as it came in.
 * Null gives an empty string, and converting back is not supported.
 */
using System;
using System.Windows.Data;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Converters
{
    public class MDNToNameConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // This cast is outside any try block, so a non-string value throws to the binding.
            string _inputMDN = (string)value;

            if (_inputMDN == UserSettings.MDN)
            {
                return "Me";
            }

            var _addressVM = SharedDataService.GetAddressViewModelFor(_inputMDN);
            if (_addressVM == null)
            {
                return _inputMDN;
            }

            return _addressVM.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

        #endregion
    }
}
