/*
 * Binding converter that shows an element only while the gallery view mode is OffLine, or, when
 * the parameter is the string "invert", only while it is not.
 */
using System;
using System.Windows;
using System.Globalization;
using WinWELNEFENClient.ViewModels;
using System.Windows.Data;

namespace WinWELNEFENClient.Converters {
    class MediaGalleryLocationViewVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            Visibility visibility = Visibility.Collapsed;
            try {
                // A null value returns Collapsed even with "invert".
                if (value != null) {
                    // The value is parsed from its ToString text, so an enum value or its name
                    // both work; text that does not parse is logged and leaves Collapsed.
                    GalleryViewModes viewmode = (GalleryViewModes)Enum.Parse(typeof(GalleryViewModes), value.ToString());
                    bool invert = false;
                    if ((parameter != null) && (parameter.ToString() == "invert")) {
                        invert = true;
                    }
                    if (viewmode == GalleryViewModes.OffLine) visibility = Visibility.Visible;
                    if (invert) {
                        // Inversion swaps Visible and Collapsed: OffLine with invert gives
                        // Collapsed, and any other mode gives Visible.
                        visibility = (visibility == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
            catch (Exception exp) {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(exp.Message.ToString()));
            }
            return (visibility);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
